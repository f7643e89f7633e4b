/*
 * Runs a purchase-invoice form in Unity. It loads a stored document, or a looked-up person or
 * company, into the input fields. It keeps the invoice items in ListaActual and shows one page of
 * them at a time as FilaFactura rows, rebuilt by ActualizarPagina from a Paginacion object. Before
 * any redraw, total or validation, RecogerFilas copies what was typed in the rows back into the
 * bound Item objects. Saving or loading stock first fills the shared documento view model in a
 * fixed order (receiving company, rows, date, items, then the header and totals), collects
 * problems in the warning string, and only then calls ApiController. A document of type 8 puts the
 * whole screen into read-only mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FacturaHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text Output_Text;

    [Header("Campos Factura")]
    [Space]
    public TMP_Dropdown TipoCliente;

    [SerializeField]
    private Campo Rut_field;
    [SerializeField]
    private Campo NombreRazonSocial_field;
    [SerializeField]
    private Campo Giro_field;
    [SerializeField]
    private Campo Vendedor_field;
    [SerializeField]
    private Campo telefono_principal_field;
    [SerializeField]
    private Campo Email_field;
    [SerializeField]
    private Campo NumeroFactura_field;
    [SerializeField]
    private Campo calle_field;
    [SerializeField]
    private Campo ciudad_field;
    [SerializeField]
    private Campo comuna_field;

    [SerializeField]
    private Campo ComentarioFactura_field;

    [SerializeField]
    private CustomDropdownWithScroll CiudadScroll;
    [SerializeField]
    private CustomDropdownWithScroll ComunaScroll;

    /// <summary>
    /// Fields cleared by LimpiarFormulario and locked or unlocked by DisableCampos and
    /// EnableCampos; a Campo left out of this array is untouched by those loops.
    /// </summary>
    [SerializeField]
    private Campo[] Campos;

    /// <summary>
    /// Handed to navigation before the rows are built, and BottomInputFields after them, so tab
    /// order runs top fields, then row fields, then bottom fields.
    /// </summary>
    [SerializeField]
    private TMP_InputField[] TopInputFields;
    [SerializeField]
    private TMP_InputField[] BottomInputFields;

    public DatePicker date;

    [Header("Totales")]
    [Space]
    [SerializeField]
    private Campo Descuentos_field;
    [SerializeField]
    private Campo Neto_field;
    [SerializeField]
    private Campo IVA_field;
    [SerializeField]
    private Campo Total_field;

    /// <summary>
    /// Written only by CalcularTotales; all four hold unrounded values, while the total fields show
    /// them rounded to whole numbers.
    /// </summary>
    public decimal IVA;
    public decimal TOTAL;
    public decimal NETO;
    public decimal TOTALDESCUENTOS;

    [Header("Paginacion Servicios")]
    [Space]

    [SerializeField]
    private TMP_Text paginaActualText;      
    [SerializeField]
    private TMP_Text TotalPaginasText;      
    
    [SerializeField]
    private TMP_Text totalElementosText;      
    
    /// <summary>
    /// Page size handed to every new Paginacion; the inspector value overrides the default of 50.
    /// </summary>
    [SerializeField] 
    private int elementosPorPagina = 50;

    [SerializeField]
    private Button botonPaginaSiguiente;    
    
    [SerializeField] 
    private Button botonPaginaAnterior;

    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();
    /// <summary>
    /// Holds only the row components of the page on screen; it is emptied and refilled on every
    /// ActualizarPagina.
    /// </summary>
    private List<FilaFactura> FilasUI = new List<FilaFactura>();

    public FilaFactura filaItemFactura; 
    /// <summary>
    /// The item data model. Each row is bound to one of these same Item objects, so RecogerFilas
    /// writes edits straight into this list.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();
    public Transform ItemsTransform;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    string warning;

    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;

    ListaItem FacturaActual = new ListaItem();
    /// <summary>
    /// View model sent to the API; validation fills it in place, and LimpiarFactura replaces it
    /// with a fresh one.
    /// </summary>
    FacturaCompraViewModel documento = new FacturaCompraViewModel();
    
    private Paginacion paginacion;

    Documento facturaConsultada = new Documento();

    /// <summary>
    /// Page number passed to each new Paginacion, so rebuilding pagination after adding an item
    /// keeps the current page; SiguientePagina and PaginaAnterior move it together with paginacion.
    /// </summary>
    int pagActual = 1;

    public GameObject CargarStockButton;
    public GameObject CargarNegocioButton;
    public Button[] Botones;

    public TabNavigation navigation;

    void Start()
    {
        // The screen therefore opens with an empty form and a single blank item row.
        LimpiarFactura();
    }

    void OnEnable()
    {
        // Paired with the removals in OnDisable, so disabling and re-enabling the component does
        // not stack duplicate click handlers.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void PopulateFacturaDocumentoConsultado()
    {
        // Reloads the document already stored in DataManager, without a new lookup.
        facturaConsultada = DataManager.Instance.documentoConsultado;
        PopulateFactura();
    }

    public void PopulateFacturaSeleccionada(int id)
    {
        // Stored back as documentoConsultado, so a later PopulateFacturaDocumentoConsultado
        // reloads this same invoice.
        facturaConsultada = DataManager.Instance.ObtenerFacturaIngresadaPorId(id);
        DataManager.Instance.documentoConsultado = facturaConsultada;
       
        PopulateFactura();
    }

    private void PopulateFactura()
    {
        // Ids and receiver data go into documento; the issuer data further down goes into the
        // visible fields, where ValidacionesGenerales reads it back.
        documento.Id = facturaConsultada.Id;
        documento.NumeroDocumento = facturaConsultada.NumeroDocumento;
        documento.IdTipoDocumento = facturaConsultada.IdTipoDocumento;
        documento.IdTipoCliente = facturaConsultada.IdTipoCliente;
        documento.IdTipoPago = facturaConsultada.IdTipoPago;
        documento.IdTipoAfecto = facturaConsultada.IdTipoAfecto;
        documento.NombreVendedor = facturaConsultada.NombreVendedor;
        documento.RutReceptor = facturaConsultada.RutReceptor;
        documento.NombreReceptor = facturaConsultada.NombreEmisor;
        documento.TelefonoReceptor = facturaConsultada.TelefonoReceptor;
        documento.EmailReceptor = facturaConsultada.EmailReceptor;
        documento.DireccionReceptor = facturaConsultada.DireccionReceptor;
        documento.ComunaReceptor = facturaConsultada.ComunaReceptor;
        documento.CiudadReceptor = facturaConsultada.CiudadReceptor;

        DateTime? localDate = facturaConsultada.FechaEmision;
        // FechaEmision, IdTipoPago, IdTipoAfecto and TotalDescuentos are read through .Value, so
        // the stored document must carry all four, or an InvalidOperationException is thrown.
        date.SetDate(localDate.Value);
        NumeroFactura_field.SetInput(facturaConsultada.NumeroDocumento.ToString());

        // Dropdown indexes are ids minus one: IdTipoCliente 1 selects option 0.
        // ValidacionesGenerales maps TipoAfecto and TipoPago back by adding one.
        TipoCliente.value = documento.IdTipoCliente - 1;
        TipoCliente.RefreshShownValue();

        TipoPago.value = documento.IdTipoPago.Value - 1;
        TipoPago.RefreshShownValue();

        TipoAfecto.value = documento.IdTipoAfecto.Value - 1;
        TipoAfecto.RefreshShownValue();

        Rut_field.SetInput(facturaConsultada.RutEmisor);
        NombreRazonSocial_field.SetInput(facturaConsultada.NombreEmisor);
        Email_field.SetInput(facturaConsultada.EmailEmisor);
        telefono_principal_field.SetInput(facturaConsultada.TelefonoEmisor);
        calle_field.SetInput(facturaConsultada.DireccionEmisor);
        comuna_field.SetInput(facturaConsultada.ComunaEmisor);
        ciudad_field.SetInput(facturaConsultada.CiudadEmisor);
        Giro_field.SetInput(facturaConsultada.GiroEmisor);

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();

        Vendedor_field.SetInput(facturaConsultada.NombreVendedor);

        // ListaActual becomes the loaded document's own item list, so row edits change
        // facturaConsultada's items directly.
        FacturaActual = facturaConsultada.ListaItem;
        ListaActual = facturaConsultada.ListaItem.Items;

        Descuentos_field.SetInput(facturaConsultada.TotalDescuentos.Value.ToString("N0",CultureInfo.GetCultureInfo("es-ES")));
        Neto_field.SetInput(facturaConsultada.Neto.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        IVA_field.SetInput(facturaConsultada.Iva.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Total_field.SetInput(facturaConsultada.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));

        // The rows must exist before the type-8 branch, because BloquearEdicionDeItems only walks
        // the rows in FilasUI.
        CargarLista();

        // Type 8 is shown read-only: buttons, fields, dropdowns, city and comuna inputs, the date
        // and every row are locked, and CargarNegocioButton is shown. Any other type is made
        // editable and CargarStockButton is shown.
        if(documento.IdTipoDocumento == 8)
        {
            DisableEnableAllButtons(false);
            DisableCampos();
            EnableDisableDropDowns(false);
            CiudadScroll.inputField.interactable = false;
            ComunaScroll.inputField.interactable = false;
            date.SetDatePickerEnabled(false);
            BloquearEdicionDeItems();

            CargarNegocioButton.SetActive(true);
        }
        else
        {
            EnableFields();

            CargarStockButton.SetActive(true);      
            CargarNegocioButton.SetActive(false);        
        }
    }

    private void EnableFields()
    {
        DisableEnableAllButtons(true);
        date.SetDatePickerEnabled(true);
        EnableCampos();
        CiudadScroll.inputField.interactable = true;
        ComunaScroll.inputField.interactable = true;
        EnableDisableDropDowns(true);
    }
    
    private void EnableDisableDropDowns(bool state)
    {
        TipoAfecto.interactable = state;
        TipoCliente.interactable = state;
        TipoPago.interactable = state;        
    }

    private void DisableEnableAllButtons(bool state)
    {
        foreach(Button button in Botones)
        {
            button.interactable = state;
        }
    }

    private void DisableCampos()
    {
        foreach(Campo campo in Campos)
        {
            campo.SetInteractable(false);
        }
    }
    
    private void EnableCampos()
    {
        foreach(Campo campo in Campos)
        {
            campo.SetInteractable(true);
        }
    }

    /// <summary>
    /// Only reaches rows on the current page; ActualizarPagina calls it again after each redraw
    /// while the document is type 8.
    /// </summary>
    private void BloquearEdicionDeItems()
    {
        foreach (FilaFactura Fila in FilasUI)
        {
            Fila.BloquearEdicion();
        }
    }

    /// <summary>
    /// Order matters: old rows are destroyed and the form emptied, then documento and the item list
    /// are replaced, so the type-8 lock in ActualizarPagina reads the new view model. CargarLista
    /// then draws the empty list, and AgregarFila adds the single blank row.
    /// </summary>
    public void LimpiarFactura()
    {
        LimpiarListaItems();
        LimpiarFormulario();
        EnableFields();
        date.PreloadCurrentDate();
        CiudadScroll.inputField.interactable = true;
        ComunaScroll.inputField.interactable = true;
        CargarStockButton.SetActive(false);
        CargarNegocioButton.SetActive(false);
        date.SetDatePickerEnabled(true);

        FacturaActual = new ListaItem();
        ListaActual = new List<Item>();
        documento = new FacturaCompraViewModel();
        CargarLista();
        AgregarFila();
    }

    public void LimpiarFormulario()
    {
        // Only the Campo objects in the Campos array are cleared here.
        foreach(Campo campo in Campos)
        {
            campo.LimpiarInput();
        }

        Output_Text.text = "";

        CerrarDropdowns();
    }

    public void CerrarDropdowns()
    {
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    public void PopulateClientePersonaData()
    {
        Debug.Log("PopulateClientePersonaData");
        // Fills the issuer fields from the looked-up person; Giro is not touched, unlike
        // PopulateClienteEmpresaData.
        ParticularConsultado = DataManager.Instance.PersonaConsultada;

        Rut_field.SetInput(ParticularConsultado.rut_persona);
        NombreRazonSocial_field.SetInput(ParticularConsultado.nombre_completo);
        Email_field.SetInput(ParticularConsultado.Contacto.email);
        telefono_principal_field.SetInput(ParticularConsultado.Contacto.telefono_principal);
        calle_field.SetInput(ParticularConsultado.Direccion.direccion);
        comuna_field.SetInput(ParticularConsultado.Direccion.comuna);
        ciudad_field.SetInput(ParticularConsultado.Direccion.ciudad);

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }
    
    public void PopulateClienteEmpresaData()
    {
        Debug.Log("PopulateClienteEmpresaData");
        // Fills the issuer fields, including Giro, from the looked-up company; the values are
        // validated and copied into documento only when saving.
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;

        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Giro_field.SetInput(EmpresaConsultada.giro);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);

        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    //Lista Items Factura

    public void AgregarFila()
    {
        // A new item starts with quantity 1 and zero amounts, so it does not pass ValidateItems
        // until a product code, a description and a positive value are entered.
        Item nuevaFila = new Item
        {
            IdTipoItem = 1,
            Cantidad = 1,
            DescuentoTotal = 0,
            ValorTotal = 0,
            PrecioUnitario = 0,                       
            DescuentoUnitario = 0,
        };

        ListaActual.Add(nuevaFila);
        // Paginacion takes the total when it is built, so it is rebuilt with the new count.
        // pagActual keeps the current page, so the new item can fall on a page that is not shown.
        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }

    private void CargarLista()
    {
        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        // Navigation is rebuilt on each redraw: top fields first, then each row through
        // AgregarNavegacion, then the bottom fields.
        navigation.AgregarInputFields(TopInputFields);

        RecogerFilas(); // Obtener los valores actuales de los InputFields antes de limpiar la UI
        LimpiarListaItems(); // Limpiar los elementos actuales de la UI
        FilasUI.Clear(); // Limpiar la lista de elementos de la UI almacenada en memoria

        // Returns before the paging buttons, the page text and the totals are updated, so those
        // keep their previous values.
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("No hay Items disponibles.");
            return;
        }

        // Actualizar los límites de la paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Mathf.Min keeps the loop within the list: if ObtenerIndiceFinal gives 100 while only 70
        // items exist, the loop stops at index 69.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), ListaActual.Count); i++)
        {
            Item itemActual = ListaActual[i];

            // Instanciar el prefab de forma dinámica
            FilaFactura itemUI = Instantiate(filaItemFactura, ItemsTransform);
            // The row keeps a reference to the Item itself, not a copy of its values; RecogerFilas
            // and RemoverFila rely on that reference.
            itemUI.VincularItem(itemActual);
            itemUI.cantidadItem = itemActual.Cantidad;
            itemUI.Handler = this;
 
            // The global index plus one is shown, so numbering continues across pages; with 50 per
            // page, the first row of page 2 shows 51.
            PopularDatosItem(itemUI, itemActual, i + 1);

            itemUI.AgregarNavegacion();
            itemUI.AutoCalcularValor();

            if (itemActual.IdUbicacionStock.HasValue)
            {
                // Restores a stock location that was already chosen, so a location picked on
                // another page survives paging.
                itemUI.EstablecerUbicacionPorId(itemActual.IdUbicacionStock.Value);
            }

            FilasUI.Add(itemUI);

            // Coloring uses the global index, so the stripes stay continuous across pages.
            EstablecerColorFila(i, itemUI);
        }

        navigation.AgregarInputFields(BottomInputFields);
        ActualizarTextoPaginacion();
        // CalcularTotales runs RecogerFilas again, this time over the newly built rows, before
        // summing every item.
        CalcularTotales();

        if(documento.IdTipoDocumento == 8)
        {
            BloquearEdicionDeItems();
        }
    }

    private void PopularDatosItem(FilaFactura f, Item i, int index)
    {
        f.idProducto = i.Codigo;
        f.Number_Text.text = index.ToString();
        f.SetCodigoInterno(i.CodigoInterno);

        // A missing supplier code for this internal code leaves the supplier field empty.
        if(DataManager.Instance.ObtenerCodigoProveedorPorCodigoInterno(i.CodigoInterno) !=null)
        {
            f.SetCodigoProveedor(DataManager.Instance.ObtenerCodigoProveedorPorCodigoInterno(i.CodigoInterno));
        }
        else
        {
            f.SetCodigoProveedor("");
        }

        f.SetDescripcion(i.Descripcion);
        f.Cantidad_Input.text = i.Cantidad.ToString();
        // N0 with es-ES gives whole numbers grouped with periods, so 1234567 is shown as
        // "1.234.567" and fractions are rounded away.
        f.Valor_Input.text = i.ValorTotal.ToString("N0",CultureInfo.GetCultureInfo("es-ES"));
        // DescuentoTotal is read through .Value, so each item needs a discount value; AgregarFila
        // sets it to 0.
        f.Descuento_Input.text = i.DescuentoTotal.Value.ToString("N0",CultureInfo.GetCultureInfo("es-ES"));
        f.PrecioUnitario_Input.text = i.PrecioUnitario.ToString("N0",CultureInfo.GetCultureInfo("es-ES"));
    }

    public void RecogerFilas()
    {
        // A blank text or a non-positive number in a row leaves the item's stored value unchanged.
        // The discount is always overwritten, and the location only when one is selected.
        foreach (FilaFactura f in FilasUI)
        {
            Item itemAsociado = f.ItemAsociado;

            itemAsociado.Codigo = f.idProducto;
            
            if(f.GetCodigoInterno() != "")
            {
                itemAsociado.CodigoInterno = f.GetCodigoInterno();
            }

            if(f.GetDescripcion() != "")
            {
                string descr = f.GetDescripcion();
                // Descriptions are cut to 30 characters, so a 45-character entry keeps only its
                // first 30.
                itemAsociado.Descripcion = descr.Length > 30 ? descr.Substring(0, 30) : descr; 
            }

            if(f.cantidadItem > 0)
            {
                itemAsociado.Cantidad = f.cantidadItem;
            }
            
            if(f.GetPrecioUnitario() > 0)
            {
                itemAsociado.PrecioUnitario = f.GetPrecioUnitario(); 
            }
 
            if(f.GetTotal() > 0)
            {
                itemAsociado.ValorTotal = f.GetTotal();
            }

            itemAsociado.DescuentoTotal = f.GetTotalDescuento();

            if(f.ObtenerIdUbicacionSeleccionada().HasValue)
            {
                itemAsociado.IdUbicacionStock = f.ObtenerIdUbicacionSeleccionada();
            }
        }
    }

    private void EstablecerColorFila(int index, FilaFactura fila)
    {
        fila.Background.color = (index % 2 == 0) ? evenColor : oddColor;
    }

    /// <summary>
    /// Sums every item in ListaActual, not only the visible page. IVA is 19% of the net amount, and
    /// the total is net plus IVA; discounts are summed and shown but not subtracted. Example: items
    /// of 10000 and 5000 give neto 15000, IVA 2850 and total 17850. A neto of 15005 gives IVA
    /// 2850.95, displayed as "2.851".
    /// </summary>
    public void CalcularTotales()
    {
        RecogerFilas();
        decimal _NETO = 0;
        decimal _TOTALDESCUENTOS = 0;
        decimal IVARate = 19.00m / 100;
        decimal _IVA = 0;

        foreach(Item item in ListaActual)
        {
            _NETO += item.ValorTotal;
            _TOTALDESCUENTOS += item.DescuentoTotal.Value;
        }

        NETO = _NETO;
        TOTALDESCUENTOS = _TOTALDESCUENTOS;
        _IVA = NETO*IVARate;

        TOTAL = NETO + _IVA;
        IVA = _IVA;

        Descuentos_field.SetInput(TOTALDESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Neto_field.SetInput(NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        IVA_field.SetInput(IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
        Total_field.SetInput(TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES")));
    }
 
    public void ClearList()
    {
        // Clears only the data; rows stay on screen until the next ActualizarPagina.
        ListaActual.Clear();
    }  

    //Paginacion

    public void InicializarPaginacion(int total)
    {
        // Also refreshes the item-count label with the full list size, not the page size.
        paginacion = new Paginacion(total, elementosPorPagina, pagActual);
        totalElementosText.text = total.ToString();
    }

    public void SiguientePagina()
    {
        // pagActual is kept in step with paginacion so a rebuild through InicializarPaginacion
        // lands on the same page; ActualizarPagina disables the buttons at either end.
        pagActual++;
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        pagActual--;
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void LimpiarListaItems()
    {
        // Destruir los hijos del ItemsTransform excepto el primero
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }
    
    public void RespuestaConsulta(string _string)
    {
        Output_Text.text = _string;
    }

    public void RemoverFila(FilaFactura fila)
    {
        // The item is removed from the data through the row's bound reference. The redraw runs
        // even when the row is not in FilasUI.
        if (FilasUI.Contains(fila))
        {
            FilasUI.Remove(fila);
            // Eliminar el item de la lista de datos y destruir el GameObject
            ListaActual.Remove(fila.ItemAsociado);
            Destroy(fila.gameObject);
        }

        ActualizarPagina();     // Recalcular la paginación y actualizar la vista
    }

    public void SubirFacturaDeCompra()
    {
        // ValidarFactura fills documento as it validates, so on success the filled view model is
        // sent as it stands.
        if (ValidarFactura())
        {
            ApiController.Instance.CrearOModificarFacturaCompra(documento);
        }
        else
        {
            // The last character of the message, usually a trailing comma, is replaced with a
            // period: "…Numero de la Factura," becomes "…Numero de la Factura.".
            warning = warning.Substring(0,warning.Length-1) + ".";
            Modal.Raise(warning);
        }
    }
    
    public void CargarStockDeFacturaDeCompra()
    {
        if (ValidadCargaStock())
        {
            // Uses the saved document's Id; ValidadCargaStock has checked that it is present.
            ApiController.Instance.AumentarStockPorDocumento(documento.Id.Value);
        }
        else
        {
            warning = warning.Substring(0,warning.Length-1) + ".";
            Modal.Raise(warning);
        }
    }

    /// <summary>
    /// Stock can be loaded only for a document already saved as type 7 with an Id, whose items all
    /// have a stock location. The first failing check returns at once. Receiver data, the date and
    /// row edits are gathered into documento before the checks.
    /// </summary>
    public bool ValidadCargaStock()
    {
        bool valid = true;

        warning = "Revisar los siguientes valores : ";

        documento.FechaActual = date.GetSelectedDate();
        PopulateEmpresaData();
        RecogerFilas();
        
        if(documento.IdTipoDocumento != 7)
        {
            warning += " La Factura debe estar guardada.";
            valid = false;
            return valid;
        }

        if(documento.Id == null)
        {
            warning += " La Factura debe estar guardada.";
            valid = false;
            return valid;
        }

        if (!ValidateItemsYUbicacion())
        {
            warning += "Debe elegir una ubicacion para cada item y luego guardar la factura para subir el stock.";
            valid = false;
            return valid;
        }
        // The item list is attached only after the item checks pass, so documento sends the
        // checked, bound Item objects.
        documento.ListaItem.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.ListaItem.Items = ListaActual;

        if(!ValidacionesGenerales())
        {
            return false;
        }

        return valid;
    }

    /// <summary>
    /// Marks the document as a purchase invoice of type 7 with client type 1004 for the current
    /// branch, then gathers receiver data, row edits and the date. Item checks stop at the first
    /// problem; ValidacionesGenerales adds header and total checks.
    /// </summary>
    public bool ValidarFactura()
    {
        bool valid = true;
        
        warning = "Revisar los siguientes valores : ";

        documento.IdTipoDocumento = 7;
        documento.IdTipoCliente = 1004;
        documento.IdSucursal = DataManager.Instance.sucursalActual.id;

        PopulateEmpresaData();
        RecogerFilas();

        documento.FechaActual = date.GetSelectedDate();

        // On an empty list ValidateItems adds no text of its own, so only the message added here
        // explains the failure.
        if (!ValidateItems())
        {
            warning += "Item con valores Incompletos.";
            valid = false;
            return valid;
        }
        documento.ListaItem.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.ListaItem.Items = ListaActual;

        if(!ValidacionesGenerales())
        {
            return false;
        }

        return valid;
    }

    /// <summary>
    /// Copies the form into documento while checking it. A missing or non-numeric invoice number,
    /// an invalid or empty RUT, or an empty razón social each stop at once. Phone, comment, email
    /// and giro are optional, and an email that fails EmailValidator is simply not copied. Missing
    /// IVA, NETO or TOTAL mark the form invalid but checking goes on, so several messages can build
    /// up.
    /// </summary>
    public bool ValidacionesGenerales()
    {
        bool valid = true;
        
        string rut = Rut_field.GetInput();
        string razonSocial = NombreRazonSocial_field.GetInput();
        string giro = Giro_field.GetInput();
        string direccion = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono = telefono_principal_field.GetInput();
        string correo = Email_field.GetInput();
        string numeroDoc = NumeroFactura_field.GetInput();
        string comentario = ComentarioFactura_field.GetInput();
        string nombreVendedor = Vendedor_field.GetInput();

        string val_Descuentos_field = Descuentos_field.GetValue();
        string val_Neto_field = Neto_field.GetValue();
        string val_IVA_field = IVA_field.GetValue();
        string val_Total_field = Total_field.GetValue();

        if (numeroDoc != "")
        {
            int numDoc;
            // The number must parse as an int, so text with separators such as "1.234" is
            // rejected.
            if (int.TryParse(numeroDoc, out numDoc))
            {
                documento.NumeroDocumento = numDoc;
            }
            else
            {
                warning += " Debe ingresar el Numero de la Factura,";
                valid = false;
                return valid;
            }
        }
        else
        {
            warning += " Debe ingresar el Numero de la Factura,";
            valid = false;
            return valid;
        }
        
        if (rut != "" && Rut.ValidaRut(rut))
        {
            documento.RutEmisor = rut;
        }
        else
        {
            warning += " Debe ingresar el Rut de la empresa emisora,";
            valid = false;
            return valid;
        }

        if (razonSocial != "")
        {
            documento.NombreEmisor = razonSocial;
        }
        else
        {
            warning += " Debe ingresar la Razon Social de la empresa emisora,";
            valid = false;
            return valid;
        }

        if (telefono != "")
        {
            documento.TelefonoEmisor = telefono;
        }

        if (comentario != "")
        {
            documento.Comentarios = comentario;
        }

        if (correo != "" && EmailValidator.IsValidEmail(correo))
        {
            documento.EmailEmisor = correo;
        }

        if (giro != "")
        {
            documento.GiroEmisor = giro;
        }

        if (val_Descuentos_field != "")
        {
            // An empty discount field sends 0 instead of failing.
            documento.TotalDescuentos = decimal.Parse(val_Descuentos_field);
        } 
        else
        {
            documento.TotalDescuentos = 0;
        }

        if (val_IVA_field != "")
        {
            documento.IVA = decimal.Parse(val_IVA_field);
        }    
        else
        {
            warning += "IVA no se puede enviar vacio,";
            valid = false;
        }

        if (val_Neto_field != "")
        {
            documento.Neto = decimal.Parse(val_Neto_field);
        }    
        else
        {
            warning += "NETO no se puede enviar vacio,";
            valid = false;
        }

        if (val_Total_field != "")
        {
            documento.Total = decimal.Parse(val_Total_field);
        }    
        else
        {
            warning += "TOTAL no se puede enviar vacio,";
            valid = false;
        }

        // Address, comuna, city and seller are copied even when empty, because they are not
        // required.
        documento.DireccionEmisor = direccion;
        documento.ComunaEmisor = comuna;
        documento.CiudadEmisor = ciudad;
        documento.NombreVendedor = nombreVendedor;
        // Reverses the id-minus-one mapping used when the dropdowns are filled.
        documento.IdTipoAfecto = TipoAfecto.value + 1;
        documento.IdTipoPago = TipoPago.value + 1;

        return valid;
    }

    public TMP_Dropdown TipoPago;
    public TMP_Dropdown TipoAfecto;

    /// <summary>
    /// Returns false on an empty list or at the first bad item. Codes are matched to DataManager
    /// products ignoring case, and the matched product's Id is written into item.Codigo as a side
    /// effect, so validating also links each item to its product.
    /// </summary>
    public bool ValidateItems()
    {
        bool valid = true;

        if (ListaActual.Count <= 0)
        {
            valid = false;
            return valid;
        }

        foreach(Item item in ListaActual)
        {
            if(item.CodigoInterno == "")
            {
                valid = false;
                warning += "Item con Codigo Interno Vacio,";
                return valid;
            }

            // A product with a null code is skipped, so only products that have a code can match.
            var productoCorrespondiente = DataManager.Instance.productos.FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(item.CodigoInterno, StringComparison.OrdinalIgnoreCase));

            if(productoCorrespondiente == null)
            {
                valid = false;
                warning += "Item con Codigo Interno invalido,";
                return valid;
            }
            item.Codigo = productoCorrespondiente.Id;

            if(item.Cantidad < 0)
            {
                valid = false;
                warning += "Item con Cantidad 0,";
                return valid;
            }
            
            if(item.Descripcion == "")
            {
                valid = false;
                warning += "Item sin descripccion,";
                return valid;
            }

            if(item.ValorTotal <= 0)
            {
                valid = false;
                warning += "Item con valor 0,";
                return valid;
            }
        }

        return valid;
    }

        /// <summary>
        /// Same item checks as ValidateItems, plus a stock location for every item; unlike
        /// ValidateItems, an empty list adds its own message.
        /// </summary>
        public bool ValidateItemsYUbicacion()
    {
        bool valid = true;

        if (ListaActual.Count <= 0)
        {
            valid = false;
            warning += "Factura sin Items,";
            return valid;
        }

        foreach(Item item in ListaActual)
        {
            if(item.CodigoInterno == "")
            {
                valid = false;
                warning += "Item con Codigo Interno Vacio,";
                return valid;
            }

            var productoCorrespondiente = DataManager.Instance.productos.FirstOrDefault(p => p.CodigoInterno != null && p.CodigoInterno.Equals(item.CodigoInterno, StringComparison.OrdinalIgnoreCase));

            if(productoCorrespondiente == null)
            {
                valid = false;
                warning += "Item con Codigo Interno invalido,";
                return valid;
            }
            item.Codigo = productoCorrespondiente.Id;

            if(item.Cantidad < 0)
            {
                valid = false;
                warning += "Item con Cantidad 0,";
                return valid;
            }
            
            if(item.Descripcion == "")
            {
                valid = false;
                warning += "Item sin descripccion,";
                return valid;
            }

            if(item.ValorTotal <= 0)
            {
                valid = false;
                warning += "Item con valor 0,";
                return valid;
            }

            if(item.IdUbicacionStock == null)
            {
                valid = false;
                warning += "Item sin ubicacion para su Stock,";
                return valid;
            }
        }

        return valid;
    }



    /// <summary>
    /// The receiving company is always the head office held in DataManager, not a value typed into
    /// the form.
    /// </summary>
    public void PopulateEmpresaData()
    {
        documento.RutReceptor = DataManager.Instance.CasaMatriz.rut_empresa;
        documento.NombreReceptor = DataManager.Instance.CasaMatriz.razon_social;
        documento.TelefonoReceptor = DataManager.Instance.CasaMatriz.contacto.telefono_principal;
        documento.EmailReceptor = DataManager.Instance.CasaMatriz.contacto.email;
        documento.DireccionReceptor = DataManager.Instance.CasaMatriz.direccion.direccion;
        documento.ComunaReceptor = DataManager.Instance.CasaMatriz.direccion.comuna;
        documento.CiudadReceptor = DataManager.Instance.CasaMatriz.direccion.ciudad;
    }
}
