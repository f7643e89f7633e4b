/*
 * Lets the user pick a collaborator from a searchable dropdown and raises ActualizarSupervisor
 * with that collaborator's id. OnEnable clears the name field, closes the dropdown and rebuilds
 * its options from a copy of DataManager.Instance.colaboradores. AsignarColaborador validates the
 * selection first and reports a missing choice through the Modal event.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using ExcelDataReader;
using ExcelDataReader.Exceptions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.Linq;
public class VistaSupervisor : MonoBehaviour
{

    /// <summary>
    /// Copy of DataManager's list, rebuilt on every enable; the dropdown options are generated from
    /// it.
    /// </summary>
    public List<Colaborador> colaboradores = new List<Colaborador>();

    [Header("Dropdown")]
    [Space]
    [SerializeField] DropdownControllerWithSearch ColaboradoresDropdown;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    [SerializeField] private TMP_InputField NombreOperador;
    private int IdColaborador;
    public GameEventIntSO ActualizarSupervisor;

    private string warning;
    void OnEnable()
    {
        NombreOperador.text = "";
        ColaboradoresDropdown.CerrarDropdown();
        ColaboradoresHabilitados();

    }

    public void ColaboradoresHabilitados()
    {
        colaboradores = new List<Colaborador>();
        
        foreach (var colaborador in DataManager.Instance.colaboradores)
        {
            colaboradores.Add(colaborador);
        }

        PopulateDropdownOperadores();
    }

    public void PopulateDropdownOperadores()
    {

        // Each option shows the person's full name and carries the collaborator id, which
        // SelectedId returns later.
        List<DropdownOption> options = colaboradores.Select(col => new DropdownOption(col.Persona.nombre_completo, col.id)).ToList();

        ColaboradoresDropdown.SetOptions(options);
    }

    public void FormularioAsignarColaborador()
    {
    }

    public bool ValidarColaborador()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";

        // A null id or -1 both count as no selection; on success the id is kept for
        // AsignarColaborador.
        if (ColaboradoresDropdown.SelectedId == null || ColaboradoresDropdown.SelectedId == -1)
        {
            warning = warning + " Debe seleccionar un Colaborador.";
            valido = false;
        }
        else
        {
            IdColaborador = ColaboradoresDropdown.SelectedId.Value;
        }

        return valido;
    }

    public void AsignarColaborador()
    {

        if (ValidarColaborador())
        {
            ActualizarSupervisor.Raise(IdColaborador);
        }
        else
        {
            // The failure warning already ends in a period, so replacing its last character with
            // "." leaves the text unchanged.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
