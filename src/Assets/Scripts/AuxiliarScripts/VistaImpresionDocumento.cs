/*
 * Fills a printable view of a stored document. PopulateDocument copies the issuer and receiver
 * fields of DataManager.documentoConsultado straight into the labels, so it has to run after that
 * document is loaded; empty values are not replaced with placeholders. PopularDatosItem fills one
 * FilaItem row for an item and formats money with es-ES grouping and no decimals.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class VistaImpresionDocumento : MonoBehaviour
{
    /// <summary>
    /// Replaced by the consulted document on each PopulateDocument call.
    /// </summary>
    private Documento documento = new Documento();
    
    [Header("Textos Emisor")]
    [Space]
    
    [SerializeField] private TMP_Text TipoDocumento;
    [SerializeField] private TMP_Text FechaEmision;
    [SerializeField] private TMP_Text NDocumento;
    [Header("Textos Emisor")]
    [Space]
    
    [SerializeField] private TMP_Text RutEmisorText;
    [SerializeField] private TMP_Text RazonSocialEmisorText;
    [SerializeField] private TMP_Text GiroEmisorText;
    [SerializeField] private TMP_Text DireccionEmisorText;
    [SerializeField] private TMP_Text ComunaEmisorText;
    [SerializeField] private TMP_Text CiudadEmisorText;
    [SerializeField] private TMP_Text TelefonoEmisorText;
    [SerializeField] private TMP_Text EmailEmisorText;

    [Header("Textos Emisor")]
    [Space]
    [SerializeField] private TMP_Text RutReceptorText;
    [SerializeField] private TMP_Text NombreReceptorText;
    [SerializeField] private TMP_Text DireccionReceptorText;
    [SerializeField] private TMP_Text ComunaReceptorText;
    [SerializeField] private TMP_Text CiudadReceptorText;
    [SerializeField] private TMP_Text TelefonoReceptorText;
    [SerializeField] private TMP_Text EmailReceptorText;

    [Header("Textos Totales")]
    [Space]

    [SerializeField] private TMP_Text TotalItems;
    [SerializeField] private TMP_Text NetoText;
    [SerializeField] private TMP_Text TotalText;
    [SerializeField] private TMP_Text TotalDescuentosText;
    [SerializeField] private TMP_Text IVAText;
    
    public GameEventSO OnCargaScreen;
    
    ListaItem CarroActual = new ListaItem();
    public FilaItem filaItem;
    public Transform ItemsTransform;

    private string warning;
    
    public void PopulateDocument()
    {
        // Fields are read once here, so the labels reflect the document as it was at the time of
        // this call.
        documento = DataManager.Instance.documentoConsultado;
        
        RutEmisorText.text = documento.RutEmisor;
        RazonSocialEmisorText.text = documento.NombreEmisor;
        GiroEmisorText.text = documento.GiroEmisor;
        DireccionEmisorText.text = documento.DireccionEmisor;
        ComunaEmisorText.text = documento.ComunaEmisor;
        CiudadEmisorText.text = documento.CiudadEmisor;
        TelefonoEmisorText.text = documento.TelefonoEmisor;
        EmailEmisorText.text = documento.EmailEmisor;
        //--------------
        RutReceptorText.text = documento.RutReceptor;
        NombreReceptorText.text = documento.NombreReceptor;
        DireccionReceptorText.text = documento.DireccionReceptor;
        ComunaReceptorText.text = documento.ComunaReceptor;
        CiudadReceptorText.text = documento.CiudadReceptor;
        TelefonoReceptorText.text = documento.TelefonoReceptor;
        EmailReceptorText.text = documento.EmailReceptor;
    }
    
    /// <summary>
    /// Money columns use "N0" in es-ES, so 13500 shows as "13.500", while quantity uses the default
    /// format. ValorTotal is shown as stored, so it must already be computed on the item.
    /// </summary>
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text =  i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }
    
    #region Paginacion
    [Header("Paginacion Servicios")]
    [Space]

    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    private Paginacion paginacion; // Referencia al ScriptableObject
    #endregion
}
