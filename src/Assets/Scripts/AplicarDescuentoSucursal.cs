/*
 * Lists the current branch's active discounts, ten per page by default, and each row shows the
 * price the point-of-sale total would have after that discount. Enabling the component requests
 * the discounts through ApiController. ActualizarListaDescuentos then reads the list from
 * DataManager, so it must run after that data has arrived. Choosing a discount of 10 percent or
 * more raises ModalAdmin and stores the choice in descuentoSucursalSeleccionado, which
 * DescuentoValido later passes to the POS; smaller ones go to the POS at once.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AplicarDescuentoSucursal : MonoBehaviour
{
    [SerializeField]
    private TMP_Text TotalActual;


    #region Pagination - Descuentos
    [Header("Paginacion Descuentos Productos")][Space]
    [SerializeField]
    private TMP_Text paginaActualText;
    [SerializeField]
    private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;
    /// <summary>
    /// Created in InicializarPaginacion; the page buttons call into it, so a list must already be
    /// loaded before they are pressed.
    /// </summary>
    private Paginacion paginacion;
    [SerializeField]
    private int elementosPorPagina = 10;

    /// <summary>
    /// Full list from DataManager; DescuentosActuales keeps only the entries whose Estado is true,
    /// and that is what the pages show.
    /// </summary>
    private List<Descuento> DescuentosRegistrados = new List<Descuento>();
    private List<Descuento> DescuentosActuales = new List<Descuento>();
    #endregion

    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    public FilaDescuentoSucursalPOS descuentoPrefab;
    public Transform ColumnTransform;

    public GameEventStringSO Modal;

    public PosHandler POS;

    /// <summary>
    /// Shared between AplicarDescuento and DescuentoValido so a discount held back for admin
    /// approval can still be applied afterwards.
    /// </summary>
    private Descuento descuentoSucursalSeleccionado = new Descuento();

    public UnityEvent ModalAdmin;

    private void OnEnable()
    {
        // These listeners are removed in OnDisable, so repeated enables do not stack duplicate
        // handlers.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        // Each enable asks for a fresh list instead of reusing the previous one.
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
        // Inactive discounts are dropped before paging, so the page and element counts reflect
        // active ones only.
        DescuentosActuales = DescuentosRegistrados.Where(d => d.Estado).ToList();
        InicializarPaginacion(DescuentosActuales.Count);
        ActualizarPagina();
        PopulatePrecioTotal();
    }

    void PopulatePrecioTotal()
    {
        // N0 with es-ES groups thousands with periods and drops decimals, so 12500 becomes 12.500.
        TotalActual.text = "Total Actual : " + POS.TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        // With no active discounts the modal reports it, and the method returns before touching
        // the pagination or the buttons.
        if (DescuentosActuales.Count == 0)
        {
            RespuestaConsulta("0 Descuentos en Productos encontrados.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Colaboradores");

        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Descuento d = DescuentosActuales[i];

            FilaDescuentoSucursalPOS f = Instantiate(descuentoPrefab, ColumnTransform);

            // Row numbers are one-based and continue across pages: at 10 per page, the first row
            // of page 2 shows 11.
            int pos = i + 1;

            PopularDatosProducto(pos, f, d);

            // Parity uses the absolute index, so the color pattern carries on across pages instead
            // of restarting.
            if (i % 2 == 0)
            {
                f.Background.color = evenColor;
            }
            else
            {
                f.Background.color = oddColor;
            }
        }
        ActualizarTextoPaginacion();
    }

    private void PopularDatosProducto(int pos, FilaDescuentoSucursalPOS f, Descuento d)
    {
        // Every row is priced against the same POS total, not stacked on top of other discounts.
        decimal totalProductos = POS.TOTAL;

        // The percentage is cast to int, which drops any fraction, and then divided as a decimal.
        // A total of 20000 at 15 gives 20000 × 0.15 = 3000 off, so the row shows 17.000.
        decimal montoDescuento = totalProductos * ((decimal)(int)d.PorcentajeDescuento / 100);

        decimal precioConDescuentoTotal = totalProductos - montoDescuento;

        f.Numero.text = pos.ToString();
        f.NombreDescuento.text = d.NombreDescuento;
        f.Porcentaje.text = d.PorcentajeDescuento.ToString();
        f.PrecioConDescuento.text = precioConDescuentoTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetIdDescuento((int)d.Id);
    }

    public void AplicarDescuento(int id)
    {
        descuentoSucursalSeleccionado = DataManager.Instance.ObtenerDescuentoSucursalPorId(id);
        // Returns after raising ModalAdmin and leaves the selection stored so DescuentoValido can
        // apply it later.
        if (descuentoSucursalSeleccionado.PorcentajeDescuento >= 10)//10 o mas, aplica descuento pero pide auth de admin antes de seguir
        {
            ModalAdmin.Invoke();
            return;
        } else {
            POS.AgregarDescuentoAdicional(descuentoSucursalSeleccionado.PorcentajeDescuento);
        }
    }

    /// <summary>
    /// Applies whatever AplicarDescuento last stored; before any selection the field holds a
    /// default Descuento.
    /// </summary>
    public void DescuentoValido()
    {
        POS.AgregarDescuentoAdicional(descuentoSucursalSeleccionado.PorcentajeDescuento);
    }

    public void QuitarDescuento()
    {
        POS.QuitarDescuentoAdicional();
    }

    /*Funciones utilizadas por La paginacion*/

    public void LimpiarLista()
    {
        // Child 0 is kept and only later siblings are destroyed. Destroy is deferred to the end of
        // the frame, so childCount stays the same while the loop runs.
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
        // Each reload restarts at page 1 with the configured page size.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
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
