/*
 * Shows one month of daily sales totals for the current branch as a paged table, along with sums
 * for each payment method. SolicitarListaVentas asks ApiController for the selected month and
 * year. ActualizarListaVentas then points importesActuales at DataManager's daily totals, rebuilds
 * the table through ListarVentas and fills the summary texts. Paging state lives in a Paginacion
 * object that ListarVentas recreates at page 1 and the two buttons move through.
 * SumarTotalEnRetiros redoes the listing and totals, then subtracts DataManager's monthly
 * withdrawals to show a net figure.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class ReporteDelMes : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    [SerializeField] private TMP_Text OutConsultaText;
    public FilaVentaMes filaVenta;
    [Header("Textos Totales")]
    [Space]
    [SerializeField] TMP_Text TotalGeneral;
    [SerializeField] TMP_Text TotalCredito;
    [SerializeField] TMP_Text TotalDebito;
    [SerializeField] TMP_Text TotalEfectivo;
    [SerializeField] TMP_Text TotalCtaCorriente;
    [SerializeField] TMP_Text TotalCheque;
    [SerializeField] TMP_Text TotalTranferencias;
    [SerializeField] TMP_Text TotalRetiros;
    [SerializeField] TMP_Text TotalDiario;
    [Header("Paginacion Ventas")]
    [Space]
    [SerializeField] TMP_Text paginaActualText;
    [SerializeField] TMP_Text TotalPaginasText;
    [SerializeField] TMP_Text totalElementosText;
    [SerializeField] Button botonPaginaSiguiente;
    [SerializeField] Button botonPaginaAnterior;
    /// <summary>
    /// Page size given to each new Paginacion; a change in the Inspector takes effect the next time
    /// ListarVentas runs.
    /// </summary>
    [SerializeField]private int elementosPorPagina = 10; // Cuántas ventas mostrar por página (ajusta según necesites)
    private Paginacion paginacion;
    public Color oddColor;
    public Color evenColor;
    public List<TotalesRecaudadosPorDiaViewModel> importesRegistrados = new List<TotalesRecaudadosPorDiaViewModel>();
    /// <summary>
    /// After ActualizarListaVentas this refers to the same list object as importesRegistrados, so
    /// both names see any change to its contents.
    /// </summary>
    public List<TotalesRecaudadosPorDiaViewModel> importesActuales = new List<TotalesRecaudadosPorDiaViewModel>();
    public Transform ventasTransform;
    public DatePicker date;
    private decimal Retiros;

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so repeated enable and disable cycles
        // leave one handler per button.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        Retiros = 0;
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void LimpiarListaVentas()
    {
        // Child 0 under ventasTransform is kept, and only rows from index 1 on are destroyed.
        // Destroy takes effect at the end of the frame, so childCount stays constant during the
        // loop and stepping i reaches every row.
        if (ventasTransform.childCount > 1)
        {
            for (int i = 1; i < ventasTransform.childCount; i++)
            {
                Destroy(ventasTransform.GetChild(i).gameObject);
            }
        }
    }

    public void SolicitarRetirosMes()
    {
        // Only sends the request; CalcularTotalesConRetiros reads the withdrawals from
        // DataManager.Instance.retirosDelMes, not from this call.
        ApiController.Instance.TraerRetirosPorMes(DataManager.Instance.sucursalActual.id,date.GetSelectedMonth(), date.GetSelectedYear());
    }

    public void SumarTotalEnRetiros()
    {
        ListarVentas();
        CalcularYActualizarTotales();
        // Runs last because it writes TotalGeneral again and also sets TotalRetiros and
        // TotalDiario, which CalcularYActualizarTotales leaves untouched.
        CalcularTotalesConRetiros();
    }

    public void CalcularTotalesConRetiros()
    {
        decimal totalGeneral = 0;

        foreach (var venta in importesActuales)
        {      
            totalGeneral += venta.TotalRecaudado; 
        }
        decimal totalRetiros = SumarMontos(DataManager.Instance.retirosDelMes);
        // Net for the month: for example, 150000 collected minus 20000 withdrawn shows "130.000",
        // because N0 in es-ES uses dots for thousands and drops decimals by rounding.
        decimal neto = totalGeneral - totalRetiros;

        TotalGeneral.text = totalGeneral.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalRetiros.text = totalRetiros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDiario.text = neto.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

    }

    public void SolicitarListaVentas()
    {
        // Raises the loading-screen event before the request; ActualizarListaVentas reads the
        // results from DataManager later, so that method must run only after they are stored.
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerTotalesRecaudadosPorDia(DataManager.Instance.sucursalActual.id, date.GetSelectedMonth(), date.GetSelectedYear()); 
    }

    public void ActualizarListaVentas()
    {
        SolicitarRetirosMes();
        // Both fields end up holding DataManager's list itself; no copy is made.
        importesRegistrados = DataManager.Instance.importesDelMesPorDia;
        importesActuales = importesRegistrados;
        ListarVentas();
        CalcularYActualizarTotales();
    }

    // Componente de ventas pagina actual

    // Método principal actualizado para incluir paginación
    public void ListarVentas()
    {
        LimpiarListaVentas();

        // On an empty month the method returns before creating a Paginacion, so the page and count
        // texts keep whatever the previous listing set.
        if (importesActuales.Count == 0)
        {
            RespuestaConsulta("0 Ventas encontradas.");
            return;
        }

        // Recreating the pagination resets to page 1 every time the list is rebuilt.
        InicializarPaginacion(importesActuales.Count); // Inicia la paginación y muestra la primera página

        ActualizarPagina(); // Muestra la primera página de resultados

    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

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

        // Actualizar el estado de los botones de navegación según la paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();

        // Asegúrate de que el índice 'fin' no exceda la cantidad total de elementos
        fin = Mathf.Min(fin, importesActuales.Count);

        // Mostrar los elementos de la página actual
        for (int i = inicio; i < fin; i++)
        {
            TotalesRecaudadosPorDiaViewModel importe = importesActuales[i];

            
            var nuevaFila = Instantiate(filaVenta, ventasTransform);
            // Numbers each row by its 1-based position in the whole month, not within the page;
            // the entry at index 12 is numbered 13 on whichever page shows it.
            int posicion = i + 1;
            PopularDatosVenta(posicion,nuevaFila, importe);

            // Alternar colores de fondo
            if (i % 2 == 0)
            {
                // Parity uses the month-wide index, so shading follows the list order rather than
                // restarting on each page.
                nuevaFila.Background.color = evenColor;
            }
            else
            {
                nuevaFila.Background.color = oddColor;
            }
        }
        // Actualizar elementos visuales
        ActualizarTextoPaginacion();
    }

    public void SiguientePagina()
    {
        // Paginacion moves the page, and ActualizarPagina then redraws the rows, button states and
        // page texts from its new state.
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void PopularDatosVenta(int pos ,FilaVentaMes f, TotalesRecaudadosPorDiaViewModel p)
    {

        f.Numero.text = pos.ToString();
        // The date shows as the day plus the abbreviated Spanish month name; the other columns use
        // the same es-ES N0 format as the totals.
        f.Fecha.text = p.Fecha.ToString("dd MMM", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalEfectivo.text = p.Efectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));      
        f.TotalDebito.text = p.TarjetaDebito.ToString("N0",CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCredito.text =  p.TarjetaCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalTranferencias.text = p.TransferenciaBancaria.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCtaCorriente.text = p.CuentaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalCheque.text = p.Cheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.TotalGeneral.text = p.TotalRecaudado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Logs to the Unity console and shows the message in OutConsultaText; here it reports empty
    /// results.
    /// </summary>
    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
    }    


    public void CalcularYActualizarTotales()
    {
        // Sums cover every day in importesActuales, not only the visible page.
        decimal totalGeneral = 0;
        decimal totalEfectivo = 0;
        decimal totalCredito = 0;
        decimal totalDebito = 0;
        decimal totalTranferencia = 0;
        decimal totalCheque = 0;
        decimal totalCtaCorriente = 0;

        foreach (var venta in importesActuales)
        {
            totalGeneral += venta.TotalRecaudado;
            totalEfectivo += venta.Efectivo;
            totalCredito += venta.TarjetaCredito;
            totalDebito += venta.TarjetaDebito;
            totalTranferencia += venta.TransferenciaBancaria;
            totalCheque += venta.Cheque;
            totalCtaCorriente += venta.CuentaCorriente;
        }


        TotalGeneral.text = totalGeneral.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalEfectivo.text = totalEfectivo.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCredito.text = totalCredito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalDebito.text = totalDebito.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalTranferencias.text = totalTranferencia.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCheque.text = totalCheque.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalCtaCorriente.text = totalCtaCorriente.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

    }
    /// <summary>
    /// Adds up each Monto; an empty list gives 0.
    /// </summary>
    public decimal SumarMontos(List<RetiroResultViewModel> retiros)
    {
        decimal totalMontos = 0;

        foreach (var retiro in retiros)
        {
            totalMontos += retiro.Monto;
        }

        return totalMontos;
    }
}
