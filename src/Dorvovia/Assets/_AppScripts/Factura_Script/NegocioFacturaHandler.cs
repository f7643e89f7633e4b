/*
 * Builds a price-setting grid for the invoice held in DataManager.documentoConsultado, with one
 * FilaNegocioFactura row per invoice item, and sends the resulting prices to the API.
 * PopulateItemList reads the invoice and asks ApiController for the latest deals for its product
 * codes. NegociosRecibidos then resets paging, and ActualizarPagina creates every row at once and
 * shows only the current page by turning rows on and off. The Apply...ToAll methods copy values
 * typed in the header fields into every row. CargarPreciosDeFacturaDeCompra checks each row, turns
 * it into an entry in CargaDePrecios and then uploads that list.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;


public class NegocioFacturaHandler : MonoBehaviour
{
    [Header("Porcentajes")]
    [Space]
    public TMP_InputField flete_porcentaje_Input;
    public TMP_InputField credito_porcentaje_Input;
    public TMP_InputField leyRep_porcentaje_Input;
    public TMP_InputField margen_porcentaje_Input;
    public TMP_InputField variacion_porcentaje_Input;

    

    [Header("Valores")]
    [Space]
    [SerializeField] private Campo Flete_field;
    [SerializeField] private Campo LeyRep_field;

    [SerializeField] private TMP_Text Output_Text;

    [SerializeField] private TMP_Text NumeroDocumento_Text;
    [SerializeField] private TMP_Text EmisorDocumento_Text;

    private Documento facturaConsultada = new Documento();
    public FilaNegocioFactura filaNegocio;
    /// <summary>
    /// Rows created for the current invoice, in the same order as itemsEnFactura; when this list is
    /// empty, ActualizarPagina rebuilds every row, so clearing it is how a rebuild is requested.
    /// </summary>
    private List<FilaNegocioFactura> FilasUI = new List<FilaNegocioFactura>();
    /// <summary>
    /// Upload payload rebuilt by ValidadCargaNegocio on every attempt, holding one entry per row
    /// that passed validation.
    /// </summary>
    private List<NegocioFacturaCargaViewModel> CargaDePrecios = new List<NegocioFacturaCargaViewModel>();

    /// <summary>
    /// Request body for ObtenerUltimosNegocios: the current branch id plus the product codes that
    /// SolicitarNegocios adds.
    /// </summary>
    private NegociosPorSucursalYProductosViewModel NegociosAConsultar = new NegociosPorSucursalYProductosViewModel();

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;


    [SerializeField] private UnityEngine.UI.Button botonPaginaSiguiente;
    [SerializeField] private UnityEngine.UI.Button botonPaginaAnterior;

    /// <summary>
    /// Rows per page passed to Paginacion when paging is reset in InicializarPaginacion.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;

    private Paginacion paginacion;

    public Transform ItemsTransform;

    private List<Item> itemsEnFactura = new List<Item>();



    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    private string warning;


    public GameEventSO OffCargaScreen;
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    public TabNavigation navigation;


    /// <summary>
    /// Listeners are added on enable and removed on disable, so enabling the object again does not
    /// stack duplicate handlers on the paging buttons.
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

    public void PopulateItemList()
    {
        


       

        // Reads the invoice chosen elsewhere from DataManager; the header texts below come from
        // the same document.
        itemsEnFactura = DataManager.Instance.documentoConsultado.ListaItem.Items;


        NumeroDocumento_Text.text = DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();
        EmisorDocumento_Text.text = DataManager.Instance.documentoConsultado.NombreEmisor.ToString();

        

        // Starts a fresh payload so that prices from a previous invoice are not uploaded with this
        // one.
        CargaDePrecios = new List<NegocioFacturaCargaViewModel>();

        // An invoice without items only logs an error: no request is made and the rows already on
        // screen stay there.
        if (itemsEnFactura.Count > 0)
        {
            SolicitarNegocios();

        }
        else {
            Debug.LogError("factura con items vacia");
        }


        
        

        
    }

    public void SolicitarNegocios()
    {
        // The branch id and each item's Codigo, cast to int, form the request; the same int code
        // later becomes the row's idProducto.
        NegociosAConsultar.IdSucursal = DataManager.Instance.sucursalActual.id;

        foreach (Item item in itemsEnFactura)
        {
            
            NegociosAConsultar.IdProductos.Add((int)item.Codigo);
        }

        ApiController.Instance.ObtenerUltimosNegocios(NegociosAConsultar);
    }

    /// <summary>
    /// Resets paging to page 1 over all items and empties FilasUI, so the next ActualizarPagina
    /// builds a fresh row for every item.
    /// </summary>
    public void NegociosRecibidos()
    {
        
        InicializarPaginacion(itemsEnFactura.Count);
        FilasUI.Clear();
        ActualizarPagina();
    }



    public void ActualizarPagina()
    {

        // Rows are built only once per invoice; later page changes skip this block and just show
        // or hide the rows that already exist.
        if (FilasUI.Count == 0)
        {
            // Removes old row objects from the container before new ones are instantiated;
            // LimpiarLista decides which child is kept.
            LimpiarLista(ItemsTransform);

            for (int i = 0; i < itemsEnFactura.Count; i++)
            {
                Item item = itemsEnFactura[i];

                FilaNegocioFactura prefab = Instantiate(filaNegocio, ItemsTransform);

                // The displayed number is one-based, so the first item shows 1.
                int index = i + 1;
                PopularDatosItem(prefab, item, index);

                // Each row gets a back-reference to this handler before its navigation is set up.
                prefab.Handler = this;
                prefab.AgregarNavegacion();




                FilasUI.Add(prefab);


            }
        }

        // The buttons are disabled at the edges so paging cannot move before the first page or
        // past the last one.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        for (int i = 0; i < FilasUI.Count; i++)
        {
            // A row stays active only if its zero-based index lies in [inicio, final); for
            // example, if Paginacion gives 50 and 100, rows 50 to 99 are shown, numbered 51 to 100
            // on screen.
            FilasUI[i].gameObject.SetActive(i >= paginacion.ObtenerIndiceInicio() && i < paginacion.ObtenerIndiceFinal());
        }


        ActualizarTextoPaginacion();
    }

    

    public void LimpiarLista(Transform content)
    {

        // Child 0 is never destroyed. Destroy takes effect at the end of the frame, so childCount
        // does not shrink while this loop runs.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }


    void PopularDatosItem(FilaNegocioFactura f, Item i, int index)
    {

        //ASIGNAR ELEMENTOS A CADA UNO DE LOS PREFABS

        int idProducto = (int)i.Codigo;

        // The product id is both passed to SetId and stored in idProducto, which
        // ValidadCargaNegocio reads later when it builds the payload.
        f.SetId(idProducto);
        f.idProducto = idProducto;


        f.Number_Text.text = index.ToString();



        f.SetCodigoInterno(i.CodigoInterno);
        f.SetDescripcion(i.Descripcion);
        f.SetPrecioUnitario(i.PrecioUnitario);

        // Shows the current final price and the previous net invoice cost that DataManager holds
        // for this product, beside the new unit price from the invoice.
        f.MostrarPrecioFinalActual(DataManager.Instance.ObtenerPrecioFinal(idProducto));

        f.MostrarPrecioUnitarioAnterior(DataManager.Instance.ObtenerCostoFacturaNeto(idProducto));






    }

    public void InicializarPaginacion(int total)
    {
        // Paging always restarts at page 1, and the total is shown exactly as given.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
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

    public void ApplyFleteToAll()
    {

        float temp = 0;

        // Percentage and amount are parsed separately with the current culture, and each is
        // applied to every row only if it parses, so an empty or invalid field leaves that value
        // unchanged in the rows. The parsed float is cast to decimal for each row.
        if (float.TryParse(flete_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out temp))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                fila.SetFletePorcentaje((decimal)temp);
            }
        }

        float temp2 = 0;

        if (float.TryParse(Flete_field.GetValue(), NumberStyles.Any, CultureInfo.CurrentCulture, out temp2))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                fila.SetFleteValor((decimal)temp2);
            }
        }
    }

    public void ApplyLeyRepToAll()
    {
        float temp = 0;

        // Uses the same pattern as ApplyFleteToAll: the percentage and the fixed amount are each
        // applied only when their own field parses.
        if (float.TryParse(leyRep_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out temp))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                fila.SetLeyRepPorcentaje((decimal)temp);
            }
        }

        float temp2 = 0;

        if (float.TryParse(LeyRep_field.GetValue(), NumberStyles.Any, CultureInfo.CurrentCulture, out temp2))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                fila.SetLeyRepValor((decimal)temp2);
            }
        }
    }
    public void ApplyCreditoToAll()
    {
        float temp = 0;

        // Credit has only a percentage; text that does not parse changes nothing.
        if (float.TryParse(credito_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out temp))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                fila.SetCreditoPorcentaje((decimal)temp);
            }
        }
    }

    public void ApplyMargenToAll()
    {
        float temp = 0;

        if (float.TryParse(margen_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out temp))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                // The margin is written back as text in Chilean format with two decimals, so 12.5
                // becomes "12,50", and the row then recalculates from that text.
                fila.margen_Input.text = temp.ToString("N2", new CultureInfo("es-CL"));
                fila.AutoCalcularValor();
            }
        }
    }

    public void CargarSugeridoComoPrecioFinalEnTodos()
    {
        foreach (FilaNegocioFactura fila in FilasUI)
        {
            fila.CargarSugeridoComoPrecioFinal();
        }
    }

    public void ApplyVariacionToAll()
    {
        float temp = 0;

        if (float.TryParse(variacion_porcentaje_Input.text, NumberStyles.Any, CultureInfo.CurrentCulture, out temp))
        {
            foreach (FilaNegocioFactura fila in FilasUI)
            {
                fila.SetVariacionPorcentaje((decimal)temp);
            }
        }
    }




    public void LimpiarListaItems()
    {


        // Removes the same children as LimpiarLista and also clears FilasUI, so the next
        // ActualizarPagina rebuilds every row.
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
        FilasUI.Clear();


        
    }


    public void CargarPreciosDeFacturaDeCompra()
    {
        if (ValidadCargaNegocio())
        {
            // Sends only when every row passed, in which case CargaDePrecios holds one entry per
            // row.
            ApiController.Instance.CargarNegocioFactura(CargaDePrecios);
        }
        else
        {
            // Hides the loading screen, replaces the warning's last character with a period and
            // shows the result in the modal.
            OffCargaScreen.Raise();
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }

    public bool ValidadCargaNegocio()
    {

        bool formularioValido = true;

        // Reset on every call, so the warning holds only messages from this attempt.
        warning = "Revisar los siguientes valores : ";


        // Cleared before the loop so that repeated attempts do not pile up entries.
        CargaDePrecios.Clear();

        
        foreach (FilaNegocioFactura negocio in FilasUI)
        {

            NegocioFacturaCargaViewModel TempNegocio = new NegocioFacturaCargaViewModel();

            TempNegocio.IdProducto = negocio.idProducto;
            // Every entry takes the current branch from DataManager rather than a value from the
            // row.
            TempNegocio.IdSucursal = DataManager.Instance.sucursalActual.id;

            TempNegocio.Flete = negocio.GetFleteValor();
            TempNegocio.FletePorcentaje = negocio.GetFletePorcentaje();


            TempNegocio.LeyRep = negocio.GetLeyRepValor();
            TempNegocio.LeyRepPorcentaje = negocio.GetLeyRepPorcentaje();


            TempNegocio.CreditoPorcentaje = negocio.GetCreditoPorcentaje();

            TempNegocio.CostoFacturaNeto = negocio.GetPrecioUnitario();

            TempNegocio.CostoTotal = negocio.GetCostoTotal();

            TempNegocio.VariacionPorcentaje = negocio.GetVariacionPorcentaje();


            // Validation stops at the first failing row and returns false at once, which leaves
            // CargaDePrecios with only the rows before it. A price of 0 is checked before the cost
            // comparison.
            if (negocio.GetPrecioFinal() == 0)
            {
                warning += " el precio de "+ negocio.codigoInterno + " no puede ser 0. " ;
                formularioValido = false;
                return formularioValido;
            }


            // A final price equal to the cost passes: with a cost of 1000, a price of 999 fails
            // and 1000 is accepted.
            if (negocio.GetPrecioFinal() < negocio.GetCostoTotal() )
            {
                warning += " el precio final de" + negocio.codigoInterno + " no puede ser menor a su costo total. ";
                formularioValido = false;
                return formularioValido;
            }

            // PrecioFinal, Iva and Neto are filled in only after both checks pass.
            TempNegocio.PrecioFinal = negocio.GetPrecioFinal();

            TempNegocio.Iva = negocio.GetIVA();

            TempNegocio.Neto = negocio.GetNeto();


            CargaDePrecios.Add(TempNegocio);
        }



        // With no rows the loop is skipped and this returns true with an empty payload.
        return formularioValido;




    }
}
