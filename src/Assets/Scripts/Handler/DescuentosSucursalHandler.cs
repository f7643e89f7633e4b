/*
 * Shows the branch's active discounts as a paged table, with the same request, paging and
 * row-drawing flow as the product-discount list but over Descuento objects. OnEnable wires the
 * page buttons, raises OnCargaScreen and asks ApiController for the active discounts of
 * DataManager's current branch. ActualizarListaDescuentos takes the list from DataManager,
 * rebuilds paginacion and draws the page. SiguientePagina and PaginaAnterior only move paginacion
 * and redraw.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DescuentosSucursalHandler : MonoBehaviour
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
    

    List<Descuento> DescuentosRegistrados = new List<Descuento>();
    List<Descuento> DescuentosActuales = new List<Descuento>();
    public Color oddColor;      // Color para números impares
    public Color evenColor;

    public FilaDescuentoSucursal descuentoPrefab;
    public Transform ColumnTransform;
    public GameEventStringSO Modal;

    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        // Listeners added here are removed in OnDisable, so each enable registers them once and
        // also sends a new request.
        SolicitarListaDescuentosSucursal();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarListaDescuentosSucursal()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosActivosPorSucursal(DataManager.Instance.sucursalActual.id);

    }

    public void ActualizarListaDescuentos()
    {
        DescuentosRegistrados = DataManager.Instance.descuentosSucursal;
        // Both fields now refer to the DataManager list itself, not a copy.
        DescuentosActuales = DescuentosRegistrados;

        // Pagination is rebuilt before the empty check, so an empty list still sets the total
        // label to 0 and then gets the modal message from ActualizarPagina.
        InicializarPaginacion(DescuentosActuales.Count);
        ActualizarPagina();
    }

    //Actualizar Pagina 
    public void ActualizarPagina()
    {
        LimpiarLista();

        // Returning here keeps an empty list from reading paginacion or drawing any row.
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
            Descuento descuento = DescuentosActuales[i];
            FilaDescuentoSucursal filaActual = Instantiate(descuentoPrefab, ColumnTransform);
            int contador = (i + 1);
            PopularDatosProducto(contador, filaActual, descuento);
            // Parity uses the absolute index, so the first row overall (i = 0, shown as 1) gets
            // evenColor and the colours continue unbroken from one page to the next.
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


    private void PopularDatosProducto(int pos, FilaDescuentoSucursal f, Descuento d)
    {
        f.Numero.text = pos.ToString();
        f.NombreDescuento.text = d.NombreDescuento;
        f.Porcentaje.text = d.PorcentajeDescuento.ToString();
        // Estado is a bool shown as ACTIVO or INACTIVO; the Id is converted with an explicit int
        // cast before it is stored on the row.
        f.Estado.text = d.Estado ? "ACTIVO" :  "INACTIVO";
        f.SetIdDescuento((int)d.Id);
    }

    public void LimpiarLista()
    {
        // Child 0 is kept; Destroy is deferred to the end of the frame, so childCount does not
        // shrink during the loop and all later children are removed.
        if (ColumnTransform.childCount > 1)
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

    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        Modal.Raise(_string);
    }

}
