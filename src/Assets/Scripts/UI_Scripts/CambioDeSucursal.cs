/*
 * Drives a two-step branch picker. Enabling it fills the plaza dropdown from DataManager and
 * subscribes to plaza changes. Each chosen plaza refills the branch dropdown with that plaza's
 * branches, and CambiarSucursal assigns the selected branch through DataManager. A failed check
 * sends the warning to the modal instead of assigning, and OutText reports a plaza that has no
 * branches.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CambioDeSucursal : MonoBehaviour
{
    [SerializeField]
    private DropdownControllerWithSearch SucursalDropdown;

    [SerializeField]
    private DropdownControllerWithSearch PlazasDropdown;

    [SerializeField]
    private GameEventSO CambioDeSucursalExitoso;

    [SerializeField]
    private TMP_Text OutText;

    public GameEventStringSO Modal;

    string warning;

    private void OnEnable()
    {
        PopulateDropdownPlazas();
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        OutText.text = "";
    }

    public void CambiarSucursal()
    {
        if (ValidarCambioDeSursal())
        {
            // Validation has just rejected a null id, so the int cast has a value to read.
            DataManager.Instance.AsignarSucursal((int)SucursalDropdown.SelectedId);
            CambioDeSucursalExitoso.Raise();
        }
        else
        {
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    bool ValidarCambioDeSursal()
    {
        bool validado = true;
        warning = string.Empty;

        // A null id and -1 both mean no branch is chosen.
        if (SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Sucursal para operar.";
            validado = false;
        }

        return validado;
    }

    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> dropdownOptionsPlazas = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            DropdownOption option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            dropdownOptionsPlazas.Add(option);
        }
        PlazasDropdown.SetOptions(dropdownOptionsPlazas);
    }

    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> dropdownOptionsSucursales = new List<DropdownOption>();
        var id = PlazasDropdown.SelectedId;
        // Casts the selected plaza id to int, so this must only run while a plaza is selected; the
        // change handler checks HasValue before calling it.
        var sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza((int)id);
        if (sucursales == null || sucursales.Count <= 0)
        {
            OutText.text = "No hay sucursales disponibles para la plaza seleccionada";
        }
        else
        {
            OutText.text = "";
        }
        // Options are set even when the list is empty, which clears branches left over from a
        // previously chosen plaza.
        if (sucursales != null)
        {
            foreach (var sucursal in sucursales)
            {
                DropdownOption option = new DropdownOption(sucursal.Nombre, sucursal.id);
                dropdownOptionsSucursales.Add(option);
            }
        }
        SucursalDropdown.SetOptions(dropdownOptionsSucursales);
    }

    void OnPlazaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            PopulateDropdownSucursales();
        }
    }

}
