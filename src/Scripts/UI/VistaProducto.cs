/*
 * Drives the product form for creating a new product or modifying an existing one.
 * FormularioAltaProducto and ModificarProducto both reset the shared ProductoIngresado view model,
 * the input fields, the four OEM and four part-number inputs and the buttons. The modify path then
 * copies the chosen Producto from DataManager into the form and asks ApiController for its
 * suppliers, which ListarProveedores later draws as rows. Category, brand and origin dropdowns are
 * filled from DataManager lists, and the subcategory dropdown is rebuilt whenever the category
 * changes. AltaProduto validates the form into ProductoIngresado and then either submits it or
 * raises the accumulated warning through the Modal event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
using UnityEngine.Events;

public class VistaProducto : MonoBehaviour
{
    [SerializeField] private TMP_Text Titulo;

    [Header("Campos Producto")]
    [Space]
    [SerializeField] private Campo CodigoInterno_field;
    [SerializeField] private Campo CodigoProveedor_field;
    [SerializeField] private Campo CodigoRef_field;
    [SerializeField] private Campo NombreCorto_field;
    [SerializeField] private Campo DescripccionProducto_field;
    [SerializeField] private Campo Medida_field;
    /// <summary>
    /// LimpiarFormulario and EnableDisableFields act on this array rather than on the individual
    /// fields above, so a field is only cleared or toggled if it is also listed here.
    /// </summary>
    [SerializeField] private Campo[] Campos;

    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;
    [SerializeField] private GameObject BotonImprimirFleje;

    [Header("Dropdown")]
    [Space]
    [SerializeField] private DropdownControllerWithSearch CategoriaDrodown;
    [SerializeField] private DropdownControllerWithSearch SubcategoriaDropdown;
    [SerializeField] private DropdownControllerWithSearch MarcaDropdown;
    [SerializeField] private DropdownControllerWithSearch OrigenDropdown;

    [Header("OEMs")]
    [Space]
    [SerializeField] private TMP_InputField OEM_1;
    [SerializeField] private TMP_InputField OEM_2;
    [SerializeField] private TMP_InputField OEM_3;
    [SerializeField] private TMP_InputField OEM_4;
    /// <summary>
    /// ValidarAltaProducto reads these inputs in list order and LimpiarListas clears them, while
    /// CargarDatosProducto writes OEM_1 to OEM_4 directly.
    /// </summary>
    public List<TMP_InputField> OEMs = new List<TMP_InputField>();

    [Header("N Partes")]
    [Space]
    [SerializeField] private TMP_InputField NParte_1;
    [SerializeField] private TMP_InputField NParte_2;
    [SerializeField] private TMP_InputField NParte_3;
    [SerializeField] private TMP_InputField NParte_4;
    /// <summary>
    /// Same role as OEMs: read in list order on validation and cleared by LimpiarListas, but filled
    /// through NParte_1 to NParte_4 when loading a product.
    /// </summary>
    public List<TMP_InputField> NPartes = new List<TMP_InputField>();

    //Proveedores
    [Header("Proveedores")]
    [Space]
    public Transform ProveedoresTransform;
    public GameObject BloqueoPanelProveedores;
    public GameObject PanelCargaEsperaProveedores;
    public FilaProveedor proveedorPrefab;
    [SerializeField] private TMP_Text OutTextProveedores;
    /// <summary>
    /// ListarProveedores alternates row backgrounds between these two colours, and the first row
    /// gets evenColor.
    /// </summary>
    public Color oddColor;
    public Color evenColor;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Collects validation messages, each ending in a comma, from ValidarAltaProducto until
    /// AltaProduto shows them.
    /// </summary>
    private string warning;
    /// <summary>
    /// ValidarAltaProducto fills this view model and AltaProduto submits it. Both form modes
    /// replace it with a new instance, and only ModificarProducto sets its Id.
    /// </summary>
    private AltaOModificacionProductoViewModel ProductoIngresado = new AltaOModificacionProductoViewModel();
    private List<string> OEMList = new List<string>();
    private List<string> NPartesList = new List<string>();
    private List<Proveedor> ProveedoresDelProducto = new List<Proveedor>();
    private Producto ProductoSeleccionado;

    private int IdProductoSeleccionado;
    private int IdSucursalSeleccionada;
    public TabNavigation navigation;

    public GameEventIntSO ImprimirFleje;

    #region Generales Producto

    /// <summary>
    /// Each enable starts from empty dropdowns, reloads category, brand and origin, and subscribes
    /// the category handler. OnDisable removes the handler again, so enabling the view repeatedly
    /// does not stack duplicate listeners on the UnityEvent.
    /// </summary>
    private void OnEnable()
    {
        ClearDropdowns();
        RecargarDropdowns();
        CerrarDropdowns();
        //Agrego la subscripcion al evento cambiar a activado para que popule el dropdown
        CategoriaDrodown.OnValueChanged.AddListener(OnCategoriaConSubcategoriasDropdownValueChanged);
    }

    private void OnDisable()
    {
        //Si desactivo la vista de producto me desuscribo del evento para que no surjan problemas
        CategoriaDrodown.OnValueChanged.RemoveListener(OnCategoriaConSubcategoriasDropdownValueChanged);
        CerrarDropdowns();
    }

    /// <summary>
    /// New-product mode: a fresh view model with no Id, empty fields and lists, only the create
    /// button shown, and the supplier panel covered because HabilitarSubPaneles(false) activates
    /// the blocking overlay.
    /// </summary>
    public void FormularioAltaProducto()
    {
        ProductoIngresado = new AltaOModificacionProductoViewModel();
        Titulo.text = "Ingresar Producto nuevo";
        ClearDropdowns();
        //Limpio datos numeros parte y OEMs
        LimpiarListas(NPartes);
        LimpiarListas(OEMs);
        OEMList.Clear();
        NPartesList.Clear();
        LimpiarFormulario();
        DesactivarBotones();
        BotonAlta.SetActive(true);
        RecargarDropdowns();
        EnableDisableFields(true);
        HabilitarSubPaneles(false);
    }

    public void ModificarProducto(int _id)
    {
        ProductoIngresado = new AltaOModificacionProductoViewModel();
        Titulo.text = "Modificar Producto";
        //Traigo el producto que ya posee la información y se la asigno a la propiedad
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        DataManager.Instance.ProductoConsultado = ProductoSeleccionado;
        ProductoIngresado.Id = ProductoSeleccionado.Id;
        //Limpio la parte de carga del producto
        LimpiarFormulario();

        //Limpio los numeros de parte y los Oem's
        LimpiarListas(NPartes);
        LimpiarListas(OEMs);
        OEMList.Clear();
        NPartesList.Clear();
        //Limpio los proveedores
        LimpiarLista(ProveedoresTransform);

        //Obtengo los proveedores del producto
        SolicitarListaDeProveedoresPorProducto(ProductoSeleccionado.Id);
        //Limpio visualmente los botones y enable/disable los campos del formulario

        DesactivarBotones();
        EnableDisableFields(true);
        HabilitarSubPaneles(true);
        BotonGuardar.SetActive(true);
        CargarDatosProducto();
    }

    /// <summary>
    /// Copies ProductoSeleccionado into the form. Nullable codes and texts become empty strings,
    /// and the subcategory can only be selected once the subcategory dropdown holds options for the
    /// chosen category.
    /// </summary>
    public void CargarDatosProducto()
    {
        IdProductoSeleccionado = ProductoSeleccionado.Id;
        CodigoInterno_field.SetInput(ProductoSeleccionado.CodigoInterno?.ToString() ?? string.Empty);
        CodigoRef_field.SetInput(ProductoSeleccionado.CodigoReferencia?.ToString() ?? string.Empty);
        CodigoProveedor_field.SetInput(ProductoSeleccionado.CodigoProveedor?.ToString() ?? string.Empty);
        NombreCorto_field.SetInput(ProductoSeleccionado.NombreCorto ?? string.Empty);
        DescripccionProducto_field.SetInput(ProductoSeleccionado.DescripcionProducto ?? string.Empty);
        Medida_field.SetInput(ProductoSeleccionado.Medida ?? string.Empty);
        MarcaDropdown.SelectById(ProductoSeleccionado.IdMarca);
        OrigenDropdown.SelectById(ProductoSeleccionado.IdOrigen);
        BotonImprimirFleje.SetActive(true);

        if (ProductoSeleccionado.IdCategoria != null)
        {
            CategoriaDrodown.SelectById(ProductoSeleccionado.IdCategoria);
            PopulateDropdownSubcategoria();
            //Verificar si la Subcategoria existe
            if (ProductoSeleccionado.IdSubcategoria != null)
            {
                // Copied into a local so that the deferred lambda uses this value even if
                // ProductoSeleccionado changes before it runs.
                int idSubcategoria = ProductoSeleccionado.IdSubcategoria.Value;
                OnCategoriaConSubcategoriasDropdownValueChanged(ProductoSeleccionado.IdCategoria);

                // If the subcategory options already exist, the coroutine skips its loop and the
                // callback runs at once inside StartCoroutine. Otherwise it runs on the first
                // frame the options appear.
                StartCoroutine(WaitForDropdownToBeReady(() =>
                {
                    SubcategoriaDropdown.SelectById(idSubcategoria);
                }));
            }
        }

        // Only the first four entries fit the four inputs. For example, Oems of ["A","B"] fills
        // OEM_1 and OEM_2 and blanks the other two, and a fifth entry is not shown. A null list
        // blanks all four.
        if (ProductoSeleccionado.Oems != null)
        {
            //Cargo OEM
            OEM_1.text = ProductoSeleccionado.Oems.Count > 0 ? ProductoSeleccionado.Oems[0] : string.Empty;
            OEM_2.text = ProductoSeleccionado.Oems.Count > 1 ? ProductoSeleccionado.Oems[1] : string.Empty;
            OEM_3.text = ProductoSeleccionado.Oems.Count > 2 ? ProductoSeleccionado.Oems[2] : string.Empty;
            OEM_4.text = ProductoSeleccionado.Oems.Count > 3 ? ProductoSeleccionado.Oems[3] : string.Empty;

        }else{OEM_1.text = string.Empty;OEM_2.text = string.Empty;OEM_3.text = string.Empty;OEM_4.text = string.Empty;}

        // Same four-slot rule as the OEMs above.
        if (ProductoSeleccionado.NumerosParte != null)
        {   
            //Cargo numero de parte
            NParte_1.text = ProductoSeleccionado.NumerosParte.Count > 0 ? ProductoSeleccionado.NumerosParte[0] : string.Empty;
            NParte_2.text = ProductoSeleccionado.NumerosParte.Count > 1 ? ProductoSeleccionado.NumerosParte[1] : string.Empty;
            NParte_3.text = ProductoSeleccionado.NumerosParte.Count > 2 ? ProductoSeleccionado.NumerosParte[2] : string.Empty;
            NParte_4.text = ProductoSeleccionado.NumerosParte.Count > 3 ? ProductoSeleccionado.NumerosParte[3] : string.Empty;

        }else{NParte_1.text = string.Empty;NParte_2.text = string.Empty;NParte_3.text = string.Empty;NParte_4.text = string.Empty;}
        //Cierro todos los dropdowns
        CerrarDropdowns();
    }

    public void CerrarDropdowns()
    {
        CategoriaDrodown.CerrarDropdown();
        SubcategoriaDropdown.CerrarDropdown();
        MarcaDropdown.CerrarDropdown();
        OrigenDropdown.CerrarDropdown();
    }

    /// <summary>
    /// Checks once per frame until the subcategory dropdown has a non-null, non-empty option list,
    /// then invokes the callback. It keeps waiting for as long as the list stays empty.
    /// </summary>
    IEnumerator WaitForDropdownToBeReady(Action callback)
    {
        while (SubcategoriaDropdown._options == null || SubcategoriaDropdown._options.Count == 0)
        {
            yield return null; // Wait for the next frame
        }
        callback?.Invoke(); // Call the function once PopulateDropdownSubcategoria() has finished
    }

    #endregion

    #region Proveedores producto

    /// <summary>
    /// The overlay is the inverse of state: false, as used for a new product, covers the supplier
    /// panel, and true, as used for modify, uncovers it.
    /// </summary>
    public void HabilitarSubPaneles(bool state)
    {
        BloqueoPanelProveedores.SetActive(!state);
    }

    public void AltaProduto()
    {
        if (ValidarAltaProducto())
        {
            // Both modes use the same call. ProductoIngresado.Id is null after
            // FormularioAltaProducto and holds the product's Id after ModificarProducto.
            ApiController.Instance.AltaOModificarProducto(ProductoIngresado);
        }
        else
        {
            // Every failed check appends a message that ends in a comma, so the last character is
            // swapped for a period. For example, "... vacio," becomes "... vacio." before Modal
            // shows it.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }

    public void LimpiarListas(List<TMP_InputField> list)
    {
        foreach (TMP_InputField item in list)
        {
            item.text = "";
        }
    }

    /// <summary>
    /// Copies the form values into ProductoIngresado and returns false if any rule fails, while
    /// still filling every other value. Two values are required: a non-empty description, and at
    /// least one of internal code or reference code. Example: with both code fields empty and
    /// description "X", state is false and warning holds only the code message.
    /// </summary>
    public bool ValidarAltaProducto()
    {
        //Si a la hora de mostrar un mensaje queremos agregar un formato ya lsito para enviar, utilizamos los dos puntos
        warning = "Revisar los siguientes valores : ";
        bool state = true;

        var CodInterno = CodigoInterno_field.GetInput();
        var CodRef = CodigoRef_field.GetInput();
        var CodProv = CodigoProveedor_field.GetInput();
        var NombreCorto = NombreCorto_field.GetInput();
        var DescFactura = DescripccionProducto_field.GetInput();
        var medida = Medida_field.GetInput();

        if (DescFactura != "")
        {
            ProductoIngresado.DescripcionProducto = DescFactura;
        }
        else
        {
            warning += " Descripcion factura no se pude enviar vacio,";
            state = false;
        }
        //Medida no es obligatorio
        if (medida != "")
        {
            // Medida and NombreCorto are only written when non-empty, so an empty input leaves the
            // value ProductoIngresado already held. The three codes below, by contrast, are set
            // back to null when empty.
            ProductoIngresado.Medida = medida;
        }
        //NombreCorto no es obligatorio
        if (NombreCorto != "")
        {
            ProductoIngresado.NombreCorto = NombreCorto;
        }

        //CodigoInterno  no es obligatorio
        if (CodInterno != "")
        {
            ProductoIngresado.CodigoInterno = CodInterno;
        }else ProductoIngresado.CodigoInterno = null;
        //CodigoReferencia no es obligatorio
        if (CodRef != "")
        {
            ProductoIngresado.CodigoReferencia = CodRef;
        }else ProductoIngresado.CodigoReferencia = null;
        //CodigoProveedor no es obligatorio
        if (CodProv != "")
        {
            ProductoIngresado.CodigoProveedor = CodProv;
        }else ProductoIngresado.CodigoProveedor = null;

        //Si codigo interno y codigo ref estan vacios
        if (string.IsNullOrEmpty(CodRef) && string.IsNullOrEmpty(CodInterno))
        {
            // Tested on the raw inputs, so either code alone is enough to pass.
            warning += " Se debe ingresar como minimo un Codigo de Referencia o un Codigo Interno,";
            state = false;
        }

        // Both null and -1 count as no selection, and in that case the view model field is left
        // untouched. The same rule applies to origin, category and subcategory.
        if (MarcaDropdown.SelectedId != null && MarcaDropdown.SelectedId != -1)
        {
            ProductoIngresado.IdMarca = MarcaDropdown.SelectedId;
        }
        if (OrigenDropdown.SelectedId != null && OrigenDropdown.SelectedId != -1)
        {
            ProductoIngresado.IdOrigen = OrigenDropdown.SelectedId;
        }

        //Categoria y subcategoria, ambos pueden venir en null
        if (CategoriaDrodown.SelectedId != null && CategoriaDrodown.SelectedId != -1)
        {
            ProductoIngresado.IdCategoria = CategoriaDrodown.SelectedId;
        }
        if (SubcategoriaDropdown.SelectedId != null && SubcategoriaDropdown.SelectedId != -1)
        {
            ProductoIngresado.IdSubcategoria = SubcategoriaDropdown.SelectedId;
        }

        // Each validation builds a fresh list. Inputs are trimmed and blanks skipped in order, so
        // ["A ", "", " B", ""] becomes ["A", "B"] and gaps between inputs close up.
        OEMList = new List<string>();

        foreach (TMP_InputField item in OEMs)
        {
            string oemText = item.text.Trim(); // Trim to remove leading/trailing whitespaces
            if (!string.IsNullOrEmpty(oemText))
            {
                OEMList.Add(oemText);
            }
        }
        ProductoIngresado.Oems = OEMList;

        // Part numbers get the same trimming and compaction as the OEMs.
        NPartesList = new List<string>();

        foreach (TMP_InputField item in NPartes)
        {
            string oemText = item.text.Trim(); // Trim to remove leading/trailing whitespaces
            if (!string.IsNullOrEmpty(oemText))
            {
                NPartesList.Add(oemText);
            }
        }
        ProductoIngresado.NumerosParte = NPartesList;

        return state;
    }

    public void LimpiarFormulario()
    {
        foreach (Campo item in Campos) { item.LimpiarInput(); }
    }

    public void DesactivarBotones()
    {
        foreach (GameObject item in Botones) { item.SetActive(false); }
    }

    public void EnableDisableFields(bool _state)
    {
        foreach (Campo item in Campos)
        {
            item.SetInteractable(_state);
        }
    }

    #endregion

    #region Listas
    public void RecargarDropdowns()
    //Recarga todos los dropdowns menos sub, sub depende de una cat seleccionada por lo que se carga con el evento OnValueChanged
    {
        PopulateDropdownCategoria();
        PopulateDropdownMarca();
        PopulateDropdownOrigen();
    }

    /// <summary>
    /// Empties all four dropdowns, including subcategory, which is otherwise only refilled when a
    /// category is chosen.
    /// </summary>
    public void ClearDropdowns()
    {
        CategoriaDrodown.InitializeWithNoOptions();
        SubcategoriaDropdown.InitializeWithNoOptions();
        MarcaDropdown.InitializeWithNoOptions();
        OrigenDropdown.InitializeWithNoOptions();
    }

    /// <summary>
    /// Each option pairs the display name with the entity Id, which SelectById and SelectedId later
    /// use.
    /// </summary>
    public void PopulateDropdownOrigen()
    {
        List<DropdownOption> options = new List<DropdownOption>();

        foreach (Origen origen in DataManager.Instance.origenes)
        {
            DropdownOption newOption = new DropdownOption(origen.Nombre, origen.Id);
            options.Add(newOption);
        }
        // Asignar las opciones al dropdown
        OrigenDropdown.SetOptions(options);
    }

    public void PopulateDropdownMarca()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Marca marca in DataManager.Instance.marcas)
        {
            DropdownOption newOption = new DropdownOption(marca.Nombre, marca.Id);
            options.Add(newOption);
        }
        // Asignar las opciones al dropdown
        MarcaDropdown.SetOptions(options);
    }

    public void PopulateDropdownCategoria()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (Categoria categoria in DataManager.Instance.categorias)
        {
            DropdownOption newOption = new DropdownOption(categoria.Nombre, categoria.Id);
            options.Add(newOption);
        }
        // Asignar las opciones al dropdown
        CategoriaDrodown.SetOptions(options);
    }

    /// <summary>
    /// The selectedId argument is not used; PopulateDropdownSubcategoria reads
    /// CategoriaDrodown.SelectedId itself.
    /// </summary>
    private void OnCategoriaConSubcategoriasDropdownValueChanged(int? selectedId)
    {
        PopulateDropdownSubcategoria();
    }

    public void PopulateDropdownSubcategoria()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        // Expects the selected category Id to match a category in DataManager.Instance.categorias.
        // If none matches, Find returns null and reading Subcategorias throws.
        foreach (Subcategoria sub in DataManager.Instance.categorias.Find(p => p.Id == CategoriaDrodown.SelectedId).Subcategorias)
        {
            DropdownOption newOption = new DropdownOption(sub.Nombre, sub.Id);
            options.Add(newOption);
        }
        SubcategoriaDropdown.SetOptions(options);
    }
    #endregion

    /// <summary>
    /// ListarProveedores hides the waiting panel once the supplier Ids are available in
    /// DataManager.proveedoresProductoConsultados.
    /// </summary>
    public void SolicitarListaDeProveedoresPorProducto(int id)
    {
        ApiController.Instance.TraerProveedoresPorProducto(id);
        PanelCargaEsperaProveedores.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the supplier rows from the Ids stored in DataManager and numbers them from 1. An
    /// empty result shows a message instead of rows.
    /// </summary>
    public void ListarProveedores()
    {
        PanelCargaEsperaProveedores.SetActive(false);
        LimpiarLista(ProveedoresTransform);
        OutTextProveedores.text = "";
        ProveedoresDelProducto = DataManager.Instance.ObtenerProveedoresPorIds(DataManager.Instance.proveedoresProductoConsultados);
        if (ProveedoresDelProducto.Count == 0 || ProveedoresDelProducto == null)
        {
            OutTextProveedores.text = "No se encontraron proveedores registrados";
        }
        else
        {
            for (int i = 0; i < ProveedoresDelProducto.Count; i++)
            {
                Proveedor p = ProveedoresDelProducto[i];
                FilaProveedor filaInstanciada = Instantiate<FilaProveedor>(proveedorPrefab, ProveedoresTransform);
                int pos = i + 1;
                PopularDatosProveedor(pos, filaInstanciada, p);

                // Row i gets evenColor when i is even, so displayed row 1 (i = 0) is evenColor,
                // row 2 is oddColor, and so on.
                if (i % 2 == 0)
                {
                    filaInstanciada.Background.color = evenColor;
                }
                else
                {
                    filaInstanciada.Background.color = oddColor;
                }
            }
        }
    }

    /// <summary>
    /// Keeps child 0 and removes the rest. Destroy takes effect at the end of the frame, so
    /// childCount and the child indices do not shift while the loop runs.
    /// </summary>
    public void LimpiarLista(Transform content)
    {
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                Destroy(content.GetChild(i).gameObject);
            }
        }
    }
    private void PopularDatosProveedor(int pos, FilaProveedor f, Proveedor p)
    {
        f.Numero.text = pos.ToString();
        f.IdProveedor.text = p.Id.ToString();
        f.Rut.text = p.Empresa.rut_empresa;
        f.Nombre.text = p.Empresa.razon_social;
        f.CantidadProductos.text = p.IdProductosProveedor.Count.ToString();
        // Any value other than true shows Inactivo.
        f.Estado.text = p.Estado == true ? "Activo" : "Inactivo";
        f.SetId(p.Id);
    }

    /// <summary>
    /// Requires ProductoIngresado.Id, which only ModificarProducto sets. Id.Value throws
    /// InvalidOperationException when it is null.
    /// </summary>
    public void ImprimirFlejeConId()
    {
        ImprimirFleje.Raise(ProductoIngresado.Id.Value);
    }

}
