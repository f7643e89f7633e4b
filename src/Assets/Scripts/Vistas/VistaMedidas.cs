/*
 * Drives a form for adding or renaming measurement units, switching between an add panel and a
 * modify panel under one title. On enable it clears the inputs, fills the dropdown from
 * DataManager.Instance.medidas, and listens for selections so the chosen unit's name is copied
 * into the modify field for editing. Each submit method first runs its validator, which rebuilds
 * the shared medidaIngresada model and the warning text. A valid model goes to
 * ApiController.Instance.AltaOModificarMedida. Otherwise the accumulated warning is shown through
 * the Modal event.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
public class VistaMedidas : MonoBehaviour {

    [SerializeField]
    private TMP_Text Titulo;

    [Header("Campos")]
    [Space]
    [SerializeField] private Campo NombreMedidaIngresado;
    [SerializeField] private Campo NombreMedidaModificado;

    [SerializeField] private Campo[] Campos;

    [Header("Dropdown")]
    [Space]
    [SerializeField] private DropdownControllerWithSearch MedidaDropdown; // Dropdown para seleccionar medidas

    public GameEventStringSO Modal;
    private string warning;
    private AltaOModificacionMedidaViewModel medidaIngresada = new AltaOModificacionMedidaViewModel();

    public GameObject PanelModificarMedidas;
    public GameObject PanelAgregarMedidas;

    /// <summary>
    /// The listener added here is removed in OnDisable, so enabling the view again after a disable
    /// still leaves only one subscription.
    /// </summary>
    void OnEnable()
    {
        // Limpiar formularios
        LimpiarFormulario();

        // Poblar el dropdown con opciones de medidas
        PopulateDropdownMedidas();

        // Suscribirse al evento de selección
        MedidaDropdown.OnValueChanged.AddListener(OnMedidaDropdownValueChanged);
    }

    public void FormularioAgregarMedida()
    {
        // Actualizar título
        Titulo.text = "Agregar Medida";

        // Activar paneles necesarios
        PanelModificarMedidas.SetActive(false);
        PanelAgregarMedidas.SetActive(true);
    }

    public void FormularioModificarMedida()
    {
        // Actualizar título
        Titulo.text = "Modificar Medida";

        // Activar paneles necesarios
        PanelModificarMedidas.SetActive(true);
        PanelAgregarMedidas.SetActive(false);
    }

    
    void OnDisable()
    {
        // Desuscribirse del evento
        MedidaDropdown.OnValueChanged.RemoveListener(OnMedidaDropdownValueChanged);
    }

    // Método llamado cuando cambia la selección del dropdown
    private void OnMedidaDropdownValueChanged(int? selectedId)
    {
        // A null id means nothing is selected. The id is then looked up in
        // DataManager.Instance.medidas, and an id with no matching unit is handled the same way:
        // the modify field is emptied rather than keeping the previous name.
        if (selectedId.HasValue)
        {
            // Buscar detalles de la medida en el DataManager
            Medida medida = DataManager.Instance.medidas.Find(m => m.Id == selectedId);

            if (medida != null)
            {
                // Actualizar el campo NombreMedidaModificado
                NombreMedidaModificado.SetInput(medida.UnidadMedida);
            }
            else
            {
                // Limpiar el campo si no se encuentra la medida
                NombreMedidaModificado.SetInput("");
            }
        }
        else
        {
            // Limpiar el campo si no hay selección
            NombreMedidaModificado.SetInput("");
        }
    }
    /// <summary>
    /// Each option shows UnidadMedida and carries the unit's Id, in the list's own order.
    /// OnMedidaDropdownValueChanged and ValidarModificarMedida later read back the Id, not the
    /// text.
    /// </summary>
    public void PopulateDropdownMedidas()
    {
        // Crear una lista de opciones para el dropdown
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Medida medida in DataManager.Instance.medidas)
        {
            DropdownOption option = new DropdownOption(medida.UnidadMedida, medida.Id); // Nombre y ID
            options.Add(option);
        }

        // Poblar el dropdown con las opciones
        MedidaDropdown.SetOptions(options);
    }

    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    /// <summary>
    /// Only the exact empty string is rejected, so a name made of spaces passes. The warning starts
    /// with a fixed prefix, and each failing field appends its label followed by a comma.
    /// </summary>
    public bool ValidarAltaMedida()
    {
        bool flagCampos = true;
        medidaIngresada = new AltaOModificacionMedidaViewModel();
        warning = "Revisar los siguientes valores : ";

        string auxNombre = NombreMedidaIngresado.GetInput();

        // A null Id is what separates an add request from a modify request, since both are sent
        // through the same AltaOModificarMedida call.
        medidaIngresada.Id = null;

        if (auxNombre != "")
        {
            medidaIngresada.UnidadMedida = auxNombre;
        }
        else
        {
            warning += " Nombre completo,";
            flagCampos = false;
        }

        return flagCampos;
    }

    public bool ValidarModificarMedida()
    {
        bool flagCampos = true;
        medidaIngresada = new AltaOModificacionMedidaViewModel();
        warning = "Revisar los siguientes valores : ";

        string auxNombre = NombreMedidaModificado.GetInput();

        medidaIngresada.Id = null;
        // -1 is treated like a null selection. With no selection and an empty name, both labels
        // are appended and the method returns false.
        if (MedidaDropdown.SelectedId == null || MedidaDropdown.SelectedId == -1)
        {
            warning += " Debe seleccionar Medida,";
            flagCampos = false;
        }
        else
        {
            medidaIngresada.Id = MedidaDropdown.SelectedId.Value; 
        }



        if (auxNombre != "")
        {
            medidaIngresada.UnidadMedida = auxNombre;
        }
        else
        {
            warning += " Nombre completo,";
            flagCampos = false;
        }

        return flagCampos;
    }

    public void AgregarMedida()
    {
        if (ValidarAltaMedida())
        {
            ApiController.Instance.AltaOModificarMedida(medidaIngresada);
        }
        else
        {
            // Replaces the last character, which is the trailing comma of the last failed label,
            // with a period. For example "Revisar los siguientes valores :  Nombre completo,"
            // becomes "... Nombre completo.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    public void ModificarMedida()
    {
        if (ValidarModificarMedida())
        {
            ApiController.Instance.AltaOModificarMedida(medidaIngresada);
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
