/*
 * Runs a payment form for the document in DataManager.Instance.documentoAEmitir. FormularioDePago
 * resets state, clears old rows, loads the document total and adds one empty FilaImporte row. Each
 * row holds a back-reference to this handler. CalcularTotales re-reads every row through
 * RecogerImportes into Importes and TotalAbonado, compares the sum with TotalAPagar and refreshes
 * the totals fields. RegistrarPago runs ValidarPago, which recalculates and fills Pago from the
 * rows and the document, then either sends Pago to ApiController or raises the accumulated warning
 * through the Modal event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using System.Security.Cryptography.X509Certificates;
using static GameEvent;
using System.Linq;

public class PagoHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text OutText;
    private AltaOModificacionDocumentoViewModel documentoActual;

    [Header("Importes")]
    [Space]
    public TMP_InputField totalAPagarText;
    public TMP_InputField saldoPendienteText;
    [SerializeField] private TMP_Text totalAbonadoText;
    public Transform importesContent;
    public FilaImporte filaImporte;
    /// <summary>
    /// Rows on screen, in the order added; Importes below is rebuilt from this list on every
    /// RecogerImportes, so both hold the same count after a recalculation.
    /// </summary>
    private List<FilaImporte> ImportesUI = new List<FilaImporte>();
    private List<ImporteViewModel> Importes = new List<ImporteViewModel>();
    private PagoViewModel Pago = new PagoViewModel();
    public Color oddColor;
    public Color evenColor;
    private decimal TotalAPagar;
    private decimal TotalAbonado;
    private decimal SaldoPendiente;


    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Built up by ValidarPago, one comma-terminated phrase per failed check, and read by
    /// RegistrarPago when validation fails.
    /// </summary>
    private string warning;
    void OnEnable()
    {
        // Only resets data; rows already under importesContent stay until LimpiarLista runs in
        // FormularioDePago.
        ResetValues();
    }
    public void ResetValues()
    {
        Importes.Clear();
        ImportesUI.Clear();
        ImportesUI = new List<FilaImporte>();
        documentoActual = new AltaOModificacionDocumentoViewModel();
        Importes = new List<ImporteViewModel>();
        Pago = new PagoViewModel();
        TotalAPagar = 0;
        TotalAbonado = 0;
        SaldoPendiente = 0;
    }
    public void FormularioDePago()
    {
        ResetValues();
        LimpiarLista(importesContent);
        OutText.text = "";
        // Replaces the empty document created by ResetValues with the shared one, whose Total
        // becomes the amount the rows must add up to.
        documentoActual = DataManager.Instance.documentoAEmitir;
        TotalAPagar = documentoActual.Total;

        UpdateTotalesText();
        AgregarImporte();
    }

    public void LimpiarLista(Transform content)
    {
        // Starts at index 1, so the first child is kept. Unity defers Destroy to the end of the
        // frame, so childCount does not shrink during the loop.
        for (int i = 1; i < content.childCount; i++)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
    public void AgregarImporte()
    {
        FilaImporte fila = Instantiate(filaImporte, importesContent);
        fila.PagoHandler = this;
        ImportesUI.Add(fila);
    }
    public void CalcularTotales()
    {
        RecogerImportes();
        // Example: a total of 10000 with 7000 entered gives a balance of 3000 and the "menores"
        // message. With 12000 entered, the "mayores" message shows and the balance is forced to 0
        // rather than -2000.
        SaldoPendiente = TotalAPagar - TotalAbonado;
        if (TotalAbonado > TotalAPagar)
        {
            OutText.text = "Los importes no puden ser mayores que el Total a Pagar.";
            SaldoPendiente = 0;
        }
        else if (TotalAbonado < TotalAPagar)
        {
            OutText.text = "Los importes no puden ser menores que el Total a Pagar.";
        }
        else if (TotalAbonado == TotalAPagar) { SaldoPendiente = 0; OutText.text = ""; }

        UpdateTotalesText();
    }
    public void RecogerImportes()
    {
        decimal TotalPartial = 0;
        // Totals are zeroed and Importes emptied first, so a removed row no longer counts.
        TotalAbonado = 0;
        SaldoPendiente = 0;
        Importes.Clear();

        foreach (FilaImporte fila in ImportesUI)
        {
            ImporteViewModel importe = new ImporteViewModel();
            importe.IdTipoPago = fila.GetTipoPago();
            importe.Monto = fila.GetAbono();
            importe.NumeroComprobante = fila.GetComprovante();
            Importes.Add(importe);

            TotalPartial = TotalPartial + fila.GetAbono();
            Debug.Log("Sumatoria" + TotalPartial.ToString());
        }
        TotalAbonado = TotalPartial;
    }
    public void UpdateTotalesText()
    {
        UpdateTotalCopiable();
        UpdateRemanenteCopiable();
        totalAbonadoText.text = TotalAbonado.ToString();
    }
    public void UpdateTotalCopiable()
    {
        // The field is unlocked only while its text is set and then locked again, so the user can
        // copy but not edit it.
        totalAPagarText.readOnly = false;
        totalAPagarText.text = FormatToThousands(TotalAPagar);
        totalAPagarText.readOnly = true;
    }
    public void UpdateRemanenteCopiable()
    {
        saldoPendienteText.readOnly = false;
        saldoPendienteText.text = FormatToThousands(SaldoPendiente);
        saldoPendienteText.readOnly = true;
    }
    public void RemoverImporte(FilaImporte fila)
    {
        // A row that is not tracked is not destroyed, but totals are still recalculated.
        if (ImportesUI.Contains(fila))
        {
            ImportesUI.Remove(fila);
            Destroy(fila.gameObject);
        }
        CalcularTotales();
    }
    public bool ValidarPago()
    {
        CalcularTotales();
        bool IsOk = true;
        warning = "Revisar los siguientes valores : ";
        //Si total no coincide 
        if (TotalAbonado != documentoActual.Total)
        {
            warning += " El Total abonado y el Total a Pagar deben coincidir,";
            IsOk = false;
        }
        else
        {
            Pago.TotalPagado = documentoActual.Total;
        }
        if (Importes.Count == 0)
        {
            warning += "Debe agregar y completar al menos un importe,";
            IsOk = false;
        }
        else
        {
            foreach (FilaImporte f in ImportesUI)
            {
                // Stops at the first row with an empty receipt number, so the message is added
                // once however many rows lack one.
                if (f.GetComprovante() == "")
                {
                    warning += "Debe ingresar comprobate para el importe,";
                    IsOk = false;
                    break;
                }
            }
        }

        // Pago is filled even when a check failed. Importes is the same list object that the next
        // RecogerImportes clears and refills.
        Pago.Importes = Importes;
        Pago.IdCaja = DataManager.Instance.CajaActual.Id;
        Pago.IdColaborador = DataManager.Instance.Credenciales.id;
        Pago.IdEstadoPago = (int)EEstadoDePago.PAGADO;
        // The document must have an Id; .Value on an empty nullable throws
        // InvalidOperationException.
        Pago.IdDocumento = documentoActual.Id.Value;
        Pago.RutEmisor = documentoActual.RutEmisor; ;
        Pago.NombreEmisor = documentoActual.NombreEmisor; ; ;
        Pago.RutReceptor = documentoActual.RutReceptor;
        Pago.NombreReceptor = documentoActual.NombreReceptor;
        Pago.GiroEmisor = documentoActual.GiroEmisor;
        Pago.GiroReceptor = documentoActual.GiroReceptor;
        Pago.ComunaEmisor = documentoActual.ComunaEmisor; ;
        Pago.ComunaReceptor = documentoActual.ComunaReceptor;
        Pago.CiudadEmisor = documentoActual.CiudadEmisor; ;
        Pago.CiudadReceptor = documentoActual.CiudadReceptor;
        Pago.DireccionEmisor = documentoActual.DireccionEmisor;
        Pago.DireccionReceptor = documentoActual.DireccionReceptor;
        Pago.EmailEmisor = documentoActual.EmailEmisor;
        Pago.EmailReceptor = documentoActual.EmailReceptor;
        Pago.TelefonoEmisor = documentoActual.TelefonoEmisor;
        Pago.TelefonoReceptor = documentoActual.TelefonoReceptor;
        Pago.IdVendedor = documentoActual.IdVendedor;
        Pago.NombreVendedor = documentoActual.NombreVendedor;
        Pago.Comentarios = documentoActual.Comentarios;
        Pago.Neto = documentoActual.Neto;
        Pago.IVA = documentoActual.Iva;
        Pago.Total = documentoActual.Total;
        Pago.FechaVencimiento = documentoActual.FechaVencimiento;
        Pago.IdSucursal = documentoActual.IdSucursal;
        Pago.IdTipoDocumento = (int)EEstadoDeDocumento.FACTURA_EMITIDA;
        return IsOk;
    }

    public void RegistrarPago()
    {
        if (ValidarPago())
        {
            ApiController.Instance.RegistrarPagoYActualizarDocumento(Pago);
        }
        else
        {
            // Turns the last trailing comma into a period, e.g. "... deben coincidir," becomes
            // "... deben coincidir.".
            warning = warning.TrimEnd(',');
            warning += ".";
            Modal.Raise(warning);
        }
    }

    public void LimpiarTotales()
    {
        // Leaves both fields editable; UpdateTotalCopiable and UpdateRemanenteCopiable lock them
        // again on the next refresh.
        totalAPagarText.readOnly = false;
        saldoPendienteText.readOnly = false;
        totalAPagarText.text = "";
        totalAbonadoText.text = "";
        saldoPendienteText.text = "";
    }
    /// <summary>
    /// Example: 1234567 becomes "1.234.567".
    /// </summary>
    private string FormatToThousands(decimal value)
    {
        // "N0" format shows the number with thousand separators but no decimals
        return value.ToString("N0", new CultureInfo("es-CL")); // Uses Chilean culture (thousands separated by ".")
    }
}
