/*
 * Lets the user switch cash register. On enable it fills a searchable dropdown from DataManager's
 * queried registers and clears the message text. CambiarCaja checks that a register is selected,
 * then either assigns it through DataManager and raises the success event, or sends the warning to
 * the modal.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CambioDeCaja : MonoBehaviour
{
    [SerializeField]
    private DropdownControllerWithSearch CajasDropdown;

    [SerializeField]
    private GameEventSO CambioDeCajaExitoso;

    [SerializeField]
    private TMP_Text OutText;

    public GameEventStringSO Modal;

    string warning;

    private void OnEnable()
    {
        PopulateDropdownCajas();
        OutText.text = "";
    }

    public void PopulateDropdownCajas()
    {
        List<DropdownOption> dropdownOptionsPlazas = new List<DropdownOption>();

        foreach (var caja in DataManager.Instance.cajasConsultadas)
        {
            DropdownOption option = new DropdownOption(caja.NombreCaja, caja.Id);
            dropdownOptionsPlazas.Add(option);
        }
        CajasDropdown.SetOptions(dropdownOptionsPlazas);
    }

    bool ValidarCambioDeCaja()
    {
        bool validado = true;
        warning = string.Empty;

        // A null id and -1 both mean no register is chosen.
        if (CajasDropdown.SelectedId == null || CajasDropdown.SelectedId == -1)
        {
            warning += "Debe seleccionar una Caja para operar.";
            validado = false;    
        }

        return validado;
    }

    public void CambiarCaja()
    {
        if (ValidarCambioDeCaja())
        {
            DataManager.Instance.AsignarCaja((int)CajasDropdown.SelectedId);
            CambioDeCajaExitoso.Raise();
        } else
        {
            // Replaces the final character with a period; the only possible message already ends
            // in one, so the text comes out unchanged.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }
}
