/*
 * Lets the user pick a collaborator of the current branch and assign them to a service. On each
 * enable, the name input is cleared and the dropdown is closed. The dropdown is then refilled with
 * the DataManager collaborators whose id_sucursal matches the current branch.
 * FormularioAsignarColaborador records the service id and shows its details. AsignarColaborador
 * then validates both ids and either raises AsignarOperarioServicio with (collaborator, service)
 * or shows the collected warnings in the modal.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaOperadorServicio : MonoBehaviour
{
    public List<Colaborador> colaboradores = new List<Colaborador>();
    #region  Agregar Operador

    [Header("Dropdown")]
    [Space]
    [SerializeField] private DropdownControllerWithSearch OperadoresDropdown; // dropdown de colaboradores



    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    [SerializeField] TMP_InputField NombreOperador;

    private int IdColaborador = 0;
    /// <summary>
    /// Stays 0 until FormularioAsignarColaborador runs. OnEnable does not reset it, so it keeps the
    /// last service shown.
    /// </summary>
    private int IdServicio = 0;




    private string warning;

    public GameEventIntIntSO AsignarOperarioServicio;

    public TMP_Text IdServicio_text;
    public TMP_Text Nombre_text;
    public TMP_Text HH_text;
    public TMP_Text Descripcion_text;
    public TMP_Text Precio_text;

    private void OnEnable()
    {
        NombreOperador.text = "";
        OperadoresDropdown.CerrarDropdown();
        ColaboradoresHabilitados();
    }

    public void ColaboradoresHabilitados()
    {
        // Filtrar los colaboradores para seleccionar solo los de la sucursal actual
        colaboradores = new List<Colaborador>();
        foreach (Colaborador c in DataManager.Instance.colaboradores)
        {
            if (c.id_sucursal == DataManager.Instance.sucursalActual.id) {
                colaboradores.Add(c);
            }

        }
        PopulateDropdownOperadores();
    }

    /// <summary>
    /// Each option shows the person's full name and carries the collaborator id, which comes back
    /// later as SelectedId.
    /// </summary>
    public void PopulateDropdownOperadores()
    {
        // Creamos una lista para almacenar las opciones del dropdown de operadores
        List<DropdownOption> colaboradoresDropdownResult = colaboradores.Select(col => new DropdownOption(col.Persona.nombre_completo, col.id)).ToList();
        OperadoresDropdown.SetOptions(colaboradoresDropdownResult);
    }

    public void FormularioAsignarColaborador(int idServicio)
    {
        IdServicio= idServicio;

        // Buscamos el servicio en la lista de servicios de  DataManager.
        var servicio = DataManager.Instance.ObtenerServicioPorId(idServicio);
        IdServicio_text.text = servicio.Id.ToString();
        Nombre_text.text = servicio.Nombre;
        Descripcion_text.text = servicio.Descripcion;
        Precio_text.text = servicio.Precio.ToString();
        // Minutos is cast to int, so any fraction is dropped before formatting.
        HH_text.text = ConvertirMinutosAHoras((int)servicio.Minutos);
    }

    /// <summary>
    /// Besides returning the result, this stores the dropdown choice in IdColaborador, so it has to
    /// run before the event is raised. A null or -1 SelectedId counts as no choice.
    /// </summary>
    public bool ValidarColaborador()
    {
        bool allOk = true;

        warning = "Revisar los siguientes valores : ";

        if (IdServicio == 0)
        {
            warning += " Servicio invalido,";
            allOk = false;
        }

        if (OperadoresDropdown.SelectedId == null || OperadoresDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar un Operador,";
            allOk = false;
        }
        else
        {
            IdColaborador = OperadoresDropdown.SelectedId.Value;
        }


        return allOk;
    }

    public void AsignarColaborador()
    {
        if (ValidarColaborador())
        {
            AsignarOperarioServicio.Raise(IdColaborador, IdServicio);
        }
        else
        {
            // Every failing check appends text that ends with a comma. Dropping the last character
            // swaps that comma for a period, so "... Debe seleccionar un Operador," becomes "...
            // Debe seleccionar un Operador.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
    #endregion



    // Metodo para convertir la cantidad de minutos en horas.


    public string ConvertirMinutosAHoras(int minutos)
    {
        // Examples: 125 gives "2 Horas 5 min", 60 gives "1 Hora" and 45 gives "45 min". Zero or
        // negative input leaves both parts unused and yields "0 min".
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;

        // Crear una cadena que represente el resultado
        string timeString = "";
        if (horas > 0)
        {
            timeString += horas == 1
                ? $"{horas} Hora"
                : $"{horas} Horas";
        }
        if (minutosRestantes > 0)
        {
            if (horas > 0)
            {
                timeString += " "; // Añadir un espacio si hay horas
            }
            timeString += $"{minutosRestantes} min";
        }

        // Si no hay horas ni minutos, mostrar 0 minutos
        return string.IsNullOrEmpty(timeString) ? "0 min" : timeString;
    }

}
