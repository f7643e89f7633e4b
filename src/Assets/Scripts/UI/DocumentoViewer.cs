/*
 * Shows one document in a Unity UI: its type, number, date, issuer and receiver details, totals
 * and a paged table of its line items. PopulateDocumentoRecibido copies the document held by
 * DataManager into DocumentoActual. PopulateDocumento then writes every text field and finally
 * calls ListarItems to rebuild the item table. Paging state lives in a Paginacion object that
 * ListarItems creates for each document with items. The next and previous buttons move that state
 * and call ActualizarPagina, which clears the rows and creates one FilaItemDocumento per item in
 * the current page range.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExcelDataReader;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZXing;

#endregion

public class DocumentoViewer : MonoBehaviour
{
    [Header("Textos Documento")]
    [Space]
    [SerializeField] TMP_Text TipoDocumento_Text;
    [SerializeField] TMP_Text NumeroDocumento_Text;
    [SerializeField] TMP_Text Fecha_Text;
    [SerializeField] TMP_Text TipoAfecto_Text;
    [SerializeField] TMP_Text TipoPago_Text;
    [SerializeField] TMP_Text Comentario_Text;

    [Header("Textos Emisor")]
    [Space]
    [SerializeField] TMP_Text RutEmisorText;
    [SerializeField] TMP_Text RazonSocialEmisorText;
    [SerializeField] TMP_Text GiroEmisorText;
    [SerializeField] TMP_Text VendedorText;
    [SerializeField] TMP_Text DireccionEmisorText;
    [SerializeField] TMP_Text ComunaEmisorText;
    [SerializeField] TMP_Text CiudadEmisorText;
    [SerializeField] TMP_Text TelefonoEmisorText;
    [SerializeField] TMP_Text EmailEmisorText;

    [Header("Textos Receptor")]
    [Space]
    [SerializeField] TMP_Text RutReceptorText;
    [SerializeField] TMP_Text RazonSocialReceptorText;
    [SerializeField] TMP_Text GiroReceptorText;
    [SerializeField] TMP_Text DireccionReceptorText;
    [SerializeField] TMP_Text ComunaReceptorText;
    [SerializeField] TMP_Text CiudadReceptorText;
    [SerializeField] TMP_Text TelefonoReceptorText;
    [SerializeField] TMP_Text EmailReceptorText;

    [Header("Textos Receptor")]
    [Space]
    [SerializeField] TMP_Text Total_Text;
    [SerializeField] TMP_Text TotalDescuentos_Text;
    [SerializeField] TMP_Text TotalIVA_Text;
    [SerializeField] TMP_Text Neto_Text;

    [Header("Paginación")]
    [SerializeField] TMP_Text paginaActualText; // Texto donde se muestra el número de página actual
    [SerializeField] TMP_Text TotalPaginasText;   // Texto donde se muestra el total de páginas
    [SerializeField] TMP_Text totalElementosText;   // Texto donde se muestra el total de items
    [SerializeField] Button botonPaginaSiguiente;         // Botón para avanzar a la siguiente página
    [SerializeField] Button botonPaginaAnterior;          // Botón para retroceder a la página anterior

    /// <summary>
    /// Page size handed to each new Paginacion; an Inspector change applies from the next
    /// ListarItems call.
    /// </summary>
    [SerializeField] int elementosPorPagina = 50;
    /// <summary>
    /// Row prefab cloned under ColumnTransform once for every item on the visible page.
    /// </summary>
    public FilaItemDocumento filaItem;

    public Transform ColumnTransform;

    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Assigned only in InicializarPaginacion, so it stays null until a document with at least one
    /// item has been listed.
    /// </summary>
    Paginacion paginacion;

    AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Document currently on screen; PopulateDocumentoRecibido replaces it with the one stored in
    /// DataManager.
    /// </summary>
    Documento DocumentoActual = new Documento();
    Empresa EmpresaConsultada = new Empresa();
    Persona ParticularConsultado = new Persona();

    string warning;

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so a disable/enable cycle does not
    /// register the same handler twice.
    /// </summary>
    void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Advances the paging state and redraws; ActualizarPagina disables this button on the last
    /// page.
    /// </summary>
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

    /// <summary>
    /// Replaces any earlier paging state with one built from this item count and the page size, and
    /// shows the item count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarLista()
    {
        LimpiarLista(ColumnTransform);
    }

    /// <summary>
    /// Keeps the first child of content and destroys all the others. Destroy is deferred to the end
    /// of the frame, so childCount does not shrink during the loop and every child from index 1
    /// onward is visited.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
            for (var a = 1; a < content.childCount; a++)
                Destroy(content.GetChild(a).gameObject);
    }

    /// <summary>
    /// Only asks the API controller to fetch the document with its items; nothing on screen changes
    /// until PopulateDocumentoRecibido runs.
    /// </summary>
    public void SolicitarDocumento(int id)
    {
        ApiController.Instance.ObtenerDocumentoConListaItems(id);
    }

    public void PopulateDocumentoRecibido()
    {
        // Reads whatever DataManager holds at call time, so this has to run after the fetched
        // document has been stored there.
        DocumentoActual = DataManager.Instance.documentoConsultado;
        PopulateDocumento();
    }

    void PopulateDocumento()
    {
        NumeroDocumento_Text.text = DocumentoActual.NumeroDocumento.ToString();
        TipoDocumento_Text.text = ParsearIdTipoDocumento(DocumentoActual.IdTipoDocumento);
        // A set date shows as, for example, 2024-03-05; a null date shows "Sin fecha".
        Fecha_Text.text = DocumentoActual.FechaEmision.HasValue ? DocumentoActual.FechaEmision.Value.ToString("yyyy-MM-dd") : "Sin fecha";
        // N0 with es-ES shows whole units with periods between thousand groups, e.g. 1234567 shows
        // as 1.234.567.
        Total_Text.text = DocumentoActual.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalIVA_Text.text = DocumentoActual.Iva.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        Neto_Text.text = DocumentoActual.Neto.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        // Null type and payment ids show "No Ingresado"; ids with no matching case show "-".
        TipoAfecto_Text.text = DocumentoActual.IdTipoAfecto.HasValue ? ParsearIdTipoAfecto(DocumentoActual.IdTipoAfecto.Value) : "No Ingresado";
        TipoPago_Text.text = DocumentoActual.IdTipoPago.HasValue ? ParsearIdTipoPago(DocumentoActual.IdTipoPago.Value): "No Ingresado";

        // Only null strings are replaced by "No Ingresado"; an empty string is written as it is.
        RutEmisorText.text = DocumentoActual.RutEmisor ?? "No Ingresado";
        RazonSocialEmisorText.text = DocumentoActual.NombreEmisor ?? "No Ingresado";
        RutReceptorText.text = DocumentoActual.RutReceptor ?? "No Ingresado";
        RazonSocialReceptorText.text = DocumentoActual.NombreReceptor ?? "No Ingresado";

        GiroEmisorText.text = DocumentoActual.GiroEmisor ?? "No Ingresado";
        GiroReceptorText.text = DocumentoActual.GiroReceptor ?? "No Ingresado";
        ComunaEmisorText.text = DocumentoActual.ComunaEmisor ?? "No Ingresado";
        ComunaReceptorText.text = DocumentoActual.ComunaReceptor ?? "No Ingresado";
        CiudadEmisorText.text = DocumentoActual.CiudadEmisor ?? "No Ingresado";
        CiudadReceptorText.text = DocumentoActual.CiudadReceptor ?? "No Ingresado";
        DireccionEmisorText.text = DocumentoActual.DireccionEmisor ?? "No Ingresado";
        DireccionReceptorText.text = DocumentoActual.DireccionReceptor ?? "No Ingresado";
        EmailEmisorText.text = DocumentoActual.EmailEmisor ?? "No Ingresado";
        EmailReceptorText.text = DocumentoActual.EmailReceptor ?? "No Ingresado";
        TelefonoEmisorText.text = DocumentoActual.TelefonoEmisor ?? "No Ingresado";
        TelefonoReceptorText.text = DocumentoActual.TelefonoReceptor ?? "No Ingresado";
        VendedorText.text = DocumentoActual.NombreVendedor ?? "No Ingresado";
        Comentario_Text.text = DocumentoActual.Comentarios ?? "No Ingresado";
        // A null discount total is shown as 0.
        TotalDescuentos_Text.text = (DocumentoActual.TotalDescuentos.HasValue ? DocumentoActual.TotalDescuentos.Value : 0).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // Rows are rebuilt last, after all header text has been set.
        ListarItems();
    }

    public void ListarItems()
    {
        // Clearing comes before the empty check, so a document with no items does not leave the
        // previous document's rows on screen.
        LimpiarLista();

        if(DocumentoActual.ListaItem.Items.Count == 0)
        {
            return;
        }

        InicializarPaginacion(DocumentoActual.ListaItem.Items.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        // Returns before paginacion is used, because it is only created for a non-empty list and
        // would be null on a first empty document.
        if (DocumentoActual.ListaItem.Items.Count == 0)
        {
            return;
        }

        // Button states are refreshed on every redraw, so they follow page changes made by either
        // button.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is used as exclusive: this page shows items inicio through final - 1 of
        // the full list.
        var inicio = paginacion.ObtenerIndiceInicio();
        var final = paginacion.ObtenerIndiceFinal();

        for (var a = inicio; a < final; a++)
        {
            var i = DocumentoActual.ListaItem.Items[a];
            var itemDocumento = Instantiate(filaItem, ColumnTransform);
            // Position is 1-based and counted over the whole list, not the page: item a = 50 is
            // shown as 51.
            var posicion = a + 1;
            PopulateItem(posicion, itemDocumento, i);
            // Colour follows the absolute index, so item a = 0 gets evenColor and a = 1 gets
            // oddColor.
            if (a % 2 == 0)
                itemDocumento.Background.color = evenColor;
            else
                itemDocumento.Background.color = oddColor;
        }

        ActualizarTextoPaginacion();
    }

    void PopulateItem(int pos, FilaItemDocumento f, Item i)
    {
        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        // Null unit or total discounts are shown as 0.
        var d = i.DescuentoUnitario.GetValueOrDefault();
        var total = i.DescuentoTotal.GetValueOrDefault();
        f.Descuento.text = d.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.DescuentoTotal.text = total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // Type ids 1, 2 and 3 map to single letters; any other id shows "-".
        if (i.IdTipoItem == 1) f.Tipo.text = "P";
        else if (i.IdTipoItem == 2) f.Tipo.text = "S";
        else if (i.IdTipoItem == 3) f.Tipo.text = "E";
        else f.Tipo.text = "-";
    }

    /// <summary>
    /// Fills only the issuer block, from DataManager.CasaMatriz. PopulateDocumento writes the same
    /// fields, so whichever of the two runs last decides what is shown. direccion and contacto are
    /// dereferenced without a null check.
    /// </summary>
    public void PopulateEmisor()
    {
        Empresa empresa = DataManager.Instance.CasaMatriz;
        RutEmisorText.text = empresa.rut_empresa;
        RazonSocialEmisorText.text = empresa.razon_social;
        GiroEmisorText.text = empresa.giro;
        DireccionEmisorText.text = empresa.direccion.direccion;
        ComunaEmisorText.text = empresa.direccion.comuna;
        CiudadEmisorText.text = empresa.direccion.ciudad;
        TelefonoEmisorText.text = empresa.contacto.telefono_principal;
        EmailEmisorText.text = empresa.contacto.email;
    }

    /// <summary>
    /// A null unit discount counts as 0. Example: price 1000, discount 100, quantity 3 gives a net
    /// unit price of 900, DescuentoTotal 300 and ValorTotal 2700.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        var precioTotalUnitario = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();
        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;
        item.ValorTotal = precioTotalUnitario * item.Cantidad;
    }

    /// <summary>
    /// Ids 1 to 8 have names; any other id, including 0, returns "-".
    /// </summary>
    string ParsearIdTipoDocumento(int idTipoDocumento)
    {
        switch (idTipoDocumento)
        {
            case 1: return "Factura";
            case 2: return "Boleta";
            case 3: return "Guía de despacho";
            case 4: return "Cotización";
            case 5: return "Voucher";
            case 6: return "Comprobante de pago";
            case 7: return "Factura de Compra";
            case 8: return "Factura de Compra Ingresada";
            default: return "-";
        }
    }

    /// <summary>
    /// Ids 1 to 4 have names; any other id returns "-".
    /// </summary>
    string ParsearIdTipoAfecto(int idTipoAfecto)
    {
        switch (idTipoAfecto)
        {
            case 1: return "Afecto";
            case 2: return "Exento";
            case 3: return "Mixto";
            case 4: return "No Gravado";
            default: return "-";
        }
    }

    /// <summary>
    /// Ids 1 to 6 have names; any other id returns "-".
    /// </summary>
    string ParsearIdTipoPago(int idTipoPago)
    {
        switch (idTipoPago)
        {
            case 1: return "Efectivo";
            case 2: return "Tarjeta de Crédito";
            case 3: return "Tarjeta de Débito";
            case 4: return "Transferencia Bancaria";
            case 5: return "Cheque";
            case 6: return "Cuenta Corriente";
            default: return "-";
        }
    }
}
