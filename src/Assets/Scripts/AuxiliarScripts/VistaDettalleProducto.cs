/*
 * Shows one product's detail sheet and a table of its stock per location. PopularDatos is the
 * entry point. It blanks the labels and drops old stock rows, then looks the product up by id in
 * DataManager. If the product is found it fills the labels, and in either case it asks
 * ApiController for fresh stock while a loading panel is shown. ListarStock later rebuilds the
 * table from DataManager.stockConsultado and, through PopulateStock, fills the branch and global
 * totals; both read productoActual, so they rely on PopularDatos having run for the same product.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaDettalleProducto : MonoBehaviour
{
    [Header("Textos Detalle")]
    [Space]
    
    [SerializeField] private TMP_Text CodigoInternoText;
    [SerializeField] private TMP_Text CodigoProveedorText;
    [SerializeField] private TMP_Text CodigoFabricanteText;
    [SerializeField] private TMP_Text NombreText;
    [SerializeField] private TMP_Text MedidaText;

    [SerializeField] private TMP_Text DescripccionText;
    [SerializeField] private TMP_Text CategoriaText;
    
    [SerializeField] private TMP_Text SubcategoriaText;
    [SerializeField] private TMP_Text OEM_1Text;
    [SerializeField] private TMP_Text OEM_2Text;
    [SerializeField] private TMP_Text OEM_3Text;
    [SerializeField] private TMP_Text OEM_4Text;
    [SerializeField] private TMP_Text OEM_5Text;
    [SerializeField] private TMP_Text NParte_1Text;
    [SerializeField] private TMP_Text NParte_2Text;
    [SerializeField] private TMP_Text NParte_3Text;
    [SerializeField] private TMP_Text NParte_4Text;
    [SerializeField] private TMP_Text NParte_5Text;
    [SerializeField] private TMP_Text PrecioText;
    [SerializeField] private TMP_Text StockSucursalText;
    [SerializeField] private TMP_Text StockGlobalText;

    /// <summary>
    /// Labels blanked by LimpiarDatos before each product is shown; every element must be assigned,
    /// because a null entry would throw inside that loop.
    /// </summary>
    public TMP_Text[] textos;

    [Header("Stock")]
    [Space]

    public GameObject PanelCargaStock;
    public Transform StockContent; // Parent container for the scroll view content
    /// <summary>
    /// Row prefab cloned under StockContent once per stock record in ListarStock.
    /// </summary>
    public FilaStock filaStockProducto;
    [SerializeField] private TMP_Text StockOutText;
    public Color oddColor;     // Color for odd rows
    public Color evenColor;
    
    /// <summary>
    /// Product currently displayed. Each PopularDatos call replaces it, and it becomes null when
    /// the DataManager lookup returns null, which Agregar checks before raising its event.
    /// </summary>
    private ProductoResultado productoActual = new ProductoResultado();

    [SerializeField] private GameEventIntIntSO AgregarProductoACarro; 

    private void LimpiarDatos()
    {
        foreach (var t in textos)
        {
            t.text = "";
        }
    }
    
    public void PopularDatos(int id)
    {
        // Clearing first means a failed lookup or a product with missing data never shows values
        // left over from the previous product.
        LimpiarDatos();
        LimpiarLista(StockContent);
        productoActual = DataManager.Instance.ObtenerProductoResultadoPorId(id);
        if (productoActual != null)
        {
            PopulateProductoData();
        }
        
        // Stock is requested even when the lookup returned null; the table itself is filled by
        // ListarStock, not here.
        SolicitarStock(id);
    }

    private void PopulateProductoData()
    {
        // Any null or empty text field is shown as "NO INGRESADO" rather than as a blank label.
        CodigoInternoText.text = !string.IsNullOrEmpty(productoActual.CodigoInterno) ? productoActual.CodigoInterno : "NO INGRESADO";
        CodigoProveedorText.text = !string.IsNullOrEmpty(productoActual.CodigoProveedor) ? productoActual.CodigoProveedor : "NO INGRESADO";
        CodigoFabricanteText.text = !string.IsNullOrEmpty(productoActual.CodigoReferencia) ? productoActual.CodigoReferencia : "NO INGRESADO";
        NombreText.text = !string.IsNullOrEmpty(productoActual.NombreCorto) ? productoActual.NombreCorto : "NO INGRESADO";
        
        MedidaText.text = !string.IsNullOrEmpty(productoActual.Medida) ? productoActual.Medida : "NO INGRESADO";
        
        DescripccionText.text = !string.IsNullOrEmpty(productoActual.DescripcionProducto) ? productoActual.DescripcionProducto : "NO INGRESADO";
        
        // Category and subcategory are both resolved from the subcategory id, so a null id shows
        // the placeholder in both labels.
        CategoriaText.text = productoActual.IdSubcategoria != null ? DataManager.Instance.GetNombreCategoriaBySubcategoriaId((int)productoActual.IdSubcategoria) : "NO INGRESADO";
        SubcategoriaText.text = productoActual.IdSubcategoria != null ? DataManager.Instance.GetNombreSubcategoriaById((int)productoActual.IdSubcategoria) : "NO INGRESADO";

        // A price of zero counts as not entered; other prices use es-ES grouping with no decimals,
        // so 12500 shows as "12.500".
        PrecioText.text = productoActual.Precio != 0 ? productoActual.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES")) : "NO INGRESADO";

        Debug.Log("Clear Stock");
        // Totals show "-" until ListarStock calls PopulateStock.
        StockSucursalText.text = "-";
        StockGlobalText.text = "-";

        CargarOEMsYPartes();
    }
    private void CargarOEMsYPartes()
    {
        // There are exactly five OEM slots and five part-number slots. A list of 3 OEMs fills
        // slots 1 to 3 and shows "---" in slots 4 and 5. Entries past the fifth are not shown, and
        // a null list shows "---" in every slot.
        TMP_Text[] oemTextDisplays = new TMP_Text[] { OEM_1Text, OEM_2Text, OEM_3Text, OEM_4Text, OEM_5Text };
        TMP_Text[] parteTextDisplays = new TMP_Text[] { NParte_1Text, NParte_2Text, NParte_3Text, NParte_4Text, NParte_5Text };

        for (int i = 0; i < oemTextDisplays.Length; i++)
        {
            if (productoActual.Oems != null && i < productoActual.Oems.Count && !string.IsNullOrEmpty(productoActual.Oems[i]))
            {
                oemTextDisplays[i].text = productoActual.Oems[i];
            }
            else
            {
                oemTextDisplays[i].text = "---";
            }
        }

        for (int i = 0; i < parteTextDisplays.Length; i++)
        {
            if (productoActual.NumerosParte != null && i < productoActual.NumerosParte.Count && !string.IsNullOrEmpty(productoActual.NumerosParte[i]))
            {
                parteTextDisplays[i].text = productoActual.NumerosParte[i];
            }
            else
            {
                parteTextDisplays[i].text = "---";
            }
        }
    }

    public void Agregar()
    {
        if (productoActual != null )
        {
            // Sends the product id and its stock location id, cast to int, to listeners of the
            // cart event.
            AgregarProductoACarro.Raise(productoActual.Id,(int) productoActual.IdUbicacionStock);
        }
    }


    public void PopulateStock()
    {
        // Branch stock is the Cantidad of the record for the current branch; global stock is the
        // total DataManager reports for the product.
        StockSucursalText.text = DataManager.Instance.
            ObtenerStockSucursalPorIdDeProducto(productoActual.Id, DataManager.Instance.sucursalActual.id).Cantidad.ToString();
        StockGlobalText.text = DataManager.Instance.ObtenerCantidadTotalPorIdProducto(productoActual.Id).ToString();
    }
    #region Tabla Stock

    public void SolicitarStock(int id)
    {
        // The loading panel is shown before the request is issued; PopularDatos calls this for
        // every product displayed.
        PanelCargaStock.SetActive(true);

        ApiController.Instance.ObtenerUltimoStockPorProducto(id);
    }

    /// <summary>
    /// Rebuilds the stock table from DataManager.stockConsultado. An empty list shows "0 Stocks
    /// encontrados." and returns before PopulateStock, so the totals keep their previous text.
    /// </summary>
    public void ListarStock()
    {
        LimpiarLista(StockContent);
        if (DataManager.Instance.stockConsultado.Count == 0)
        {
            StockOutText.text = "0 Stocks encontrados.";
            return;
        }
        StockOutText.text = "";

        Debug.Log("Listar Stock");
        for (int i = 0; i < DataManager.Instance.stockConsultado.Count; i++)
        {
            Stock stock = DataManager.Instance.stockConsultado[i];

            FilaStock filaInstance = Instantiate(filaStockProducto, StockContent);

            // Rows are numbered from 1, so index 0 displays as 1.
            int pos = i + 1;

            PopulateDatosStock(pos, filaInstance, stock);

            // Colouring follows the zero-based index: the first row (shown as 1) gets evenColor,
            // the second gets oddColor, and so on.
            if (i % 2 == 0)
            {
                filaInstance.Background.color = evenColor;
            }
            else
            {
                filaInstance.Background.color = oddColor;
            }
        }
        // Totals are filled after the rows and use productoActual, so the stock list has to belong
        // to the product last passed to PopularDatos.
        PopulateStock();
    }

    /// <summary>
    /// Removes every child of content except the first, which stays in place. Unity's Destroy takes
    /// effect at the end of the frame, so childCount does not shrink during the loop and indexes 1
    /// to childCount-1 stay valid.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }

    private void PopulateDatosStock(int pos, FilaStock f, Stock s)
    {
        // The record id is stored on the row, and the branch and location ids are turned into
        // names through DataManager. DesabiltiarEdicion is then called on the row.
        f.SetId(s.Id);
        f.Numero.text = (pos).ToString();
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock).ToString();
        f.Cantidad.text = s.Cantidad.ToString();
        f.CantidadCritica.text = s.StockCritico.ToString();
        f.DesabiltiarEdicion();
    }
    #endregion
}
