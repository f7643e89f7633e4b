/*
 * Shows the current branch's sale products as a paged list of rows, narrowed by code, free-text,
 * category and subcategory filters. Enabling the component requests the products through the API
 * controller, wires the paging buttons and fills the category dropdown from the data manager.
 * ActualizarListaProductos later reads the loaded list from the data manager into
 * productosRegistrados. Every filter pass rebuilds productosActuales from productosRegistrados,
 * resets paging and redraws one page, and paging only moves within productosActuales. Dropdown
 * index 0 is always "Todas", so a selected index i refers to element i - 1 of categorias or
 * currentSubcategorias, and these lists must stay in step with the dropdown options.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class POSProductosHandler : MonoBehaviour
{
    /// <summary>
    /// Raised just before each product request is sent.
    /// </summary>
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Row background colours: evenColor goes to rows whose index in productosActuales is even, and
    /// oddColor to the odd ones.
    /// </summary>
    public Color oddColor;
    public Color evenColor;
    /// <summary>
    /// Row prefab cloned under ProductosTransform for each product on the current page.
    /// </summary>
    public FilaProductoVenta filaProducto;

    [SerializeField]
    public List<Categoria> categorias = new List<Categoria>();
    /// <summary>
    /// Subcategories of the selected category, in the same order as the subcategory dropdown after
    /// "Todas"; it is empty while "Todas" is selected as category.
    /// </summary>
    private List<Subcategoria> currentSubcategorias = new List<Subcategoria>();

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;
    /// <summary>
    /// Row container whose first child is kept when rows are cleared; product rows are added after
    /// it.
    /// </summary>
    public Transform ProductosTransform;

    [Header("Paginacion Productos")]
    [Space]
    [SerializeField]
    private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    [Header("Campos de Busqueda")]
    [Space]
    private List<ProductoResultado> productosActuales = new List<ProductoResultado>();
    /// <summary>
    /// Full product set from the data manager, the source that every filter pass starts from.
    /// </summary>
    private List<ProductoResultado> productosRegistrados = new List<ProductoResultado>();
    private DescuentoActivoProductoViewModel DescuentoSeleccioando = new DescuentoActivoProductoViewModel();
    public GameEventStringSO Modal;

    #region UnityEvents
    /// <summary>
    /// Requests products first, then wires the buttons and the category listener, and finally
    /// rebuilds the dropdowns, which also runs one filter pass over whatever productosRegistrados
    /// holds at that moment.
    /// </summary>
    private void OnEnable()
    {
        SolicitarListaProductos();
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        FiltroCategorias.onValueChanged.AddListener((value) =>
        {
            OnCategoriaChanged();
        });
        ActualizarDropdowns();
    }

    /// <summary>
    /// Unhooks the paging buttons so that enabling the component again does not add a second
    /// listener to each.
    /// </summary>
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Rebuilds the category options as "Todas" followed by each category name, selects "Todas" and
    /// calls OnCategoriaChanged directly, so the subcategory list and the filter pass are refreshed
    /// even when the dropdown was already at index 0.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.categorias;
        var categoryOptions = new List<string> { "Todas" };
        foreach (var category in categorias)
        {
            categoryOptions.Add(category.Nombre);
        }
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(categoryOptions);
        FiltroCategorias.value = 0;
        OnCategoriaChanged();
    }

    public void OnCategoriaChanged()
    {
        // Index 0 means no category is chosen: the subcategory dropdown keeps only "Todas" and
        // currentSubcategorias is emptied, so no stale subcategory can be indexed.
        if (FiltroCategorias.value == 0)
        {
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;
            currentSubcategorias = new List<Subcategoria>();
        }
        else
        {
            // Subtracting one skips the "Todas" entry; for example, index 3 selects categorias[2].
            var selectedCategory = categorias[FiltroCategorias.value - 1];
            currentSubcategorias = selectedCategory.Subcategorias;

            var subcategoryOptions = new List<string> { "Todas" };
            foreach (var sub in currentSubcategorias)
            {
                subcategoryOptions.Add(sub.Nombre);
            }
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(subcategoryOptions);
            FiltroSubcategorias.value = 0;
        }
        AplicarFiltros();
    }

    /// <summary>
    /// Builds productosActuales from the full product set by checking, in order, the code filter,
    /// the free text, the category and the subcategory; a product is dropped at the first check it
    /// fails. The result always starts over at page 1.
    /// </summary>
    public void AplicarFiltros()
    {
        string codigoFiltro = searchCodigo.text.Trim();
        // Lowercasing does not change the outcome, since MatchesWildcard ignores case; the code
        // filter is used as typed.
        string busquedaGeneral = searchInputField.text.Trim().ToLower();
        productosActuales = productosRegistrados.Where(p =>
        {
            // An empty code filter passes every product; otherwise the internal, supplier or
            // reference code must match it.
            bool pasaCodigo = string.IsNullOrEmpty(codigoFiltro) ||
                              FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) ||
                              FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) ||
                              FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro);
            if (!pasaCodigo) return false;
            bool pasaBusquedaGeneral = string.IsNullOrEmpty(busquedaGeneral) || FiltrarBusquedaGeneral(p, busquedaGeneral);
            if (!pasaBusquedaGeneral) return false;
            // Compares the product's category id with the chosen category, skipping the "Todas"
            // slot; a product with no category fails whenever a category is chosen.
            bool pasaCategoria = (FiltroCategorias.value == 0) ||
                                 (p.IdCategoria != null &&
                                  p.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id);
            if (!pasaCategoria) return false;
            // The Count check keeps the lookup from indexing an empty currentSubcategorias when
            // the subcategory index is not zero.
            bool pasaSubcategoria = (FiltroSubcategorias.value == 0) ||
                                    (p.IdSubcategoria != null &&
                                     currentSubcategorias.Count > 0 &&
                                     p.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id);
            return pasaSubcategoria;
        }).ToList();
        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// Clears both inputs before the dropdowns, so if resetting the category fires
    /// OnCategoriaChanged, that filter pass already sees empty text; the list is then replaced by a
    /// copy of the full set from page 1.
    /// </summary>
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;
        productosActuales = new List<ProductoResultado>(productosRegistrados);
        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// A missing code never matches, so the regex never runs on a null or empty field.
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        if (string.IsNullOrEmpty(campo)) return false;
        return MatchesWildcard(campo, filtro);
    }

    /// <summary>
    /// Returns true at the first field that matches: short name, description and measure; then the
    /// brand, origin, category and subcategory names looked up by id in the data manager; then any
    /// OEM or part number.
    /// </summary>
    private bool FiltrarBusquedaGeneral(ProductoResultado p, string filtro)
    {
        if (!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro)) return true;
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro)) return true;
        if (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro)) return true;
        if (p.IdMarca != null && MatchesWildcard(DataManager.Instance.GetMarca(p.IdMarca.Value), filtro)) return true;
        if (p.IdOrigen != null && MatchesWildcard(DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value), filtro)) return true;
        if (p.IdCategoria != null && MatchesWildcard(DataManager.Instance.GetCategoria(p.IdCategoria.Value), filtro)) return true;
        if (p.IdSubcategoria != null && p.IdCategoria != null &&
            MatchesWildcard(DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value), filtro)) return true;
        if (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro))) return true;
        if (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro))) return true;
        return false;
    }

    private bool EsCoincidenciaExacta(ProductoResultado p, string filtro)
    {
        if (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (!string.IsNullOrEmpty(p.Medida) && p.Medida.Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdMarca != null && DataManager.Instance.GetMarca(p.IdMarca.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdOrigen != null && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdCategoria != null && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.IdSubcategoria != null && p.IdCategoria != null && DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) return true;
        if (p.Oems != null && p.Oems.Any(oem => oem.Equals(filtro, StringComparison.OrdinalIgnoreCase))) return true;
        if (p.NumerosParte != null && p.NumerosParte.Any(np => np.Equals(filtro, StringComparison.OrdinalIgnoreCase))) return true;
        return false;
    }

    /// <summary>
    /// Matches case-insensitively, with * as the wildcard. A pattern wrapped in double quotes must
    /// match the whole input. Otherwise the pattern is trimmed, and a pattern with no * matches
    /// anywhere in the input, so abc becomes .*abc.*.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            string exact = pattern.Substring(1, pattern.Length - 2);
            // Regex.Escape turns * into \*, so replacing that escape with .* makes only the star a
            // wildcard and keeps every other character literal; for example, a quoted a*c becomes
            // ^a.*c$.
            string exactRegex = "^" + Regex.Escape(exact).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, exactRegex, RegexOptions.IgnoreCase);
        }

        pattern = pattern.Trim();
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");

        // Stars only in the middle: a*c becomes .*a.*c.*, which matches a followed later by c
        // anywhere in the input.
        if (!startsWithWildcard && !endsWithWildcard && pattern.Contains("*"))
        {
            string regexBoth = ".*" + Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return Regex.IsMatch(input, regexBoth, RegexOptions.IgnoreCase);
        }

        // Only one leading and one trailing star are stripped, and any star left in inner is
        // escaped and matched literally, so *a*c becomes .*a\*c$.
        string inner = pattern;
        if (startsWithWildcard) inner = inner.Substring(1);
        if (endsWithWildcard && inner.Length > 0) inner = inner.Substring(0, inner.Length - 1);
        string escapedInner = Regex.Escape(inner);

        string regexPattern;
        // A leading star anchors the end (*abc becomes .*abc$), a trailing star anchors the start
        // (abc* becomes ^abc.*), and both together give a match anywhere. A lone * leaves inner
        // empty and matches every input.
        if (startsWithWildcard && !endsWithWildcard)
            regexPattern = ".*" + escapedInner + "$";
        else if (!startsWithWildcard && endsWithWildcard)
            regexPattern = "^" + escapedInner + ".*";
        else if (startsWithWildcard && endsWithWildcard)
            regexPattern = ".*" + escapedInner + ".*";
        else
            regexPattern = ".*" + Regex.Escape(pattern) + ".*";

        return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Pressing either Enter key reruns the filters, whichever control has focus.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }
    }
    #endregion UnityEvents

    #region Metodos
    /// <summary>
    /// Destroys every child except the first. Destroy takes effect at the end of the frame, so
    /// childCount does not shrink during the loop and each index still reaches the next old row.
    /// </summary>
    public void LimpiarListaProductos()
    {
        if (ProductosTransform.childCount > 1)
        {
            for (int i = 1; i < ProductosTransform.childCount; i++)
            {
                Destroy(ProductosTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Raises the load event, then asks the API controller for the current branch's products;
    /// ActualizarListaProductos reads the result from the data manager.
    /// </summary>
    public void SolicitarListaProductos()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarProductosNegocio(DataManager.Instance.sucursalActual.id);
    }

    public void ActualizarListaProductos()
    {
        // Both fields point at the data manager's list; filters assign new lists instead of
        // changing this one, so the shared list is left as it is.
        productosRegistrados = DataManager.Instance.productosVenta;
        productosActuales = productosRegistrados;
        ListarProductos();
    }

    /// <summary>
    /// Shows a supplied list without changing productosRegistrados, so the next filter pass or
    /// LimpiarFiltros starts again from the full set.
    /// </summary>
    public void ListaResultado(List<ProductoResultado> list)
    {
        productosActuales = list;
        ListarProductos();
    }

    public void ListarProductos()
    {
        LimpiarListaProductos();
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }
        InicializarPaginacion(productosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// Rebuilds paging from scratch for each new result set, passing 1 as the page, and shows the
    /// total count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Redraws the visible page: clears the old rows, sets the paging buttons' state, then adds one
    /// row for each index from the start index up to the clamped end index.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaProductos();
        if (productosActuales.Count == 0)
        {
            RespuestaConsulta("No hay productos disponibles.");
            return;
        }
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        // Clamps the end index to the list size; for example, with 23 products and an end index of
        // 30, the last page stops at 23.
        fin = Mathf.Min(fin, productosActuales.Count);
        for (int i = inicio; i < fin; i++)
        {
            var p = productosActuales[i];
            FilaProductoVenta instancia = Instantiate(filaProducto, ProductosTransform);
            // Row numbers count across pages, so with a start index of 10 the first row shows 11.
            int numero = i + 1;
            PopularDatosProducto(numero, instancia, p);
            // The colour follows the index in productosActuales rather than the position on
            // screen, so the stripe pattern carries on across pages.
            if (i % 2 == 0)
            {
                instancia.Background.color = evenColor;
            }
            else
            {
                instancia.Background.color = oddColor;
            }
        }
        ActualizarTextoPaginacion();
    }

    /// <summary>
    /// Moves the paging state first and then redraws, so the button states match the new page.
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

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Fills one row. Missing texts show a placeholder, stock shows N/A and StockAmount becomes 0
    /// when TotalStock is null, and the stock location id is set only when present.
    /// </summary>
    private void PopularDatosProducto(int pos, FilaProductoVenta f, ProductoResultado p)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno ?? "Valor no ingresado";
        f.CodProveedor.text = p.CodigoProveedor ?? "Valor no ingresado";
        f.Descripcion.text = p.DescripcionProducto ?? "Valor no ingresado";
        f.Medida.text = p.Medida ?? "Valor no ingresado";
        f.Stock.text = p.TotalStock != null ? p.TotalStock.Value.ToString() : "N/A";
        f.Ubicacion.text = p.NombreUbicacion ?? "N/A";
        // N0 rounds to no decimals and es-ES groups thousands with dots; for example, 12345
        // becomes 12.345.
        f.Precio.text = p.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.StockAmount = p.TotalStock.GetValueOrDefault();
        if (p.IdUbicacionStock != null)
        {
            f.SetIdUbicacionStock((int)p.IdUbicacionStock);
        }
        f.SetId(p.Id);
    }

    /// <summary>
    /// Only writes the message to the Unity console.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }
    #endregion Metodos
}
