/*
 * Lists the branch's documents for the current day as vouchers in a paged table, filters them, and
 * loads one for editing. Enabling the component raises a loading event and asks the API for the
 * day's documents. When the documents arrive in DataManager, ActualizarListaVoucher points
 * documentosActuales at them and ListarVoucher rebuilds the paging and the rows. Filtering swaps
 * documentosActuales for a subset of DataManager's list, and clearing the filters restores the
 * full list. The page buttons only move the Paginacion cursor and redraw the current slice.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class POSVoucherHandler : MonoBehaviour
{
    // ---------------
    // Titulo Pantalla
    // --------------
    [SerializeField]
    TMP_Text TituloText;

    /// <summary>
    /// Number of rows drawn per page; passed to Paginacion each time it is rebuilt.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    public GameEventSO OnCargaScreen;

    /// <summary>
    /// The documents being shown: either the same list object as DataManager.Instance.documentos or
    /// a filtered copy built by AplicarFiltrosVoucher.
    /// </summary>
    List<Documento> documentosActuales = new List<Documento>();
    Documento documentoConsultado = new Documento();

    public Color oddColor;
    public Color evenColor;
    // --------------
    // Especificaciones Ticket
    // -------------
    [Header("Textos Documento")]
    [Space]
    [SerializeField] TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField] TMP_Text Rut_Text, NombreCliente_Text;

    // ------------
    // Paginacion
    // ------------
    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] TMP_Text paginaActualText, TotalPaginasText, totalElementosText;
    [SerializeField] Button botonPaginaSiguiente, botonPaginaAnterior;
    Paginacion paginacion;

    public FilaVoucher filaVoucher;
    public Transform ColumnTransform; // Contenedor donde se agregaran las filas
    public PosHandler POS;

    // ---------------
    // Filtros Busqueda
    // ---------------
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre, searchNDocumento, searchNRut;

    // -------
    // Botones Guardar Voucher / Confirmar Modificacion
    // ----------

    public GameObject BotonVoucher, BotonModificarVoucher, BotonCotizacion;

#region Funciones
    // Cuando se activa este objeto -> Solicitar Vouchers
    private void OnEnable() {
         SolicitarVouchersDia();

        // Listeners are added here and removed in OnDisable, so re-enabling the panel does not
        // stack duplicate handlers on each button.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable() {
        LimpiarTextos();
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    // Request Vouchers del dia
    public void SolicitarVouchersDia() {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosDiaActual(DataManager.Instance.sucursalActual.id);
    }

    // -------------
    // Listado Voucher
    // -----------

    // Metodo llamado por UI_Manager cuando se obtienen los documentos de la BD
    public void ActualizarListaVoucher(){
        // Assigns the reference, not a copy, so later changes to DataManager's list are seen here.
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }

    public void ListarVoucher() {
        LimpiarLista();

        // When the list is empty, paging is not rebuilt, so the previous Paginacion and page
        // labels stay as they were; only the rows are cleared and the title reports zero.
        if(documentosActuales.Count == 0) {
            TituloText.text = $"0 Vouchers encontrados.";
            return;
        }

        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }


    public void ActualizarPagina() {
        LimpiarLista();

         // Checked again because the page buttons call this method directly, and a filter may have
         // emptied the list since paging was built.
         if(documentosActuales.Count == 0) {
            TituloText.text = $"0 Vouchers encontradas.";
            return;
        }
        TituloText.text = ".";

        // Listas con la página actual
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();

        Debug.Log("Listar Vouchers");
        // Indices cover the whole list, from ObtenerIndiceInicio up to but not including
        // ObtenerIndiceFinal.
        for (int i = inicio; i < final; i++) {
            Documento doc = documentosActuales[i];

            FilaVoucher fv = Instantiate(filaVoucher, ColumnTransform);
            int numero = i + 1;
            PopularDatosVoucher(numero, fv, doc);

            // Stripe colour follows the absolute index, not the row's position on the page, so
            // index 0 gets evenColor and index 1 gets oddColor.
            if(i % 2 == 0) fv.Background.color = evenColor;
            else fv.Background.color = oddColor;

        }
        ActualizarTextoPaginacion();
    }

    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o) {
        
        // FechaEmision and Id are nullable, and .Value throws InvalidOperationException on null,
        // so every listed document needs both.
        System.DateTime fechaEmision = o.FechaEmision.Value;
        
        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = fechaEmision.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // N0 with es-ES gives no decimals and a period as the thousands separator, so 12500 shows
        // as 12.500.
        f.Total.text = o.Total.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        f.SetId(o.Id.Value);
    }

    private void ActualizarTextoPaginacion() {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista() {
        // Ignorar la primera fila, es la cabecera
        if(ColumnTransform.childCount > 1) {
            // Starting at 1 keeps the header row. Destroy is deferred to the end of the frame, so
            // childCount stays fixed during this loop.
            for(int i = 1; i < ColumnTransform.childCount; i++) {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }

    public void SiguientePagina(){
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior() {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total) {
        // A fresh Paginacion is built on every listing, from the current count and the page size.
        paginacion = new Paginacion(totalProductos: total, elementosPorPagina, 1);
        
        totalElementosText.text = total.ToString();
    }
    // ---------
    // Actaulizar UI con info
    // --------

    public void LimpiarTextos() {
        NumeroDocumentoText.text = "-";
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";
    }

    // Cargar voucher a modificar
    public void CargarVoucher(int idVoucher) {

        // Also stored in DataManager so other code can reach the document under edit.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;

        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();
        NumeroDocumentoText.text = "N. Documento : " + documentoConsultado.NumeroDocumento.ToString();

        Rut_Text.text = "Rut : " + documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : " + documentoConsultado.NombreReceptor;

        POS.CargarLista(documentoConsultado.ListaItem);

        // While a loaded voucher is being edited, only the modify button stays visible.
        BotonVoucher.SetActive(false);
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        
    }

    // -----------
    // Unity Handlers
    // ---------
    private void Update() {
        
        // Polled every frame while the component is enabled, so Enter reapplies the filters.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            AplicarFiltrosVoucher();
        }

    }

    public void AplicarFiltrosVoucher() {
        // Both the filters and the document fields are lowercased, so name and RUT matching
        // ignores case. The document number filter is matched as a substring of the number's text,
        // so 12 matches 112 and 1203.
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // Reads DataManager's full list rather than documentosActuales, so each search starts from
        // all documents instead of narrowing the previous result.
        List<Documento> documentosFiltrados = DataManager.Instance.documentos.Where(doc =>
            (string.IsNullOrEmpty(filtroNombre) || (doc.NombreEmisor != null && doc.NombreEmisor.ToLower().Contains(filtroNombre)) 
            || (doc.NombreReceptor != null && doc.NombreReceptor.ToLower().Contains(filtroNombre)))
            && (string.IsNullOrEmpty(filtroNDocumento) ||doc.NumeroDocumento.ToString().Contains(filtroNDocumento)) 
            && (string.IsNullOrEmpty(filtroNRut) || (doc.RutEmisor != null && doc.RutEmisor.ToLower().Contains(filtroNRut)) 
            || (doc.RutReceptor != null && doc.RutReceptor.ToLower().Contains(filtroNRut)))
        ).ToList();
        documentosActuales = documentosFiltrados;
        // Muestra la lista filtrada en la interfaz
        ListarVoucher();
    }

    public void LimpiarFiltrosVoucher() {

        // Limpia los campos de entrada
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";

        // Points back to the shared full list rather than a copy.
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }
#endregion
}
