/*
 * Shows the active discounts for one product or one service and the price each discount leaves. A
 * Solicitar call stores the item in productoConsultado or servicioConsultado and fills the header
 * texts. It also hands the item to DataManager and asks ApiController for that item's discounts at
 * the current branch. The matching Listar method then rebuilds the rows from DataManager's list,
 * pricing each row against the stored item. TipoProducto records which kind was requested last (1
 * product, 2 service), so SolicitarQuitarDescuento raises the matching event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaListaDescuentos : MonoBehaviour
{

    [Header("Datos Produco o Servicio")]
    [Space]
    [SerializeField] private TMP_Text CodInterno_text;
    [SerializeField] private TMP_Text Descripcion_text;



    [Header("Descuento")]
    [Space]
    public Transform descuentoContent;
    public Fila_DescuentoProductoPOS descuentosPOS;
    [SerializeField] private TMP_Text descuentoOutText;

    public Color oddColor;
    public Color evenColor;


    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;


    private string warning;
    [SerializeField] GameEventSO QuitarDescuentoProducto;
    [SerializeField] GameEventSO QuitarDescuentoServicio;
    /// <summary>
    /// 1 after a product request and 2 after a service request. It stays 0 until either runs, and
    /// in that case SolicitarQuitarDescuento raises nothing.
    /// </summary>
    public int TipoProducto = 0;
    #region  Solicitar Precio

    private void OnEnable()
    {
        // Clears the old rows on each enable, so rows from an earlier item do not show before a
        // new list is built.
        LimpiarLista(descuentoContent);
    }


    public void SolicitarDescuentosServicio(int idServicio)
    {
        TipoProducto = 2;
        Debug.Log("Solicitar Descuentos de Servicio");
        // The service is kept because PopulateDatosDescuentoServicio prices every row from its
        // Precio. Listing before this call uses the default empty Servicio.
        servicioConsultado = DataManager.Instance.ObtenerServicioPorId(idServicio);
        PopulateServicioData();
        DataManager.Instance.servicioParaDescuento = servicioConsultado;
        ApiController.Instance.ObtenerDescuentosActivosPorServicioYSucursal(idServicio
                                                        , DataManager.Instance.sucursalActual.id);
    }

    public void PopulateServicioData()
    {
        CodInterno_text.text = servicioConsultado.Id.ToString();
        Descripcion_text.text = servicioConsultado.Nombre;
    }


    public void ListarDescuentosServicio()
    {
        Debug.Log("Listar Descuentos de Servicio");
        
        // Rows are cleared first, so an empty result leaves only the message and no stale rows.
        LimpiarLista(descuentoContent);
        if (DataManager.Instance.descuentosServiciosParticular.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";
            return;
        }
        descuentoOutText.text = "";
        Debug.Log("Listar Descuentos de Servicio");
        // Row colours follow the zero-based index: the first row (i = 0, shown as number 1) gets
        // evenColor and the second gets oddColor.
        for (int i = 0; i < DataManager.Instance.descuentosServiciosParticular.Count; i++)
        {
            DescuentoActivoServicioViewModel item = DataManager.Instance.descuentosServiciosParticular[i];
            // Creamos la fila del POS
            Fila_DescuentoProductoPOS fila = Instantiate(descuentosPOS, descuentoContent);
            // Instanciamos los datos en la fila
            int pos = i + 1;
            PopulateDatosDescuentoServicio(pos, fila, item);
            // Dependiendo si la posicion es par o impar la pintamos de un color
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor; // Color para filas pares
            }
            else
            {
                fila.Background.color = oddColor; // Color para filas impares
            }
        }
    }


    private void PopulateDatosDescuentoServicio(int pos, Fila_DescuentoProductoPOS f, DescuentoActivoServicioViewModel s)
    {
        // Worked example: a Precio of 10000 and a ProcentajeDescuento of 15 give a discount of
        // 10000 * 0.15 = 1500. The shown value is 8500, printed with no decimals by F0. The cast
        // brings the percentage into decimal arithmetic, so 15 / 100 yields 0.15.
        decimal precioTotal =servicioConsultado.Precio;
        decimal precioTotalDescuento = precioTotal * ((decimal)s.ProcentajeDescuento / 100);
        decimal finalValor = precioTotal - precioTotalDescuento;


        f.SetId(s.IdDescuento);
        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.ProcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = $"{finalValor:F0}";
        // Tags the row as a service discount; the product version sets 1.
        f.TipoProducto = 2;
    }



    public void SolicitarDescuentosProducto(int idProducto)
    {
        TipoProducto = 1;
        // Stored because PopulateDatosDescuento prices the rows from this product's Precio.
        productoConsultado = DataManager.Instance.ObtenerProductoResultadoPorId(idProducto);
        PopulateProductoData();
        DataManager.Instance.productoParaDescuento = productoConsultado;
        ApiController.Instance.ObtenerDescuentosActivosPorProductoYSucursal(idProducto
                                                        , DataManager.Instance.sucursalActual.id);
    }

    public void PopulateProductoData()
    {
        CodInterno_text.text = productoConsultado.CodigoInterno;
        Descripcion_text.text = productoConsultado.DescripcionProducto;
    }


    public void ListarDescuentosProducto()
    {
        LimpiarLista(descuentoContent);
        if (DataManager.Instance.descuentosProductosParticular.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";
            return;
        }
        descuentoOutText.text = "";
        for (int i = 0; i < DataManager.Instance.descuentosProductosParticular.Count; i++)
        {
            DescuentoActivoProductoViewModel item = DataManager.Instance.descuentosProductosParticular[i];
            // Creamos la fila del POS
            Fila_DescuentoProductoPOS fila = Instantiate(descuentosPOS, descuentoContent);
            // Instanciamos los datos en la fila
            int pos = i + 1;
            PopulateDatosDescuento(pos, fila, item);
            // Dependiendo si la posicion es par o impar la pintamos de un color
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor; // Color para filas pares
            }
            else
            {
                fila.Background.color = oddColor; // Color para filas impares
            }
        }
    }



    private void PopulateDatosDescuento(int pos, Fila_DescuentoProductoPOS f, DescuentoActivoProductoViewModel s)
    {
        // Uses the same formula as the service rows but is based on productoConsultado, so it
        // needs an earlier SolicitarDescuentosProducto call.
        decimal precioTotal = productoConsultado.Precio;
        decimal precioTotalDescuento = precioTotal * ((decimal)s.PorcentajeDescuento / 100);
        decimal finalValor = precioTotal - precioTotalDescuento;


        f.SetId(s.IdDescuento);
        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.PorcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = $"{finalValor:F0}";
        f.TipoProducto = 1;
    }


    /// <summary>
    /// Removes every child except the first one (index 0), which stays in place. Destroy only takes
    /// effect at the end of the frame, so childCount does not shrink while the loop runs, and each
    /// index from 1 up is reached.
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
    #endregion

    /// <summary>
    /// Raises the removal event for whichever kind was requested last. The events carry no
    /// arguments.
    /// </summary>
    public void SolicitarQuitarDescuento()
    {
        if (TipoProducto == 1)
        {
            QuitarDescuentoProducto.Raise();
        }else if (TipoProducto == 2)
        {
            QuitarDescuentoServicio.Raise();
        }
    }

    /// <summary>
    /// Both start as empty instances, so the Populate methods read defaults instead of null until a
    /// Solicitar call replaces them.
    /// </summary>
    ProductoResultado productoConsultado = new ProductoResultado();
    Servicio servicioConsultado = new Servicio();
}
