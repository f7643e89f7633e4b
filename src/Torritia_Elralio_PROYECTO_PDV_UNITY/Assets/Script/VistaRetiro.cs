/*
 * Collects a cash withdrawal from the open cash register and sends it through ApiController.
 * PreapararFormularioRetiro starts a fresh RetiroViewModel, clears every field and shows the
 * register and cashier data. SolicitarRetiro validates the form, which writes the receiver, reason
 * and amount into the model, and on success invokes ModalAdmin. GenerarRetiro then adds the admin,
 * branch, cashier and register ids from DataManager and submits the withdrawal, so it relies on an
 * earlier successful validation.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZXing;

public class VistaRetiro : MonoBehaviour
{
    [SerializeField] TMP_Text NombreCaja;
    [SerializeField] TMP_Text IdCaja;
    [SerializeField] TMP_Text NombreCajero;
    [SerializeField] Campo MotivoRetiro_field;
    [SerializeField] Campo ReceptorRetiro_field;
    [SerializeField] Campo MontoRetiro_field;
    [SerializeField] Campo[] Campos;

    public GameEventStringSO Modal;
    private string warning;

    RetiroViewModel retiro = new RetiroViewModel();

    public UnityEvent ModalAdmin;

    public void PreapararFormularioRetiro()
    {
        retiro = new RetiroViewModel();
        LimpiarFormulario();
        PopulateDatosCaja();
    }

    private void PopulateDatosCaja()
    {
        // Register data is shown only when a register with a non-zero Id and cashier credentials
        // both exist; otherwise only the modal appears.
        if (DataManager.Instance.CajaActual != null && DataManager.Instance.CajaActual.Id != 0 && DataManager.Instance.Credenciales != null)
        {
            NombreCajero.text = DataManager.Instance.Credenciales.nombre;
            IdCaja.text = DataManager.Instance.CajaActual.Id.ToString();
            NombreCaja.text = DataManager.Instance.CajaActual.NombreCaja;
        }
        else
        {
            Modal.Raise("Debe contar con credenciales para solicitar retiro.");
        }
    }
    public void LimpiarFormulario()
    {
        foreach (var campo in Campos)
        {
            campo.LimpiarInput();
        }
    }


    public void SolicitarRetiro()
    {
        if (ValidarRetiro())
        {
            ModalAdmin.Invoke();
        }
        else
        {
            // TrimEnd removes the trailing commas left by the failing checks before the period is
            // added.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }


    public void GenerarRetiro() {

        // CredencialesAdmin, Credenciales, sucursalActual and CajaActual must all be set by the
        // time this runs, because each one is read here.
        retiro.IdAdministrador = DataManager.Instance.CredencialesAdmin.id;
        retiro.IdSucursal = DataManager.Instance.sucursalActual.id;
        retiro.IdCajero = DataManager.Instance.Credenciales.id;
        retiro.IdCaja = DataManager.Instance.CajaActual.Id;
        ApiController.Instance.IngresarRetiro(retiro);
    }

    public bool ValidarRetiro()
    {
        bool allOk = true;
        warning = "Revisar los siguientes valores : ";

        string motivoText = MotivoRetiro_field.GetInput();
        string receptorText = ReceptorRetiro_field.GetInput();
        string montoText = MontoRetiro_field.GetValue();

        
        // Valid values are written into retiro even when another check fails; a later successful
        // validation overwrites them.
        if (receptorText != "")
        {
            retiro.Receptor = receptorText;
        }
        else
        {
            allOk = false;
            warning += " Debe ingresar quien recibe el dinero,";
        }

        if (motivoText != "")
        {
            retiro.Comentario = motivoText;
        }
        else
        {
            allOk = false;
            warning += " Debe ingresar una descripcion del retiro,";
        }

        // TryParse uses the current culture. For example, "1500" gives 1500, while text or an
        // empty field adds the warning instead.
        if (decimal.TryParse(montoText, out decimal monto)) // un monto que no es número cae en "no es valido" (Parse lanzaba)
        {
            retiro.Monto = monto;
        }
        else
        {
            warning += "El Monto no es valido,";
            allOk = false;
        }


        return allOk;
    }

}
