/*
 * Shows a product's stock movements for the current branch as paged rows, along with the stock
 * bought, sold and remaining. SolicitarRotacionStockProducto asks the API for the movements and
 * fills in the product fields. RotacionStockRecibida then takes the result from DataManager, sets
 * both date pickers to its range and filters it. Each filter, whether from that call or from the
 * filter button, keeps the movements between the two dates, recomputes totals and resets paging to
 * page 1. stockConsultado holds the full result, and stockFiltrado holds the part that is shown
 * and totalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RotacionStockHandler : MonoBehaviour
{
    [SerializeField] private int elementosPorPagina = 50; // Cambia el valor según lo necesites
    [Header("Producto"), Space]
    private Producto ProductoSeleccionado;

    [SerializeField] private TMP_Text NombreProducto_Text;
    [SerializeField] private TMP_Text DescripcionProducto_Text;
    [SerializeField] private TMP_Text CodInterno_Text;
    [SerializeField] private TMP_Text StockRemanente_Text;
    [SerializeField] private TMP_Text StockVendido_Text;
    [SerializeField] private TMP_Text StockComprado_Text;

    public FilaRotacionStock filaRotacionStock;

    public Transform StockContent;

    [SerializeField] private TMP_Text OutText;

    [Header("Paginación")]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    public Color oddColor;
    public Color evenColor;

    private Paginacion paginacion;

    [Header("Filtros de Fecha")]
    public DatePicker datePickerInicio;
    public DatePicker datePickerFin;

    [SerializeField] private Button botonFiltrarFechas;
    private List<StockResultado> stockConsultado = new List<StockResultado>();
    private List<StockResultado> stockFiltrado = new List<StockResultado>();

    void OnEnable()
    {
        // Suscribirse a eventos
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        botonFiltrarFechas.onClick.AddListener(FiltrarPorFecha);
    }

    private void OnDisable()
    {
        // Remover listeners
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        botonFiltrarFechas.onClick.RemoveListener(FiltrarPorFecha);
    }

    /// <summary>
    /// ProductoSeleccionado must be set before this runs, as SolicitarRotacionStockProducto does.
    /// </summary>
    public void PopulateProductoData()
    {
        // Limpiar los valores de Stock anteriores
        StockRemanente_Text.text = "";
        StockVendido_Text.text = "";
        StockComprado_Text.text = "";

        // Populate los datos de las cajas de text del producto seleccionado
        NombreProducto_Text.text = ProductoSeleccionado.NombreCorto;
        DescripcionProducto_Text.text = ProductoSeleccionado.DescripcionProducto;
        CodInterno_Text.text = ProductoSeleccionado.CodigoInterno;
    }

    public void SolicitarRotacionStockProducto(int id)
    {
        // Only starts the request; the rows are built when RotacionStockRecibida is called.
        ApiController.Instance.ObtenerStockPorProductoYSucursal(id, DataManager.Instance.sucursalActual.id);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(id);

        PopulateProductoData();
    }

    public void RotacionStockRecibida()
    {
        // Shares the DataManager list rather than copying it.
        this.stockConsultado = DataManager.Instance.stockProductoConsultado;
        // Establecer las fechas en los DatePickers
        if (stockConsultado.Count > 0)
        {
            // The list is read as newest first, so its last element sets the start date and its
            // first sets the end date. With no movements, the pickers keep their earlier dates.
            DateTime fechaMinima = stockConsultado.Last().FechaModificacion; //fecha antigua
            DateTime fechaMaxima = stockConsultado.First().FechaModificacion; //fecha mas reciente
            datePickerInicio.SetDate(fechaMinima);
            datePickerFin.SetDate(fechaMaxima);
        }

        // Llama al método de filtrado
        FiltrarPorFecha();
    }

    public void FiltrarPorFecha()
    {
        // Both ends are inclusive. The end is moved to the last second of its day, so a picked day
        // at 00:00 covers movements up to 23:59:59 that day.
        DateTime fechaInicio = datePickerInicio.GetSelectedDate();
        DateTime fechaFin = datePickerFin.GetSelectedDate();

        // Ajustar fechaFin para que cubra el final del día seleccionado
        fechaFin = fechaFin.AddDays(1).AddSeconds(-1);


        // Filtrar datos
        stockFiltrado = stockConsultado.Where(s =>
            s.FechaModificacion >= fechaInicio &&
            s.FechaModificacion <= fechaFin).ToList();

        // Mostrar los datos filtrados
        ListarStock();
    }

    /// <summary>
    /// With no matches, it zeroes the totals and shows paging for zero items without drawing rows.
    /// </summary>
    public void ListarStock()
    {
        LimpiarLista(StockContent);

        if (stockFiltrado.Count == 0)
        {
            OutText.text = "0 Movimientos encontrados en el período seleccionado.";
            ActualizarTotalesStock();
            InicializarPaginacion(0);
            ActualizarTextoPaginacion();
            return;
        }
        else
        {
            OutText.text = "";
        }

        // Actualizar los valores de los Totales del Stock 
        ActualizarTotalesStock();

        // Paging restarts at page 1 for each new filter result.
        InicializarPaginacion(stockFiltrado.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// Clears StockContent itself, so the page buttons only move paging and then call this method.
    /// </summary>
    public void ActualizarPagina()
    {
        if (stockFiltrado.Count == 0)
        {
            LimpiarFormulatio();
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        LimpiarLista(StockContent);

        // Mathf.Min keeps the last page from reading past the end of stockFiltrado.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), stockFiltrado.Count); i++)
        {
            StockResultado stock = stockFiltrado[i];
            FilaRotacionStock fila = Instantiate(filaRotacionStock, StockContent);

            // The row number is the position in the whole filtered list plus one, so numbering
            // continues across pages: if page 2 starts at index 50, its first row shows 51.
            int indexPosicion = i + 1;

            // Populate datos de filas
            PopulateDatosStock(indexPosicion, fila, stock);


            // Striping uses the index in the whole list, so colors alternate across page
            // boundaries.
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }
            else
            {
                fila.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    private void PopulateDatosStock(int pos, FilaRotacionStock f, StockResultado s)
    {
        // Convertir a int ? a a int
        int idDoc = s.IdDocumento.HasValue ? s.IdDocumento.Value : 0;
        // A missing document id becomes 0, and a 0 id disables the row's search button.
        f.SetId(idDoc);

        if (idDoc == 0)
        {
            f.DesabiltiarBotonDeBusqueda();
        }

        f.Numero.text = pos.ToString();

        // Si el modelo obtenido trae el nombre de la ubicación, lo utilizamos directamente
        string ubicacionNombre = !string.IsNullOrEmpty(s.UbicacionStockNombre)
            ? s.UbicacionStockNombre
            : DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock);

        // The location name comes from the movement itself, otherwise from DataManager by
        // IdUbicacionStock, otherwise "No ingresado".
        f.Ubicacion.text = string.IsNullOrEmpty(ubicacionNombre) ? "No ingresado" : ubicacionNombre;
        f.CantidadAntetior.text = s.CantidadAnterior.ToString();
        f.CantidadModificada.text = s.CantidadModificada.ToString();
        f.CantidadTotal.text = s.Cantidad.ToString();
        f.Operacion.text = !string.IsNullOrEmpty(s.NombreOperacion)
            ? s.NombreOperacion
            : "No ingresado";
        f.TipoDocumento.text = !string.IsNullOrEmpty(s.NombreDocumento)
            ? s.NombreDocumento
            : "No ingresado";
        f.NumeroDocumento.text = s.NumeroDocumento.HasValue
            ? s.NumeroDocumento.Value.ToString()
            : "No ingresado";
        f.Fecha.text = s.FechaModificacion.ToString("dd-MM-yyyy HH:mm");
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarFormulatio()
    {
        LimpiarLista(StockContent);
    }

    /// <summary>
    /// Child 0 is kept. Destroy takes effect at the end of the frame, so childCount does not shrink
    /// inside the loop.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        // Eliminar Anterior Contenidos
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    //Actualizar tre valores totales del stock, con el stock consultado : Vendido, Comprado y Remanente
    public void ActualizarTotalesStock()
    {
        CalcularStockComprado();
        CalcularStockVendido();
        CalcularStockRemanente();
    }

    /// <summary>
    /// Sums only stockFiltrado, so the totals follow the selected date range.
    /// </summary>
    public void CalcularStockComprado()
    {
        // ID 2: Compra de Mercaderia, Ingreso Stock
        int stockComprado = stockFiltrado
            .Where(s => s.IdTipoOperacion == 2)
            .Sum(s => s.CantidadModificada);

        StockComprado_Text.text = "Stock Comprado : " + stockComprado;
    }

    public void CalcularStockVendido()
    {
        // ID 5: Venta Realizada
        int stockVendido = stockFiltrado
            .Where(s => s.IdTipoOperacion == 5)
            .Sum(s => s.CantidadModificada);

        StockVendido_Text.text = "Stock Vendido : " + stockVendido;
    }
    // Calcular el stock restante por ubicación
    public void CalcularStockRemanente()
    {
        // Agrupar por ubicación y seleccionar la última cantidad registrada
        int stockRemanente = stockFiltrado
            .GroupBy(s => s.IdUbicacionStock)
            .Select(g => g.OrderByDescending(s => s.FechaModificacion)  // Ordenar por fecha más reciente
            .First().Cantidad)  // Tomar la cantidad más reciente de cada grupo
            .Sum();  // Sumar las cantidades más recientes de todas las ubicaciones

        // Takes the latest Cantidad for each location and adds them up: with location A at 10 and
        // later 7, and location B at 4, the label shows 11. On equal dates the element earlier in
        // the list wins, because OrderByDescending is stable.
        StockRemanente_Text.text = "Stock Remanente : " + stockRemanente;
    }
}
