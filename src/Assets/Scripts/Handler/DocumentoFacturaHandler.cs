/*
 * Lists stored purchase documents of the current branch in a paged table and lets the user narrow
 * them with three text filters. OnEnable raises OnCargaScreen and sends one ApiController request;
 * a second request method differs only in the ApiController call it makes. ActualizarFacturas
 * points documentosActuales at DataManager.factrurasIngresadas and lists it. FiltrarDocumentos
 * always filters that full list, and LimpiarFiltros empties the inputs and restores it. Every
 * listing path ends in ListarFacturas, which rebuilds paginacion from the list size and redraws
 * rows, while Output_Text carries the empty-result message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DocumentoFacturaHandler : MonoBehaviour
{
    [Header("Campos de Busqueda")]
    [Space]
    public TMP_InputField RutProveedor_Input;
    public TMP_InputField Numero_Documento_Input;
    public TMP_InputField Termino_Input;
    [SerializeField] private TMP_Text Output_Text;

    public GameEventSO OnCargaScreen;
    public Color oddColor;      // Color para números impares
    public Color evenColor;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;

    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    private Paginacion paginacion;
    List<Documento> documentosActuales = new List<Documento>();

    public Transform FacturasTransform;


    public FilaDocumentoFactura filaDocumentoFactura;
    

    private void OnEnable()
    {
        // The request is sent before the page buttons are wired; rows only appear once
        // ActualizarFacturas runs.
        SoliciartFacturasGuardadas();

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }


    #region Obtener Documentos
    public void SoliciartFacturasGuardadas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosConListaItemsTipo7(DataManager.Instance.sucursalActual.id);
       
    }
    /// <summary>
    /// ActualizarFacturas reads factrurasIngresadas whichever of the two requests was sent.
    /// </summary>
    public void SoliciartFacturasStockCargado()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosConListaItemsTipo8(DataManager.Instance.sucursalActual.id);
       
    }

    public void ActualizarFacturas()
    {
        // Assigns the DataManager list itself, so documentosActuales and factrurasIngresadas are
        // one object until a filter replaces it with a new list.
        documentosActuales = DataManager.Instance.factrurasIngresadas;
        ListarFacturas();
    }

    #endregion

    #region Listar Documentos
    //Listar Documentos
    public void ListarFacturas()
    {
        LimpiarLista();

        if (documentosActuales.Count == 0)
        {
            Output_Text.text = "0 Facturas de Compra encontradas.";
            return;
        }


        // Pagination is rebuilt on every listing, so after a filter or a reset the page state and
        // total label match the new count.
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();

       
    }

    //Actualizar Pagina
    public void ActualizarPagina()
    {
        LimpiarLista();

        if (documentosActuales.Count == 0)
        {
            Output_Text.text = "0 Facturas de Compra encontradas."; 
            return;
        }

        // A non-empty page overwrites any earlier "0 Facturas" message.
        Output_Text.text = ".";

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFin = paginacion.ObtenerIndiceFinal();

        // Mostrar solo los productos de la página actual
        for (int i = indiceInicio; i < indiceFin; i++)
        {
            Documento documentoActivo = documentosActuales[i];
            FilaDocumentoFactura filaActual = Instantiate(filaDocumentoFactura, FacturasTransform);
            int contador = (i + 1);
            PopularDatosFactura(contador, filaActual, documentoActivo);
            // Row colour follows the absolute index: i = 0 gets evenColor and i = 1 gets oddColor,
            // and the alternation continues across page boundaries.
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

    private void PopularDatosFactura(int pos, FilaDocumentoFactura f, Documento o)
    {

        // FechaEmision and Id are nullable and read with .Value, which throws
        // InvalidOperationException when they hold no value, so each listed document must have
        // both set. The Numero column shows the document number rather than the row position, and
        // the date is shown as day-month-year with 24-hour time.
        DateTime fechaEmision = o.FechaEmision.Value;

        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = fechaEmision.ToString("dd-MM-yyyy HH:mm");
        f.RutEmisor.text = o.RutEmisor;
        f.NombreEmisor.text = o.NombreEmisor;
        f.SetId(o.Id.Value);

       
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarLista()
    {
        // Child 0 of FacturasTransform is kept. Destroy is deferred to the end of the frame, so
        // childCount stays fixed while looping and all later children are removed.
        if (FacturasTransform.childCount > 1)
        {
            for (int i = 1; i < FacturasTransform.childCount; i++)
            {
                Destroy(FacturasTransform.GetChild(i).gameObject);
            }
        }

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
    #endregion

    #region Filtrar Documentos

    public void FiltrarDocumentos()
    {
        // Texto de los filtros (trim para evitar espacios no deseados)
        string rutProveedor = RutProveedor_Input.text.Trim();
        // Filtering starts from the full DataManager list each time, so filters do not stack on a
        // previous result.
        string numDocumento = Numero_Documento_Input.text.Trim();
        string termino = Termino_Input.text.Trim();

        // Filtrado usando los filtros opcionales
        List<Documento> documentosFiltrados = DataManager.Instance.factrurasIngresadas
            .Where(doc =>
            {
                // Each filled filter is ANDed into pasaFiltro, so a document must pass every
                // filter the user typed; empty filters are skipped.
                bool pasaFiltro = true;

                // Filtrar por Rut Proveedor si se ingresó
                if (!string.IsNullOrEmpty(rutProveedor))
                {
                    // An asterisk anywhere switches to exact, case-insensitive equality after all
                    // asterisks are removed, so "1234*" matches only a RutEmisor of "1234".
                    // Without one, a case-insensitive substring match is used, and documents with
                    // no RutEmisor are dropped.
                    if (rutProveedor.Contains("*"))
                    {
                        string rutBase = rutProveedor.Replace("*", "").Trim();
                        pasaFiltro &= string.Equals(doc.RutEmisor, rutBase, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        pasaFiltro &= !string.IsNullOrEmpty(doc.RutEmisor) &&
                                      doc.RutEmisor.IndexOf(rutProveedor, StringComparison.OrdinalIgnoreCase) >= 0;
                    }

                }

                // Filtrar por Número de Documento si se ingresó
                if (!string.IsNullOrEmpty(numDocumento))
                {
                    // Numbers are compared as text, so "45" matches 45, 145 and 4500, while "45*"
                    // matches only 45.
                    string numDocumentoStr = doc.NumeroDocumento.ToString().Trim();
                    string filtroNumDoc = numDocumento.Trim();

                    if (numDocumento.Contains("*"))
                    {
                        string numBase = filtroNumDoc.Replace("*", "").Trim();
                        // Coincidencia total para documento
                        pasaFiltro &= string.Equals(numDocumentoStr, numBase, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        pasaFiltro &= numDocumentoStr.IndexOf(filtroNumDoc, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
                // Filtrar por término en Nombre Emisor o en items (Descripción o CodigoInterno) si se ingresó
                if (!string.IsNullOrEmpty(termino))
                {
                    // The same asterisk rule picks exact or substring matching here. The term is
                    // tried first against NombreEmisor and, only if that fails, against each
                    // item's Descripcion and then its CodigoInterno.
                    bool esCoincidenciaTotal = termino.Contains("*");
                    string terminoBase = termino.Replace("*", "").Trim();

                    bool coincideTermino = false;
                    // Chequear NombreEmisor
                    if (!string.IsNullOrEmpty(doc.NombreEmisor))
                    {
                        if (esCoincidenciaTotal)
                        {
                            coincideTermino |= string.Equals(doc.NombreEmisor, terminoBase, StringComparison.OrdinalIgnoreCase);
                        }
                        else
                        {
                            coincideTermino |= doc.NombreEmisor.IndexOf(terminoBase, StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                    }
                    // Si aún no se encontró coincidencia, chequear en la lista de items
                    if (!coincideTermino && doc.ListaItem != null && doc.ListaItem.Items != null)
                    {
                        foreach (var item in doc.ListaItem.Items)
                        {
                            if (!string.IsNullOrEmpty(item.Descripcion))
                            {
                                if (esCoincidenciaTotal)
                                {
                                    if (string.Equals(item.Descripcion, terminoBase, StringComparison.OrdinalIgnoreCase))
                                    {
                                        coincideTermino = true;
                                        // The first matching item ends the search, since one match
                                        // is enough for the document to pass.
                                        break;
                                    }
                                }
                                else if (item.Descripcion.IndexOf(terminoBase, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    coincideTermino = true;
                                    break;
                                }
                            }
                            if (!coincideTermino && !string.IsNullOrEmpty(item.CodigoInterno))
                            {
                                if (esCoincidenciaTotal)
                                {
                                    if (string.Equals(item.CodigoInterno, terminoBase, StringComparison.OrdinalIgnoreCase))
                                    {
                                        coincideTermino = true;
                                        break;
                                    }
                                }
                                else if (item.CodigoInterno.IndexOf(terminoBase, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    coincideTermino = true;
                                    break;
                                }
                            }
                        }
                    }
                    pasaFiltro &= coincideTermino;
                }

                return pasaFiltro;
            })
            .ToList();

        // Actualizar la lista de documentos mostrada
        documentosActuales = documentosFiltrados;
        // ToList made a new list, so documentosActuales no longer shares the DataManager list;
        // ListarFacturas rebuilds pagination for the filtered count.
        ListarFacturas();
    }


    public void LimpiarFiltros()
    {
        RutProveedor_Input.text = "";
        Numero_Documento_Input.text = "";
        Termino_Input.text = "";

        // Restores the full DataManager list without a new request, undoing any filter.
        documentosActuales = DataManager.Instance.factrurasIngresadas;
        ListarFacturas();
    }

    #endregion
}
