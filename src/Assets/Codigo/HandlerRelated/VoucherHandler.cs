/*
 * Drives a voucher screen: listing and paging the documents held in DataManager, loading one into
 * the form and cart, and sending a new or modified document. OnEnable fires the API requests for
 * cash registers, the day's documents, products and services. ActualizarListaVoucher then takes
 * DataManager.Instance.documentos into documentosActuales, which the filters narrow and the pager
 * slices into rows. documentoAEmitir is built up in steps: CargarDocumento copies a loaded
 * voucher, ValidarComprobante overwrites receptor fields and the cart, and CalcularTotalesCarro
 * writes the totals. ValidarVoucher then ships that object.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VoucherHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private TMP_Text Output_Text;
    [SerializeField] private TMP_Text CajaActual_Text;
    //Variables de configuracion del scroll
    [SerializeField] int elementosPorPagina = 50; // Número de elementos por página
    /// <summary>
    /// The list the pager indexes into. It is either the DataManager list itself or a filtered list
    /// built from it.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();
    public GameEventSO OnCargaScreen;
    public GameEventSO OnCargaProductos;
    public Color oddColor;
    public Color evenColor;
    /// <summary>
    /// Voucher last loaded by CargarVoucher. CargarDocumento, PopulateSucursal and
    /// PopulateClienteData all read from it.
    /// </summary>
    private Documento documentoConsultado = new Documento();
    /// <summary>
    /// Payload sent by ValidarVoucher. Fields not overwritten by validation keep whatever
    /// CargarDocumento copied from the loaded voucher.
    /// </summary>
    private AltaOModificacionDocumentoViewModel documentoAEmitir = new AltaOModificacionDocumentoViewModel();
    [Header("Campos Receptor")]
    [Space]
    public TMP_Dropdown TipoCliente;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    //Scroll dropdown
    [SerializeField]private CustomDropdownWithScroll CiudadScroll;
    [SerializeField]private CustomDropdownWithScroll ComunaScroll;

    Empresa EmpresaConsultada = new Empresa();
    Persona ParticularConsultado = new Persona();
    ClienteGenerico ClienteActual = new ClienteGenerico();
    /// <summary>
    /// Every field here is cleared by LimpiarFormulario, including when the client type changes.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    [Header("Textos Documento")]
    [Space]
    [SerializeField] private TMP_Text NumeroDocumentoText;
    [SerializeField] private TMP_Text SucursalText;
    [SerializeField] private TMP_Text VendedorText;
    [SerializeField] private TMP_Text ComunaEmisorText;
    [SerializeField] private TMP_Text CiudadEmisorText;
    [SerializeField] private TMP_Text DireccionEmisorText;
    [SerializeField] private TMP_Text TelefonoEmisorText;
    [SerializeField] private TMP_Text EmailEmisorText;
    [Header("Paginacion Voucher")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Stays null until ListarVoucher first runs on a non-empty list, since InicializarPaginacion
    /// is its only assignment.
    /// </summary>
    private Paginacion paginacion;
    public FilaVoucher filaVoucher; // Fila
    public Transform ColumnTransform; // Padre
    public PosHandler POS;
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Filled by ValidarComprobante and read by ValidarVoucher. Each appended entry ends with a
    /// comma.
    /// </summary>
    string warning;

    public GameEventSO IngresarPago;
    public GameObject BotonIngresarPago;

    /// <summary>
    /// Running totals from the last CalcularTotalesCarro. AplicarDescuentoTotalPorcentaje keeps
    /// adjusting these same values.
    /// </summary>
    decimal IVA;
    decimal TOTAL;
    decimal TOTAL_DESCUENTOS;
    decimal NETO;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;

    private void Awake() 
    {
        // Clears texts, form and cart once, before the first OnEnable requests any data.
        VaciarVoucher();
    }

    public void UpdateCajaActual()
    {
        // A missing register or an Id of 0 both count as no register. The first queried register
        // is then picked automatically. A modal is shown only when none were queried.
        if (DataManager.Instance.CajaActual == null || DataManager.Instance.CajaActual.Id == 0) 
        {
            if (DataManager.Instance.cajasConsultadas.Count > 0)
            {
                DataManager.Instance.AsignarCaja(DataManager.Instance.cajasConsultadas[0].Id);
                CajaActual_Text.text = "CAJA : " + DataManager.Instance.CajaActual.NombreCaja;
                return;
            }
            Modal.Raise("Debe crear o Solicitar creacion de caja para operar!");
            return;
        }
        CajaActual_Text.text = "CAJA : " + DataManager.Instance.CajaActual.NombreCaja;
    }

    public void VaciarVoucher()
    {
        LimpiarTextos();
        LimpiarFormulario();
        POS.LimpiarCarro();
    }

    void OnEnable()
    {
        SolicitarCajas();

        // The Id 0 case is handled inside UpdateCajaActual, so only null is checked here.
        if (DataManager.Instance.CajaActual != null)
        {
            UpdateCajaActual();
        }
        
        SolicitarVouchersDia();
        SolicitarProductos();
        SolicitarServicios();

        // Listeners are added here and removed in OnDisable, so repeated enable cycles don't stack
        // duplicate handlers.
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }
    private void OnDisable()
    {
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    /// <summary>
    /// Switching client type wipes everything typed for the receptor, then stores the matching type
    /// code.
    /// </summary>
    private void OnTipoClienteChanged(int value)
    {
        LimpiarFormulario();
        AsignarTipoCliente();
    }

    /// <summary>
    /// Order matters. Setting the dropdown value raises onValueChanged when the value differs,
    /// which runs OnTipoClienteChanged and clears the form. So PopulateClienteData must come after
    /// SetTipoClienteDropdown.
    /// </summary>
    public void CargarVoucher(int idVoucher)
    {
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString();
        CargarDocumento();
        POS.CargarLista(documentoConsultado.ListaItem);
        SetTipoClienteDropdown(documentoConsultado.IdTipoCliente);
        PopulateSucursal();
        PopulateClienteData();
        // The pay button is exposed only once a voucher has been loaded.
        BotonIngresarPago.SetActive(true);
        
    }

    public void SolicitarCajas()
    {
        // The loading event is raised before the request so the screen can show a loading state
        // while the API call runs.
        OnCargaScreen.Raise();
        ApiController.Instance.TraerCajasPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Copies the loaded voucher field by field into the outgoing payload, so a later
    /// ValidarVoucher modifies it rather than starting empty.
    /// </summary>
    public void CargarDocumento()
    {
        //Cargar Documento actual
        documentoAEmitir.Id = documentoConsultado.Id;
        documentoAEmitir.RutEmisor = documentoConsultado.RutEmisor;
        documentoAEmitir.NombreEmisor = documentoConsultado.NombreEmisor;
        documentoAEmitir.RutReceptor = documentoConsultado.RutReceptor;
        documentoAEmitir.NombreReceptor = documentoConsultado.NombreReceptor;
        documentoAEmitir.GiroEmisor = documentoConsultado.GiroEmisor;
        documentoAEmitir.GiroReceptor = documentoConsultado.GiroReceptor;
        documentoAEmitir.ComunaEmisor = documentoConsultado.ComunaEmisor;
        documentoAEmitir.ComunaReceptor = documentoConsultado.ComunaReceptor;
        documentoAEmitir.CiudadEmisor = documentoConsultado.CiudadEmisor;
        documentoAEmitir.DireccionEmisor = documentoConsultado.DireccionEmisor;
        documentoAEmitir.DireccionReceptor = documentoConsultado.DireccionReceptor;
        documentoAEmitir.EmailEmisor = documentoConsultado.EmailEmisor;
        documentoAEmitir.EmailReceptor = documentoConsultado.EmailReceptor;
        documentoAEmitir.TelefonoEmisor = documentoConsultado.TelefonoEmisor;
        documentoAEmitir.TelefonoReceptor = documentoConsultado.TelefonoReceptor;
        documentoAEmitir.IdVendedor = documentoConsultado.IdVendedor;
        documentoAEmitir.NombreVendedor = documentoConsultado.NombreVendedor;
        documentoAEmitir.Comentarios = documentoConsultado.Comentarios;
        documentoAEmitir.TotalDescuentos = (decimal)documentoConsultado.TotalDescuentos;
        documentoAEmitir.Neto = documentoConsultado.Neto;
        documentoAEmitir.Iva = documentoConsultado.Iva;
        documentoAEmitir.Total = documentoConsultado.Total;
        documentoAEmitir.FechaVencimiento = documentoConsultado.FechaVencimiento;
        documentoAEmitir.IdTipoDocumento = documentoConsultado.IdTipoDocumento;
        documentoAEmitir.IdSucursal = documentoConsultado.IdSucursal;
        documentoAEmitir.IdTipoCliente = documentoConsultado.IdTipoCliente;
        documentoAEmitir.ListaItem = documentoConsultado.ListaItem;
    }
    /// <summary>
    /// Fills the receptor form from the loaded voucher. The two dropdowns are closed afterwards so
    /// SetInput doesn't leave a suggestion list open.
    /// </summary>
    public void PopulateClienteData()
    {
        Rut_field.SetInput(documentoConsultado.RutReceptor);
        NombreRazonSocial_field.SetInput(documentoConsultado.NombreReceptor);
        Email_field.SetInput(documentoConsultado.EmailReceptor);
        telefono_principal_field.SetInput(documentoConsultado.TelefonoReceptor);
        calle_field.SetInput(documentoConsultado.DireccionReceptor);
        comuna_field.SetInput(documentoConsultado.ComunaReceptor);
        ciudad_field.SetInput(documentoConsultado.CiudadReceptor);
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    public void PopulateSucursal()
    {
        SucursalText.text = documentoConsultado.RutReceptor;
        VendedorText.text = documentoConsultado.NombreVendedor;
        ComunaEmisorText.text = documentoConsultado.ComunaEmisor;
        CiudadEmisorText.text = documentoConsultado.CiudadEmisor;
        DireccionEmisorText.text = documentoConsultado.DireccionEmisor;
        TelefonoEmisorText.text = documentoConsultado.TelefonoEmisor;
        EmailEmisorText.text = documentoConsultado.EmailEmisor;
    }
    //Metodos para consultar tipo cliente
    public int ConsultarTipoCliente()
    {
        if (TipoCliente.value == 0) return 1003;
        if (TipoCliente.value == 1) return 1004;

        return 0;
    }
    public void SetTipoClienteDropdown(int _tipoCliente)
    {
        // Inverse of ConsultarTipoCliente. A code other than 1003 or 1004 leaves the dropdown
        // where it was.
        if (_tipoCliente == 1003)
        {
            TipoCliente.value = 0;
            TipoCliente.RefreshShownValue();
        }
        else if (_tipoCliente == 1004)
        {
            TipoCliente.value = 1;
            TipoCliente.RefreshShownValue();
        }
    }
    //Asignar Tipo de cliente Particular o Empresarial
    public void AsignarTipoCliente()
    {
        // For any index other than 0 or 1, IdTipoCliente keeps its previous value.
        if(TipoCliente.value == 0) documentoAEmitir.IdTipoCliente = 1003;
        else if (TipoCliente.value == 1) documentoAEmitir.IdTipoCliente = 1004;
    }
    public void LimpiarFormulario()
    {
        //Limpiar Campos
        foreach (var c in Campos)
        {
            c.LimpiarInput();
        }
        Output_Text.text = "";
        //Resetear scroll dropdown
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    public void SolicitarProductos()
    {
        // Same pattern as the other requests: notify first, then ask the API for this branch's
        // data.
        OnCargaProductos.Raise();
        ApiController.Instance.ListarProductosNegocio(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarServicios()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarVouchersDia()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosDiaActual(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarVoucherSemana()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDocumentosSemanaActual(DataManager.Instance.sucursalActual.id);
    }
    /// <summary>
    /// Shows the full DataManager list and drops any active filter, but the search inputs keep
    /// their text.
    /// </summary>
    public void ActualizarListaVoucher()
    {
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }
    public void PopulateClientePersonaData()
    {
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
        // 1003 is the same code the dropdown uses for index 0, so ClienteActual matches a person
        // lookup.
        ClienteActual.TipoCliente = 1003;
    }

    public void PopulateClienteEmpresaData()
    {
        Debug.LogWarning("PopulateClienteEmpresaData");
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;

        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);
        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);
        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);
        // 1004 matches dropdown index 1, the company type.
        ClienteActual.TipoCliente = 1004;
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();
    }

    /// <summary>
    /// Paging restarts on page 1 every time. When the list is empty, the pager and
    /// totalElementosText are left as they were.
    /// </summary>
    public void ListarVoucher()
    {
        //Vaciar lista de vouchers
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontrados.";
            return;
        };
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();
        if (documentosActuales.Count == 0)
        {
            TituloText.text = "0 Vouchers encontradas.";
            return;
        };
        TituloText.text = ".";

        // The buttons are disabled at the ends, so SiguientePagina and PaginaAnterior are only
        // reachable from valid pages.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();
        Debug.Log("Listar Vouchers");
        // i is the index into documentosActuales, not the row number on the page. With 50 per
        // page, if the second page starts at index 50, its first row is even and gets evenColor.
        for (int i = inicio; i < final; i++)
        {
            // Asigna tu información a una fila.
            Documento documento = documentosActuales[i];
            FilaVoucher persona = Instantiate(filaVoucher, ColumnTransform); // Instancia una fila
            int pos = i + 1;
            PopularDatosVoucher(pos, persona, documento);
            
            if (i % 2 == 0)
            {
                persona.Background.color = evenColor;
            }
            else
            {
                persona.Background.color = oddColor;
            }
        }
        ActualizarTextoPaginacion(); // Actualiza el texto de la paginación
    }
    
    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {   
        // Both FechaEmision and Id are read with .Value, so each listed document needs them set. A
        // null value throws InvalidOperationException.
        DateTime fecha = o.FechaEmision.Value;

        f.Numero.text = o.NumeroDocumento.ToString();
        f.Fecha.text = fecha.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // Formatear el total a miles con separadores de punto
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); // Formato: 1.000.000
        f.SetId(o.Id.Value);
    }
    // Actualiza los textos de la paginación en el canvas.
    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// The child at index 0 is always kept. Unity defers Destroy to the end of the frame, so
    /// childCount doesn't shrink while this loop runs.
    /// </summary>
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }
    // Métodos para ir a la siguiente y anterior página.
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
    /// The element count shown is the total across all pages, not the rows on the current page.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    public void LimpiarTextos()
    {
        // "-" marks the emitter texts as empty until a voucher is loaded.
        NumeroDocumentoText.text = "-";
        SucursalText.text = "-";
        VendedorText.text = "-";
        ComunaEmisorText.text = "-";
        CiudadEmisorText.text = "-";
        DireccionEmisorText.text = "-";
        TelefonoEmisorText.text = "-";
        EmailEmisorText.text = "-";
    }

    /// <summary>
    /// Runs every check instead of stopping at the first failure, so the warning lists all problems
    /// at once. Only values that pass are written to documentoAEmitir. Address fields are copied
    /// unchecked.
    /// </summary>
    public bool ValidarComprobante()
    {
        bool output = true;
        warning = "Revisar los siguientes valores : ";

        string rut = Rut_field.GetInput();
        string RazonSocial = NombreRazonSocial_field.GetInput();
        string Calle = calle_field.GetInput();
        string Comuna = comuna_field.GetInput();
        string Ciudad = ciudad_field.GetInput();
        string TelefonoPrincipal = telefono_principal_field.GetInput();
        string Email = Email_field.GetInput();

        // The Rut must be non-empty and pass Rut.ValidaRut. Otherwise the payload keeps its
        // previous RutReceptor.
        if (rut != "" && Rut.ValidaRut(rut))
        {
            documentoAEmitir.RutReceptor = rut;
        }
        else
        {
            warning += " Rut,";
            output = false;
        }

        if (RazonSocial != "")
        {
            documentoAEmitir.NombreReceptor = RazonSocial;
        }
        else
        {
            warning += " Nombre completo,";
            output = false;
        }

        if (TelefonoPrincipal != "" && telefono_principal_field.CheckNumber(TelefonoPrincipal))
        {
            documentoAEmitir.TelefonoReceptor = TelefonoPrincipal;
        }
        else
        {
            // Mensaje según error (causa)
            if (TelefonoPrincipal.Length < 8) warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";

            if (TelefonoPrincipal.StartsWith("+") && TelefonoPrincipal.Length > 1)
            {
                if (!NumericValidator.IsNumeric(TelefonoPrincipal.Substring(1))) warning += " Telefono principal solo debe tener números despues del '+',";
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";
            }

            output = false;
        }


        // Email is optional. An empty or invalid address adds no warning and leaves the previous
        // EmailReceptor in place.
        if (Email != "" && EmailValidator.IsValidEmail(Email))
        {
            documentoAEmitir.EmailReceptor = Email;
        }

        documentoAEmitir.DireccionReceptor = Calle;
        documentoAEmitir.ComunaReceptor = Comuna;
        documentoAEmitir.CiudadReceptor = Ciudad;

        // Without a cart list this returns early, so AsignarTipoCliente is skipped when validation
        // fails here.
        if (POS.ObtenerListaActual() != null)
        {
            documentoAEmitir.ListaItem = POS.ObtenerListaActual();
            CalcularTotalesCarro(documentoAEmitir.ListaItem.Items);
        }
        else
        {
            warning += " debe ingresar Productos o Servicios y Guardar OT,";
            output = false;
            return output;
        }

        //Asignar tipo de cliente
        AsignarTipoCliente();

        return output;
    }

    /// <summary>
    /// Totals are treated as VAT-inclusive. For example, TOTAL 11900 gives NETO round(11900/1.19,
    /// 2) = 10000 and IVA 1900. The additional-discount path writes its own totals instead.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual)
    {
        Debug.Log("CalcularTotalesCarro");
        TOTAL = 0;
        TOTAL_DESCUENTOS = 0;
        foreach (var item in _listaActual)
        {
            CalcularValorItem(item);
            TOTAL += item.ValorTotal;
            TOTAL_DESCUENTOS += (decimal)item.DescuentoTotal;
        }
           
        // A percentage above 100 makes AplicarDescuentoTotalPorcentaje return early, so
        // documentoAEmitir gets no totals from this run.
        if(POS.GetDescuentoAdicional() > 0)
        {
            AplicarDescuentoTotalPorcentaje(POS.GetDescuentoAdicional());
        }
        else
        {
            NETO = Math.Round(TOTAL / 1.19m, 2);
            IVA = TOTAL - NETO;
            documentoAEmitir.Neto = NETO;
            documentoAEmitir.Total = TOTAL;
            documentoAEmitir.Iva = IVA;
            documentoAEmitir.TotalDescuentos = TOTAL_DESCUENTOS;
        }
    }

    public void AplicarDescuentoTotalPorcentaje(float porcentaje)
    {
        if (porcentaje <= 0 || porcentaje > 100)
        {
            Debug.LogError("El porcentaje de descuento debe estar entre 0 y 100.");
            return;
        }

        // Worked example: TOTAL 10000 at 10% gives a discount of 1000 and TOTAL 9000. NETO is
        // round(9000/1.19, 2) = 7563.03 and IVA is 1436.97.
        decimal descuento = TOTAL * (decimal)(porcentaje / 100f);

        TOTAL_DESCUENTOS += descuento;
        TOTAL -= descuento;
        NETO = Math.Round(TOTAL / 1.19m, 2);
        IVA = TOTAL - NETO;

        documentoAEmitir.TotalDescuentos = TOTAL_DESCUENTOS;
        documentoAEmitir.Total = TOTAL;
        documentoAEmitir.Neto = NETO;
        documentoAEmitir.Iva = IVA;

        Debug.Log($"Descuento aplicado: {descuento} ({porcentaje}%). Total actualizado: {TOTAL}, Neto: {NETO}, IVA: {IVA}, Total Descuentos: {TOTAL_DESCUENTOS}");
    }
    /// <summary>
    /// Mutates the item in place. A null DescuentoUnitario counts as 0. For example, price 1000,
    /// unit discount 100 and quantity 3 give ValorTotal 2700 and DescuentoTotal 300.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        // Calcular descuentos
        decimal cantidad = (decimal)item.Cantidad;
        decimal precioConDescuento = item.PrecioUnitario - (item.DescuentoUnitario ?? 0);
        item.DescuentoTotal = (item.DescuentoUnitario ?? 0) * (decimal)item.Cantidad;
        item.ValorTotal = precioConDescuento * cantidad;
    }

    public void ValidarVoucher()
    {
        // The stock update is sent before the document request. Nothing at all is sent when
        // validation fails.
        if(ValidarComprobante()) 
        {
            if(POS.GetStock(DataManager.Instance.sucursalActual.id) != null)
            {
                Debug.Log(POS.GetStock(DataManager.Instance.sucursalActual.id));
                ApiController.Instance.ActualizarStockMultiple(POS.GetStock(DataManager.Instance.sucursalActual.id));
            }
            else
            {
                Debug.LogWarning("Lista sin cambios!");
            }
            DataManager.Instance.documentoAEmitir = documentoAEmitir;
            ApiController.Instance.CrearOModificarDocumento(documentoAEmitir);
        }
        else
        {
            // Swaps the last character, normally the trailing comma, for a period before showing
            // the modal.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
    }

    void Update()
    {
        // se presiona tecla enter
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltrosVoucher();
        }
    }

    /// <summary>
    /// Always filters the full DataManager list rather than the current result, so narrowing never
    /// compounds. The three criteria are ANDed, and an empty filter matches everything.
    /// </summary>
    public void AplicarFiltrosVoucher()
    {
        // Obtener filtros desde los InputField
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();

        // Filtrar la lista original basada en los criterios
        List<Documento> documentosFiltrados = DataManager.Instance.documentos
            .Where(doc =>
            {
                // Filtro por nombre
                bool coincideNombre = string.IsNullOrEmpty(filtroNombre) ||
                                      (!string.IsNullOrEmpty(doc.NombreEmisor) && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
                                      (!string.IsNullOrEmpty(doc.NombreReceptor) && doc.NombreReceptor.ToLower().Contains(filtroNombre));
                // The document number filter is a substring match on the number's text, so "12"
                // matches both 120 and 512.
                bool coincideNum = string.IsNullOrEmpty(filtroNDocumento) || doc.NumeroDocumento.ToString().Contains(filtroNDocumento);
                // Filtro por rut
                bool coincideRut = string.IsNullOrEmpty(filtroNRut) ||
                                   (!string.IsNullOrEmpty(doc.RutEmisor) && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
                                   (!string.IsNullOrEmpty(doc.RutReceptor) && doc.RutReceptor.ToLower().Contains(filtroNRut));

                // Coincidir con todos los criterios
                return coincideNombre && coincideRut && coincideNum;
            })
            .ToList();

        // Actualizar la lista de documentos actuales y reiniciar la paginación
        documentosActuales = documentosFiltrados;
        ListarVoucher();
    }

    /// <summary>
    /// Clearing the inputs and rebuilding from the full list leaves the screen as
    /// ActualizarListaVoucher would, but with the search fields emptied too.
    /// </summary>
    public void LimpiarFiltrosVoucher()
    {
        // Limpiar los campos de entrada
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";

        // Restaurar la lista completa de documentos
        documentosActuales = DataManager.Instance.documentos;
        ListarVoucher();
    }
}
