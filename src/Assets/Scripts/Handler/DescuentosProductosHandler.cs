/*
 * Shows the current branch's product discounts as a paged table of rows cloned from a prefab.
 * Enabling the component wires the page buttons, raises OnCargaScreen and asks ApiController for
 * the discounts of DataManager's current branch. ActualizarListaProductos then takes the list held
 * in DataManager, builds a Paginacion for its size and draws the current page. Every redraw clears
 * the old rows and sets the buttons and page labels from the shared paginacion object. An empty
 * list is reported through the Modal event instead of drawing rows.
 */
using System.Collections.Generic;

using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DescuentosProductosHandler : MonoBehaviour
{

    [Header("Paginacion Descuentos Productos")]
    [Space]
   

    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;

    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    private Paginacion paginacion;

    public GameEventSO OnCargaScreen;
    [SerializeField] public Descuento documentoSeleccionado;

    /// <summary>
    /// After ActualizarListaProductos both lists point at the same DataManager list object; no copy
    /// is made.
    /// </summary>
    List<DescuentoProductoViewModel> DescuentosRegistrados = new List<DescuentoProductoViewModel>();
    List<DescuentoProductoViewModel> DescuentosActuales = new List<DescuentoProductoViewModel>();


    public Color oddColor;      // Color para números impares
    public Color evenColor;

    public FilaDescuento descuentoPrefab;

    public Transform ColumnTransform;

    public GameEventStringSO Modal;

    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        Modal.Raise(_string);
    }

    public void SolicitarListaDescuentosProductos()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosProductosPorSucursal( DataManager.Instance.sucursalActual.id);

    }

    public void ActualizarListaProductos()
    {
        DescuentosRegistrados = DataManager.Instance.descuentosProductos;
        DescuentosActuales = DescuentosRegistrados;

        ListarDescuentosProductos();
    }

    //Listar Descuentos
    public void ListarDescuentosProductos()
    {

        LimpiarLista();

        // The empty check comes before InicializarPaginacion, so an empty result shows only the
        // modal message and does not rebuild paginacion or the total label.
        if (DescuentosActuales.Count == 0)
        {
           RespuestaConsulta("0 Descuentos en Productos encontrados.");
            return;
        }
       

        InicializarPaginacion(DescuentosActuales.Count);
        ActualizarPagina();
    }

    //Actualizar Pagina 
    public void ActualizarPagina()
    {
        LimpiarLista();
        
        if (DescuentosActuales.Count == 0)
        {
            RespuestaConsulta("0 Descuentos en Productos encontrados."); 
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFin = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Colaboradores");
        // Mostrar solo los productos de la página actual
        for (int i = indiceInicio; i < indiceFin; i++)
        {
            DescuentoProductoViewModel productoActual = DescuentosActuales[i];
            FilaDescuento filaActual = Instantiate(descuentoPrefab, ColumnTransform);
            int contador = (i + 1);
            PopularDatosProducto(contador, filaActual, productoActual);
            // Colour follows the absolute index, not the row's place on the page: i = 0 (shown as
            // 1) gets evenColor, i = 1 (shown as 2) gets oddColor, and the parity carries across
            // pages.
            if (i % 2 == 0)
            {
                filaActual.Background.color = evenColor;
            }
            else
            {
                filaActual.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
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

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
   


    private void PopularDatosProducto(int pos, FilaDescuento f, DescuentoProductoViewModel d)
    {
       
        f.Numero.text = pos.ToString();
        f.NombreDescuento.text = d.NombreProducto;
        f.Procentaje.text = d.PorcentajeDescuento.ToString();
        f.DescripccionProducto.text = d.DescripcionProducto;
        f.SetIdDescuento(d.IdDescuento);
        f.SetIdProducto(d.IdProducto);
    }

    public void LimpiarLista()
    {
        // Child 0 of ColumnTransform is never removed. Destroy takes effect at the end of the
        // frame, so childCount stays the same during the loop and every row from index 1 is
        // scheduled; rows instantiated right after, in the same frame, are not affected.
        if(ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
      
    }



    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable as a pair, so re-enabling does not
    /// register them twice; each enable also requests a fresh list.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        SolicitarListaDescuentosProductos();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
}
