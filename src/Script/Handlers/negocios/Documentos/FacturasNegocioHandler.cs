/*
 * Loads and pages the purchase invoices that contain one product, and from them works out its last
 * invoice cost, weighted average cost and stock value. SolicitarFacturas stores the product id,
 * shows the loading panel and asks ApiController for the invoices. ListarFacturas then reads
 * DataManager's factrurasIngresadas, sorts them newest first, computes the costs, writes them to
 * read-only inputs and builds the first page. idProducto and facturasConsultadas are the state
 * that the cost, paging and row methods all read. LimpiarFormulario resets that state on enable
 * and whenever a page finds no invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FacturasNegocioHandler : MonoBehaviour
{
    [Header("Factura")]
    [Space]
    public TMP_InputField CostoUltimaFacturaText;
    public TMP_InputField CostoPromedioPonderadoText;
    public TMP_InputField ValorEnStockText;
    public GameObject PanelCargaFactura;
    public Transform facturasContent;
    public FilaFacturaProducto filaFacturaProducto;
    [SerializeField] private TMP_Text facturasOutText;

    /// <summary>
    /// Rows per page, used both for real results and for the empty Paginacion built on reset.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Replaced, not updated in place, by InicializarPaginacion and LimpiarDatosPaginacion.
    /// OnEnable reaches LimpiarDatosPaginacion, so this is set before any page button can be
    /// clicked.
    /// </summary>
    private Paginacion paginacion;
    public Color oddColor;
    public Color evenColor;
    /// <summary>
    /// Product whose invoice lines are priced and listed; 0 after LimpiarFormulario.
    /// </summary>
    private int idProducto;
    /// <summary>
    /// Invoices of the current query, newest FechaEmision first; every cost, paging and row method
    /// reads this list.
    /// </summary>
    List<Documento> facturasConsultadas = new();
    private decimal CostoUltimaFactura;
    private decimal CostoPromedioPonderado;
    private decimal ValorTotalEnStock;
    public StockNegocioHandler stockHandler;

    public decimal GetCostoPromedioPonderado()
    {
        return CostoPromedioPonderado;
    }

    /// <summary>
    /// Returns the value cached by the last ListarFacturas, or 0 after a clear.
    /// </summary>
    public decimal GetCostoCostoUltimaFactura()
    {
        return CostoUltimaFactura;
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable so that re-enabling the panel doesn't
        // stack handlers, which would move several pages per click.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        // Each enable starts from an empty form, so results for an earlier product don't show.
        LimpiarFormulario();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarFacturas(int id)
    {
        // ListarFacturas filters invoice lines by this id, so it must be set before that runs.
        this.idProducto = id;
        PanelCargaFactura.SetActive(true);
        ApiController.Instance.ObtenerFacturasPorProductoYSucursal(DataManager.Instance.sucursalActual.id, id);
    }

    //consultar costo Unitario
    public void ListarFacturas()
    {
        Debug.Log("Listar Facturas");
        //limpiar lista
        LimpiarLista(facturasContent);
        // si la lista esta vacia salir
        if (DataManager.Instance.factrurasIngresadas.Count == 0)
        {
            // With no invoices, all three costs and the paging are zeroed so figures from an
            // earlier product don't remain on screen.
            facturasOutText.text = "0 Facturas de Compra encontradas.";
            facturasConsultadas = new();
            CostoUltimaFactura = 0;
            CostoPromedioPonderado = 0;
            ValorTotalEnStock = 0;
            UpdateCostoUltimaFactura();
            UpdateCostoPromedioPonderado();
            UpdateValorTotalStock();
            LimpiarDatosPaginacion();
            return;
        }

        // Sorting newest first sets both the row order and which invoice counts as the last one.
        facturasConsultadas = DataManager.Instance
                                        .factrurasIngresadas
                                        .OrderByDescending(f => f.FechaEmision)
                                        .ToList();
        // 1. Calcular el costo promedio ponderado de todas las facturas
        CostoPromedioPonderado = CalcularCostoPromedioPonderado(idProducto);
        //costo ultima factura
        CostoUltimaFactura = CalcularPrecioUltimaFactura(idProducto);

        // 2. Actualizar los valores en la interfaz
        UpdateCostoUltimaFactura();
        UpdateCostoPromedioPonderado();
        // This runs after CostoPromedioPonderado is set because the stock value multiplies stock
        // by it; for example, stock 20 with an average of 1.200 gives 24.000.
        UpdateValorTotalStock();

        facturasOutText.text = "";

        // 3. Inicializar la paginación con el total de facturas
        InicializarPaginacion(facturasConsultadas.Count);

        // 4. Mostrar las facturas en la página actual
        ActualizarPagina();
    }

    // Método para calcular costo promedio ponderado de un producto específico
    private decimal CalcularCostoPromedioPonderado(int idProducto)
    {
        // Sums quantity × unit price and quantity over every matching line of every invoice. For
        // example, lines of 10 at 1.000 and 5 at 1.600 give 18.000 / 15 = 1.200. Several lines for
        // the product in one invoice all count.
        decimal costoPromedioPonderadoTotal = 0;
        int CantidadTotal = 0;

        // Recorrido de documentos
        foreach (var documento in facturasConsultadas)
        {
            // Filtrar el producto en cada documento
            var itemsDelProducto = documento.ListaItem.Items
                .Where(item => item.Codigo == idProducto);

            foreach (var item in itemsDelProducto)
            {
                costoPromedioPonderadoTotal += item.Cantidad * item.PrecioUnitario;
                CantidadTotal += item.Cantidad;
            }
        }

        // With no matching units it returns 0 rather than dividing by zero.
        return CantidadTotal > 0 ? costoPromedioPonderadoTotal / CantidadTotal : 0;
    }

    // Método para calcular precio de última compra de un producto específico
    private decimal CalcularPrecioUltimaFactura(int idProducto)
    {
        // Recorrer documentos en orden descendente
        foreach (var documento in facturasConsultadas
            .OrderByDescending(f => f.FechaEmision))
        {
            // Buscar el producto en cada documento
            var itemDelProducto = documento.ListaItem.Items
                .FirstOrDefault(i => i.Codigo == idProducto);

            // Si se encuentra el producto, retornar su precio
            if (itemDelProducto != null)
                return itemDelProducto.PrecioUnitario;
        }

        // Returns 0 when no invoice contains the product. Otherwise the loop has already returned
        // the price from the newest invoice that holds it, taken from that invoice's first
        // matching line.
        return 0;
    }


    /// <summary>
    /// Uses whatever CostoPromedioPonderado holds at call time, so the result is 0 after a clear.
    /// The result is also cached in ValorTotalEnStock.
    /// </summary>
    public decimal CalcularValorTotalStock()
    {
        int stockTotal = stockHandler.CalcularStockTotal(); // Stock acumulado
        ValorTotalEnStock = stockTotal * CostoPromedioPonderado;

        Debug.Log($"Valor total del stock calculado: {ValorTotalEnStock}");
        return ValorTotalEnStock;
    }



    public void ActualizarPagina()
    {
        // Limpiar la lista de elementos previos
        LimpiarLista(facturasContent);

        // An empty list resets the whole form, including idProducto and paging, instead of drawing
        // rows.
        if (facturasConsultadas.Count == 0)
        {
            LimpiarFormulario();
            return;
        }

        // Actualizar el estado de los botones
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Calcular el índice de inicio y fin para la página actual
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), facturasConsultadas.Count); i++)
        {
            // i indexes the full list, so row numbers continue across pages instead of restarting
            // at 1, and the Min bound stops the last page at the list end.
            Documento documento = facturasConsultadas[i];

            // Instanciar una fila para cada documento
            FilaFacturaProducto fila = Instantiate(filaFacturaProducto, facturasContent);

            //calculo numero de fila 
            int numeroFila = i + 1;
            // Rellenar la fila con los datos del documento
            PopulateDatosStock(numeroFila, fila, documento);

        }

        // Actualizar los textos de la paginación
        ActualizarTextoPaginacion();

    }

    private void PopulateDatosStock(int pos, FilaFacturaProducto f, Documento d)
    {
        // Id and FechaEmision must be non-null, since .Value throws InvalidOperationException
        // otherwise.
        f.SetId(d.Id!.Value);

        f.Numero.text = pos.ToString();

        f.NumeroFactura.text = d.NumeroDocumento.ToString();

        f.Proveedor.text = d.NombreEmisor;

        f.Fecha.text = d.FechaEmision.Value.ToString("yyyy-MM-dd");

        var item = ObtenerItemPorCodigo(d, idProducto); // Método para obtener el Item del producto en un documento dado
        // If the invoice has no line for the product, price and quantity keep the row prefab's
        // text.
        if (item != null)
        {
            // es-CL N0 uses dots for thousands and no decimals, so 1234567 shows as "1.234.567".
            f.PrecioUnitario.text = item.PrecioUnitario.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
            f.Cantidad.text = item.Cantidad.ToString();
        }

    }

    private Item ObtenerItemPorCodigo(Documento documento, int idProducto)
    {
        // Only the first line with this product code is used, even if the invoice lists it more
        // than once.
        return documento.ListaItem.Items.FirstOrDefault(item => item.Codigo == idProducto);
    }


    // Método para actualizar los textos de la paginación
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    // Navegar a la siguiente página
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    // Navegar a la página anterior
    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        // Always starts at page 1 for a new result set.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    // Limpiar el formulario y los datos de paginación
    public void LimpiarFormulario()
    {
        facturasConsultadas = new(); ;
        LimpiarLista(facturasContent);
        CostoUltimaFactura = 0;
        CostoPromedioPonderado = 0;
        ValorTotalEnStock = 0;
        CostoUltimaFacturaText.text = "";
        CostoPromedioPonderadoText.text = "";

        this.idProducto = 0;
        // The text fields were blanked above, and these calls then write the zero costs, so both
        // fields show "0".
        this.UpdateCostoUltimaFactura();
        this.UpdateCostoPromedioPonderado();

        LimpiarDatosPaginacion();
    }

    public void LimpiarDatosPaginacion()
    {
        // An empty Paginacion rather than null keeps the page handlers callable, and both buttons
        // are disabled.
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    public void LimpiarLista(Transform content)
    {
        // Child 0 is kept and only later children are destroyed. Destroy takes effect at the end
        // of the frame, so childCount doesn't shrink while the loop runs.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    public void UpdateCostoUltimaFactura()
    {
        // readOnly is lifted only around the write and then restored, so the user can't edit the
        // figure.
        CostoUltimaFacturaText.readOnly = false;
        CostoUltimaFacturaText.text = FormatToThousands(CostoUltimaFactura);
        CostoUltimaFacturaText.readOnly = true;
    }

    public void UpdateCostoPromedioPonderado()
    {
        CostoPromedioPonderadoText.readOnly = false;
        CostoPromedioPonderadoText.text = FormatToThousands(CostoPromedioPonderado);
        CostoPromedioPonderadoText.readOnly = true;
    }

    public void UpdateValorTotalStock()
    {
        ValorEnStockText.readOnly = false;
        // Recomputes the stock value on each call instead of showing the cached ValorTotalEnStock.
        ValorEnStockText.text = FormatToThousands(CalcularValorTotalStock());
        ValorEnStockText.readOnly = true;
    }

    private string FormatToThousands(decimal value)
    {
        // Rounds away the decimals and adds dot separators, so 1234.6 shows as "1.235".
        return value.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
    }

}
