/*
 * Lists a product's active discounts in a paged table of rows. SolicitarDescuentos shows the
 * loading panel and starts an API request. ListarDescuentos then builds the rows from the list
 * DataManager holds, sets up a Paginacion over its count and draws the current page. The page
 * buttons move the Paginacion and redraw through ActualizarPagina. Each row shows the business's
 * final price reduced by the discount percentage.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DescuentoNegocioHandler : MonoBehaviour
{
    [Header("Descuento")]
    [Space]
    public GameObject PanelCargaDescuentos;
    public GameObject BotonCrearDescuento;
    public Transform descuentoContent;
    public FilaDescuentoProducto filaDescuentoProducto;
    [SerializeField] private TMP_Text descuentoOutText;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private int elementosPorPagina = 50;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;

    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;



    private Paginacion paginacion;

    List<DescuentoActivoProductoViewModel> descuentosConsultados = new List<DescuentoActivoProductoViewModel>();
    public Color oddColor;      // Color para números impares
    public Color evenColor;

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so re-enabling the object never registers
    /// a handler twice.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarDescuentos(int id)
    {
        PanelCargaDescuentos.SetActive(true);
        ApiController.Instance.ObtenerDescuentosActivosPorProductoYSucursal(id, DataManager.Instance.sucursalActual.id);
        
    }

   
    public void ListarDescuentos()
    {
        // Reads the list as DataManager currently holds it, so it reflects whatever the last
        // discount request stored there.
        descuentosConsultados = DataManager.Instance.descuentosProductosParticular;
        LimpiarLista(descuentoContent);

        if (descuentosConsultados.Count == 0)
        {
            descuentoOutText.text = "0 Descuentos encontrados.";
            LimpiarDatosPaginacion();
            return;
        }

        descuentoOutText.text = "";
        InicializarPaginacion(descuentosConsultados.Count);

        ActualizarPagina();
        Debug.Log("Listar Descuentos");
    }

    private void PopulateDatosDescuento(int pos, FilaDescuentoProducto f, DescuentoActivoProductoViewModel s)
    {

        
        // Casting to decimal before dividing keeps the percentage fractional, e.g. 20% of 1000
        // gives 200 and a total of 800, shown with "F0" as whole units.
        decimal valorDescuida = ((decimal)s.PorcentajeDescuento) / 100 * (DataManager.Instance.NegocioConsultado.PrecioFinal);
        decimal precioTotal = DataManager.Instance.NegocioConsultado.PrecioFinal - valorDescuida;

        string nombre = s.NombreDescuento;

        f.SetId(s.IdDescuento);

        f.Numero.text = pos.ToString();

        f.Descuento.text = nombre;

        f.Procentaje.text = s.PorcentajeDescuento + "%"; 
        f.Fecha.text = s.FechaModificacion.ToString("yyyy-MM-dd");
        f.ValorConDescuento.text = precioTotal.ToString("F0");

    }
    
         

    public void ActualizarPagina()
    {
        if (descuentosConsultados.Count == 0)
        {
            LimpiarFormulatio();
            return;
        }

        LimpiarLista(descuentoContent);

        // The buttons are refreshed on every redraw so they match the page after each step.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();


        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFin = paginacion.ObtenerIndiceFinal();

        // Mathf.Min keeps the loop inside the list when the page's end index runs past it on a
        // short last page.
        for (int i = indiceInicio; i < Mathf.Min(indiceFin, descuentosConsultados.Count); i++)
        {
            DescuentoActivoProductoViewModel descuentoActualConsultado = descuentosConsultados[i];
            FilaDescuentoProducto filaActual = Instantiate(filaDescuentoProducto, descuentoContent);
            // The number comes from the index in the whole list, not the row's position on the
            // page, so numbering continues across pages.
            int contador = (i + 1);
            PopulateDatosDescuento(contador, filaActual, descuentoActualConsultado);
            // Colour alternates on the list index, so the first discount (index 0, shown as 1)
            // gets evenColor.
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

    public void DarBajaDescuento(int id)
    {
        // The row id is resolved through DataManager, and the found discount's IdDescuento is what
        // gets sent to the API.
        DescuentoActivoProductoViewModel descuento = DataManager.Instance.ObtenerDescuentoProductoParticularPorId(id);
        ApiController.Instance.DarBajaDescuento(descuento.IdDescuento);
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
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }


    public void LimpiarFormulatio()
    {
        descuentosConsultados = new List<DescuentoActivoProductoViewModel>();
        LimpiarDatosPaginacion();
        LimpiarLista(descuentoContent);
    }

    public void LimpiarDatosPaginacion()
    {
        // An empty Paginacion is kept instead of none, so the page methods still have an object to
        // call after clearing.
        paginacion = new Paginacion(0, elementosPorPagina);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            // Starts at index 1, so the content's first child is kept. Unity's Destroy only takes
            // effect at the end of the frame, so childCount stays the same during the loop.
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }
}
