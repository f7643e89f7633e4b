/*
 * Shows the current cash register's payments for a chosen day, paged as row prefabs under
 * ventasTransform, with totals per payment method and a day total after withdrawals. On enable it
 * clears the totals, preloads the date picker and asks the API for the payments of the current
 * register and date. ActualizarListaVentas then requests the day's withdrawals, takes
 * DataManager.Instance.importesDelDia as the list, draws page 1 and fills the payment totals.
 * SumarTotalEnRetiros redraws and adds the withdrawal figures read from
 * DataManager.Instance.retirosDelDia. Amounts use es-ES number formatting with no decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ReporteDelDia : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    [SerializeField] private TMP_Text OutConsultaText;
    public FilaVenta filaVenta;

    [Header("Textos Totales")]
    [Space]
    [SerializeField] private TMP_Text TotalGeneral;
    [SerializeField] private TMP_Text TotalCredito;
    [SerializeField] private TMP_Text TotalDebito;
    [SerializeField] private TMP_Text TotalEfectivo;
    [SerializeField] private TMP_Text TotalCtaCorriente;
    [SerializeField] private TMP_Text TotalCheque;
    [SerializeField] private TMP_Text TotalTranferencias;
    [SerializeField] private TMP_Text TotalRetiros;
    [SerializeField] private TMP_Text TotalDiario;
    //Paginacion
    [Header("Paginacion Ventas")]
    [Space]
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    /// <summary>
    /// ActualizarListaVentas assigns importesActuales the same list object as importesRegistrados,
    /// and both come from DataManager.
    /// </summary>
    public List<PagosPorCajaYDiaViewModel> importesRegistrados = new List<PagosPorCajaYDiaViewModel>();
    public List<PagosPorCajaYDiaViewModel> importesActuales = new List<PagosPorCajaYDiaViewModel>();

    public Color oddColor;
    public Color evenColor;

    public Transform ventasTransform;
    public DatePicker date;
    private decimal Retiros;
    #region Pantalla activa
    /// <summary>
    /// Listeners added here are removed in OnDisable, which keeps one handler per button across
    /// re-enables. Totals are blanked before the request, so figures from an earlier load don't
    /// show while the new one is loading.
    /// </summary>
    private void OnEnable()
    {
        // Suscribir listeners de paginación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
        LimpiarTotales();
        date.PreloadCurrentDate(); // la fecha antes de pedir (el OnEnable del DatePicker hijo corre después)
        SolicitarListaVentas();
    }

    private void OnDisable()
    {
        // Remover listeners de paginación
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    #endregion

    #region Ventas

    /// <summary>
    /// Keeps the first child of ventasTransform. Destroy is deferred, so childCount is stable
    /// during the loop.
    /// </summary>
    public void LimpiarListaVentas()
    {
        if (ventasTransform.childCount > 1)
        {
            for (int i = 1; i < ventasTransform.childCount; i++)
            {
                Destroy(ventasTransform.GetChild(i).gameObject);
            }
        }
    }

    //Funciones de API
    public void SolicitarRetirosDiarios()
    {
        ApiController.Instance.TraerRetirosPorCajaYDia(DataManager.Instance.CajaActual.Id,date.GetSelectedDate());
    }

    /// <summary>
    /// Relists and recomputes the payment totals first. CalcularTotalesConRetiros then writes the
    /// same sum into TotalGeneral and fills the withdrawal and day totals.
    /// </summary>
    public void SumarTotalEnRetiros()
    {
        ListarVentas();
        CalcularYActualizarTotales();
        CalcularTotalesConRetiros();
    }
    //Funciones de API
    public void SolicitarListaVentas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerPagosPorCajaYDia(DataManager.Instance.CajaActual.Id, date.GetSelectedDate());
    }

    /// <summary>
    /// Withdrawals are requested here but read later by SumarTotalEnRetiros; this method fills only
    /// the payment totals.
    /// </summary>
    public void ActualizarListaVentas()
    {
        SolicitarRetirosDiarios();
        importesRegistrados = DataManager.Instance.importesDelDia;
        importesActuales = importesRegistrados;
        ListarVentas();
        CalcularYActualizarTotales();
    }

    public void ListarVentas()
    {
        LimpiarListaVentas();
        // On an empty list paginacion is not created, which is why the page buttons check for
        // null.
        if (importesActuales.Count == 0)
        {
            RespuestaConsulta("0 Ventas encontradas.");
            return;
        }

        InicializarPaginacion(importesActuales.Count);
        ActualizarPagina();
    }
    #endregion
    #region Paginación - Actualización de Página
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        LimpiarListaVentas();
        if (importesActuales.Count == 0)
        {
            RespuestaConsulta("No hay Ventas disponibles.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        fin = Mathf.Min(fin, importesActuales.Count);

        for (int i = inicio; i < fin; i++)
        {
            PagosPorCajaYDiaViewModel venta = importesActuales[i];
            var nuevaFila = Instantiate(filaVenta, ventasTransform);
            // Row numbers use the overall index, and the colour alternates by that same index, so
            // both stay consistent across pages.
            int pos = i + 1;
            PopularDatosVenta(pos, nuevaFila, venta);
            nuevaFila.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }

    public void SiguientePagina()
    {
        // Ignores clicks made before any non-empty list has created paginacion.
        if (paginacion == null) return;
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        if (paginacion == null) return;
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = $"{paginacion.PaginaActual}";
        TotalPaginasText.text = $"{paginacion.TotalPaginas}";
    }
    #endregion
    #region Populares
    /// <summary>
    /// The hour uses 24-hour HH:mm. Each amount uses es-ES grouping with no decimals, so 1234567 is
    /// shown as 1.234.567.
    /// </summary>
    private void PopularDatosVenta(int pos, FilaVenta f, PagosPorCajaYDiaViewModel p)
    {
        f.SetId(p.IdDocumento);
        f.Numero.text = pos.ToString();
        f.Hora.text = p.FechaHoraPago.ToString("HH:mm");
        f.Comprobantes.text = $"{p.NumerosComprobante}";
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text = p.TarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    #endregion
    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
    }

    #region Paqueteria

    /// <summary>
    /// Sums each payment method over importesActuales, the same list drawn in the table. An empty
    /// list shows zeros.
    /// </summary>
    public void CalcularYActualizarTotales()
    {
        decimal totalGeneral = 0;
        decimal totalEfectivo = 0;
        decimal totalTarjetaCredito = 0;
        decimal totalTarjetaDebito = 0;
        decimal totalTransferencia = 0;
        decimal totalCheque = 0;
        decimal totalCtaCorriente = 0;
        foreach (var item in importesActuales)
        {
            totalGeneral += item.TotalPagado;
            totalEfectivo += item.Efectivo;
            totalTarjetaCredito += item.TarjetaCredito;
            totalTarjetaDebito += item.TarjetaDebito;
            totalTransferencia += item.TransferenciaBancaria;
            totalCheque += item.Cheque;
            totalCtaCorriente += item.CuentaCorriente;
        }
        TotalGeneral.text = totalGeneral.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalEfectivo.text = totalEfectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalCredito.text = totalTarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalDebito.text = totalTarjetaDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalTranferencias.text = totalTransferencia.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalCheque.text = totalCheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        TotalCtaCorriente.text = totalCtaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
    }

    public void CalcularTotalesConRetiros()
    {
        decimal totalGeneral = 0;
        foreach (var item in importesActuales)
        {
            totalGeneral += item.TotalPagado;
        }
        // Example: payments totalling 150000 and withdrawals of 20000 give a day total of 130000,
        // shown as 130.000. Withdrawals larger than the payments give a negative day total.
        decimal Retiros = SumarMontos(DataManager.Instance.retirosDelDia);
        decimal total = totalGeneral - Retiros;

        TotalGeneral.text = totalGeneral.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = Retiros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }


    /// <summary>
    /// Blanks every total, including the withdrawal and day totals that only
    /// CalcularTotalesConRetiros fills.
    /// </summary>
    public void LimpiarTotales()
    {
        TotalGeneral.text = "";
        TotalEfectivo.text = "";
        TotalCredito.text = "";
        TotalDebito.text = "";
        TotalTranferencias.text = "";
        TotalCheque.text = "";
        TotalCtaCorriente.text = "";
        TotalRetiros.text = "";
        TotalDiario.text = "";
    }

    /// <summary>
    /// Returns 0 for an empty list.
    /// </summary>
    public decimal SumarMontos(List<RetiroResultViewModel> retiros)
    {
        decimal total = 0;
        foreach (RetiroResultViewModel retiro in retiros)
        {
            total += retiro.Monto;
        }
        return total;
    } 
    #endregion
}
