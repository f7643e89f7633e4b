/*
 * Drives a product catalogue screen. On enable it hides the sub-windows, raises a loading event
 * and sends API requests for discounts, categories, brands, measures, locations and the full
 * product list. ActualizarListaProductos then takes DataManager's product list into
 * ProductosRegistrados and draws it in pages of row prefabs under ColumnTransform. Searches narrow
 * ProductosRegistrados into ProductosActuales by code, free text, category and subcategory, using
 * a small wildcard syntax, and each search builds a fresh Paginacion before drawing page 1. Both
 * dropdowns list "Todas" first and then their list in order, so a dropdown index minus one maps
 * straight onto categorias or currentSubcategorias.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class ProductosHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    [SerializeField] public List<Categoria> categorias = new List<Categoria>();
    /// <summary>
    /// Subcategories of the selected category. It is empty when "Todas" is selected, and the
    /// subcategory clause of AplicarFiltros checks its Count before indexing it.
    /// </summary>
    private List<Subcategoria> currentSubcategorias = new List<Subcategoria>(); 

    public Color oddColor;
    public Color evenColor;

    public FilaProducto filaProducto;
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text OutConsultaText;
    //Busqueda
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;

    [Header("Ventanas")]
    [Space]
    [SerializeField] private GameObject[] Ventanas;
    public GameObject ProductosPanel;
    public GameObject ClasificacionesPanel;
    public GameObject ProveedoresPanel;

    //Paginacion
    [Header("Paginacion")]
    [Space]
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Replaced by InicializarPaginacion on each new result set and null until that first runs, so
    /// the page buttons depend on a list having been drawn or filtered first.
    /// </summary>
    private Paginacion paginacion;

    // Diccionarios y Listas
    private Dictionary<int, string> marcaNombres = new Dictionary<int, string>();
    private Dictionary<int, string> origenNombres = new Dictionary<int, string>();
    /// <summary>
    /// ProductosRegistrados holds the full list as received, and ProductosActuales is the view that
    /// paging draws from. After ActualizarListaProductos both refer to the same list object.
    /// AplicarFiltros and LimpiarFiltros replace ProductosActuales with a new list.
    /// </summary>
    private List<Producto> ProductosRegistrados = new List<Producto>();
    private List<Producto> ProductosActuales = new List<Producto>();

    public GameEventStringSO Modal;
    #region Pantalla activa

    /// <summary>
    /// Runs on every activation, so data is requested again each time the screen is shown.
    /// Listeners are added here and removed in OnDisable, so repeated enable and disable cycles
    /// don't stack duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        CerrarVentanas();
        DatosDeArranque();

        PopularDiccionariosMarcaOrigen();

        // Suscribir listeners de paginación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        ProductosPanel.SetActive(true);
    }

    private void OnDisable()
    {
        // Remover listeners de paginación
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    #endregion

    #region Busqueda
    /// <summary>
    /// Start runs once, after the first OnEnable, so both dropdowns hold only "Todas" until
    /// ActualizarDropdowns fills them. Only the category dropdown gets a change listener; the
    /// subcategory value is read directly when filtering.
    /// </summary>
    private void Start()
    {
        // Inicializar el dropdown de categorías
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(new List<string> { "Todas" });
        FiltroCategorias.value = 0;
        FiltroCategorias.onValueChanged.AddListener(value => OnCategoriaChanged());

        // Inicializar el dropdown de subcategorías
        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
        FiltroSubcategorias.value = 0;
    }
    private void Update()
    {
        // Either Enter key runs the search. The check happens every frame while the component is
        // enabled.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            AplicarFiltros();
        }
    }

    /// <summary>
    /// Rebuilds the category options as "Todas" followed by each category name in list order, which
    /// is the index mapping AplicarFiltros and OnCategoriaChanged rely on.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.categorias;
        List<string> opcionesCategorias = new List<string> { "Todas" };
        foreach (var categoria in categorias)
        {
            opcionesCategorias.Add(categoria.Nombre);
        }
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(opcionesCategorias);
        FiltroCategorias.value = 0;
        // Called directly so the subcategory dropdown is rebuilt even when the category value was
        // already 0 and no change event fires.
        OnCategoriaChanged();
    }

    public void OnCategoriaChanged()
    {
        if (FiltroCategorias.value == 0)
        {
            // Si se selecciona "Todas", limpiar el filtro de subcategorías y configurar currentSubcategorias como vacío
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;
            currentSubcategorias = new List<Subcategoria>();
        }
        else
        {
            // Actualizar las subcategorías según la categoría seleccionada
            var categoriaSeleccionada = categorias[FiltroCategorias.value - 1];
            // The subcategory list is taken by reference from the category, not copied.
            currentSubcategorias = categoriaSeleccionada.Subcategorias;

            List<string> opcionesSubcategorias = new List<string> { "Todas" };
            foreach (var subcategoria in currentSubcategorias)
            {
                opcionesSubcategorias.Add(subcategoria.Nombre);
            }

            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(opcionesSubcategorias);
            FiltroSubcategorias.value = 0;
        }
    }

    /// <summary>
    /// A product must pass all four clauses, and an empty text box or a dropdown at 0 turns its
    /// clause off. The code clause passes if any of the three codes matches. The general text is
    /// lowercased, although matching ignores case anyway. Results always restart at page 1, even
    /// when nothing matches.
    /// </summary>
    public void AplicarFiltros()
    {
        RespuestaConsulta("");
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim().ToLower();

        // The subcategory clause checks currentSubcategorias.Count, so a nonzero subcategory value
        // with no loaded list fails the product instead of indexing an empty list.
        ProductosActuales = ProductosRegistrados.Where(p =>
            (string.IsNullOrEmpty(codigoFiltro) ||
             FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) ||
             FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) ||
             FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro)) &&

            (string.IsNullOrEmpty(busquedaGeneral) || FiltrarBusquedaGeneral(p, busquedaGeneral)) &&

            (FiltroCategorias.value == 0 || (p.IdCategoria.HasValue && p.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id)) &&

            (FiltroSubcategorias.value == 0 || (p.IdSubcategoria.HasValue && currentSubcategorias.Count > 0 && p.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id))
        ).ToList();

        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }

    public void EjecutarBusqueda()
    {
        AplicarFiltros();
    }

    /// <summary>
    /// Setting the category value to 0 fires OnCategoriaChanged through the Start listener when the
    /// value actually changes, which resets the subcategory options. ProductosActuales becomes a
    /// separate copy of the full list, not the same object.
    /// </summary>
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;

        // Restablece la lista de productos actuales a la lista completa original
        ProductosActuales = new List<Producto>(ProductosRegistrados);

        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }

    // NUEVA FUNCIÓN PARA FILTRAR CAMPOS INDIVIDUALES
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        // A product with a missing code never matches a non-empty code filter.
        if (string.IsNullOrEmpty(campo)) return false;
        return MatchesWildcard(campo, filtro);
    }

    // FUNCIÓN PARA BUSQUEDA GENERAL
    private bool FiltrarBusquedaGeneral(Producto p, string filtro)
    {
        // Returns true on the first field that matches. It checks the short name, description and
        // measure, then the brand, origin, category and subcategory names looked up from their
        // IDs, then any OEM or part number. The subcategory lookup needs both IDs because a
        // subcategory is resolved within its category.
        return (!string.IsNullOrEmpty(p.NombreCorto) && MatchesWildcard(p.NombreCorto, filtro)) ||
               (!string.IsNullOrEmpty(p.DescripcionProducto) && MatchesWildcard(p.DescripcionProducto, filtro)) ||
               (!string.IsNullOrEmpty(p.Medida) && MatchesWildcard(p.Medida, filtro)) ||
               (p.IdMarca.HasValue && MatchesWildcard(GetMarcaById(p.IdMarca.Value), filtro)) ||  // Aquí se obtiene el nombre desde el ID
               (p.IdOrigen.HasValue && MatchesWildcard(DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value), filtro)) ||  // 🔥 Aquí se obtiene el nombre del origen
               (p.IdCategoria.HasValue && MatchesWildcard(GetCategoriaById(p.IdCategoria.Value), filtro)) ||
               (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue &&
                MatchesWildcard(GetSubcategoriaById(p.IdCategoria.Value, p.IdSubcategoria.Value), filtro)) ||
               (p.Oems != null && p.Oems.Any(oem => MatchesWildcard(oem, filtro))) ||
               (p.NumerosParte != null && p.NumerosParte.Any(np => MatchesWildcard(np, filtro)));
    }

    /// <summary>
    /// Matching is case-insensitive, and regex special characters are escaped, so only * acts as a
    /// wildcard. "abc" finds abc anywhere, "abc*" needs it at the start, "*abc" needs it at the
    /// end, "*abc*" finds it anywhere, and "a*c" matches a, then any text, then c.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        // An empty input or an empty pattern never matches.
        if (string.IsNullOrEmpty(input) || string.IsNullOrEmpty(pattern)) return false;

        // A pattern wrapped in double quotes must match the whole input. For example, quoted ab*
        // becomes ^ab.*$, so abc matches but xabc does not.
        if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            // Extraer el contenido dentro de las comillas
            string word = pattern.Substring(1, pattern.Length - 2);
            // Convertir la palabra a una expresión regular para búsqueda de coincidencia exacta
            string regexPatternExact = "^" + Regex.Escape(word).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, regexPatternExact, RegexOptions.IgnoreCase);
        }

        pattern = pattern.Trim();
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");

        // Si hay un comodín en medio del patrón sin ser al inicio o al final, convertir a expresión regular
        if (!startsWithWildcard && !endsWithWildcard && pattern.Contains("*"))
        {
            // Escape turns * into \*, which is then replaced by .*, so each inner star spans any
            // text.
            string regexPattern = ".*" + Regex.Escape(pattern).Replace("\\*", ".*") + ".*";
            return Regex.IsMatch(input, regexPattern, RegexOptions.IgnoreCase);
        }

        string patternToCompare = pattern;
        // A lone "*" becomes empty after the first cut. The length check then skips the second
        // cut, and the final pattern .*.* matches any non-empty input.
        if (startsWithWildcard) patternToCompare = patternToCompare.Substring(1);
        if (endsWithWildcard && patternToCompare.Length > 0) patternToCompare = patternToCompare.Substring(0, patternToCompare.Length - 1);

        string escapedPattern = Regex.Escape(patternToCompare);
        string final;

        // The last branch, with no star at all, is a plain substring search.
        if (startsWithWildcard && !endsWithWildcard)
            final = ".*" + escapedPattern + "$";
        else if (!startsWithWildcard && endsWithWildcard)
            final = "^" + escapedPattern + ".*";
        else if (startsWithWildcard && endsWithWildcard)
            final = ".*" + escapedPattern + ".*";
        else
            final = ".*" + Regex.Escape(pattern) + ".*";

        return Regex.IsMatch(input, final, RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Fills the ID-to-name maps from DataManager's current brand and origin lists. On a duplicate
    /// ID the first name is kept.
    /// </summary>
    private void PopularDiccionariosMarcaOrigen()
    {
        marcaNombres.Clear();
        origenNombres.Clear();

        foreach (var marca in DataManager.Instance.marcas)
        {
            if (!marcaNombres.ContainsKey(marca.Id))
                marcaNombres.Add(marca.Id, marca.Nombre);
        }

        foreach (var origen in DataManager.Instance.origenes)
        {
            if (!origenNombres.ContainsKey(origen.Id))
                origenNombres.Add(origen.Id, origen.Nombre);
        }
    }
    #endregion

    #region Paginacion
    /// <summary>
    /// Always starts at page 1 and shows the total count, including when total is 0.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    #endregion
    #region API
    /// <summary>
    /// The discount requests dereference DataManager.Instance.sucursalActual, so a branch must be
    /// set before this screen is enabled.
    /// </summary>
    public void DatosDeArranque()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerDescuentosProductosPorSucursal(DataManager.Instance.sucursalActual.id);
        ApiController.Instance.ObtenerDescuentosServiciosPorSucursal(DataManager.Instance.sucursalActual.id);
        ApiController.Instance.ListarCategorias();
        ApiController.Instance.ListarMarcas();
        ApiController.Instance.ListarMedidas();
        ApiController.Instance.ListarUbicaciones();
        SolicitarListaProductos();
    }

    /// <summary>
    /// Keeps child 0 of ColumnTransform and destroys the rest. Destroy is deferred to the end of
    /// the frame, so childCount stays the same during the loop and every row after the first is
    /// reached.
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

    public void CerrarVentanas()
    {
        foreach (var ventana in Ventanas)
        {
            ventana.SetActive(false);
        }

    }
    public void SolicitarListaProductos()
    {
        ApiController.Instance.ListarTodosLosProductos();
    }
    /// <summary>
    /// Takes DataManager's list as it is, without applying the current filter inputs, and draws its
    /// first page.
    /// </summary>
    public void ActualizarListaProductos()
    {
        ProductosRegistrados = DataManager.Instance.productos;
        ProductosActuales = ProductosRegistrados;
        ListarProductos();
    }
    /// <summary>
    /// Shows a list supplied by the caller directly, bypassing the filters.
    /// </summary>
    public void ListaResultado(List<Producto> list)
    {
        ProductosActuales = list;
        ListarProductos();
    }

    public void ListarProductos()
    {
        LimpiarLista();
        // On an empty list paginacion is left as it was, and only the message is shown.
        if (ProductosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        InicializarPaginacion(ProductosActuales.Count);
        ActualizarPagina();
    }
    #endregion
    #region Paginación - Actualización de Página
    /// <summary>
    /// Redraws only the rows of the current page. The previous and next buttons are disabled on the
    /// first and last page.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarLista();
        RespuestaConsulta("");
        if (ProductosActuales.Count == 0)
        {
            RespuestaConsulta("0 Productos encontrados.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        // Clamps the end index to the list size so a short last page doesn't index past the end.
        fin = Mathf.Min(fin, ProductosActuales.Count);

        for (int i = inicio; i < fin; i++)
        {
            Producto producto = ProductosActuales[i];
            var instantiateQ = Instantiate(filaProducto, ColumnTransform);
            // Row numbers follow the position in the whole filtered list, not the position within
            // the page.
            int pos = i + 1;
            PopularDatosProducto(pos, instantiateQ, producto);
            // Colour alternation uses the overall index, so it stays consistent across pages.
            instantiateQ.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }

    /// <summary>
    /// Moves the page in paginacion and then redraws; paginacion must already exist.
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
        paginaActualText.text = $"{paginacion.PaginaActual}";
        TotalPaginasText.text = $"{paginacion.TotalPaginas}";
    }
    #endregion
    #region Populares
    /// <summary>
    /// Missing text fields show a placeholder. The modification date is shown as day-month-year,
    /// and OEMs and part numbers are joined with "; ".
    /// </summary>
    private void PopularDatosProducto(int pos, FilaProducto f, Producto p)
    {
        f.Numero.text = pos.ToString();
        f.CodInterno.text = p.CodigoInterno ?? "No ingresado";
        f.CodRef.text = p.CodigoReferencia ?? "No ingresado";
        f.CodProveedor.text = p.CodigoProveedor ?? "No ingresado";
        f.Nombre.text = p.NombreCorto ?? "No ingresado";
        f.Descripcion.text = p.DescripcionProducto ?? "No ingresada";
        f.Medida.text = p.Medida ?? "No ingresada";
        f.FechaModificacion.text = p.FechaModificacion.ToString("dd-MM-yyyy");
        f.OEMs.text = (p.Oems != null && p.Oems.Count > 0) ? string.Join("; ", p.Oems) : "No ingresado";
        f.NPartes.text = (p.NumerosParte != null && p.NumerosParte.Count > 0) ? string.Join("; ", p.NumerosParte) : "No ingresado";
        f.Marca.text = (p.IdMarca != null) ? GetMarcaById(p.IdMarca.Value) : "No ingresada";
        f.Origen.text = (p.IdOrigen != null) ? DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value) : "No ingresado";
        f.SetId(p.Id);
    }

    public string GetMarcaById(int id)
    {
        return DataManager.Instance.GetMarca(id);
    }

    public string GetCategoriaById(int id)
    {
        return DataManager.Instance.GetCategoria(id);
    }

    public string GetSubcategoriaById(int id, int idSubcat)
    {
        return DataManager.Instance.GetSubcategoria(id, idSubcat);
    }
    #endregion

    /// <summary>
    /// Logs the message and shows it; an empty string clears the status text.
    /// </summary>
    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }
}
