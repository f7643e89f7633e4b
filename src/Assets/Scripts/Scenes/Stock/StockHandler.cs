/*
 * Shows stock records as a paged table of row prefabs, with filters. SoliciartStock raises the
 * loading event and asks the API for the latest stock. ActualizarStock then copies the data
 * manager's stock into a master list and a working copy, refreshes the location handler and lists
 * the table from page one. AplicarFiltros rebuilds the working list from the master list by code,
 * free text, category and subcategory, and LimpiarFiltrosDeBusqueda restores the full list. In
 * both dropdowns option 0 is "Todas", so option k maps to element k-1 of categorias or
 * currentSubcategorias, and those lists must stay in step with the options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StockHandler : MonoBehaviour
{
    /// <summary>
    /// Raised at the start of every stock request, before the API call.
    /// </summary>
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Rows per page, passed to each new Paginacion.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;

    /// <summary>
    /// Assigned the data manager's list object itself, not a copy; filtering reads from it and
    /// never changes it.
    /// </summary>
    public List<Stock> stockRegistrado = new List<Stock>();
    /// <summary>
    /// The list that is actually paged and drawn: either a copy of stockRegistrado or the subset
    /// kept by AplicarFiltros.
    /// </summary>
    public List<Stock> stockActual = new List<Stock>();

    /// <summary>
    /// Stripes follow the index in the whole list, not the position on the page, so the pattern
    /// carries on across pages.
    /// </summary>
    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Row prefab; one instance is created for each stock item on the current page, parented under
    /// ColumnTransform.
    /// </summary>
    public FilaStock filaStock;
    /// <summary>
    /// LimpiarLista never destroys its first child; new rows are added after it.
    /// </summary>
    public Transform ColumnTransform;
    [SerializeField]
    private TMP_Text OutConsultaText;


    [Header("Paginación")]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Created by InicializarPaginacion and null until a non-empty list is first listed;
    /// ActualizarPagina and the page buttons read it.
    /// </summary>
    private Paginacion paginacion;

    public UbicacionesHandler ubicacionesHandler;
    [Header("Inputs de Búsqueda")]
    public TMP_Dropdown FiltroCategorias;
    public TMP_Dropdown FiltroSubcategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;

    /// <summary>
    /// Set to the data manager's category list in ActualizarDropdowns; element k backs category
    /// option k+1.
    /// </summary>
    [SerializeField] public List<Categoria> categorias = new List<Categoria>();
    /// <summary>
    /// Subcategories of the selected category, with element k backing subcategory option k+1; empty
    /// while "Todas" is chosen.
    /// </summary>
    List<Subcategoria> currentSubcategorias = new List<Subcategoria>();

    private void Start()
    {
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(new List<string> { "Todas" });
        FiltroCategorias.value = 0; // "Todas"
       // A change of category refills the subcategory dropdown; the table is not filtered again
       // until AplicarFiltros runs.
       FiltroCategorias.onValueChanged.AddListener(value => OnCategoriaChanged());

        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
        FiltroSubcategorias.value = 0; // "Todas"
        ActualizarDropdowns(); // Start corre después del primer OnEnable: vuelve a poner las categorías que acaba de borrar
    }

    /// <summary>
    /// Each enable requests fresh stock and rebuilds the dropdowns. The button handlers added here
    /// are removed in OnDisable, so repeated enable cycles do not stack them.
    /// </summary>
    private void OnEnable()
    {
        SoliciartStock();

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        ActualizarDropdowns();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    
    /// <summary>
    /// This only starts loading; the table is redrawn later, when ActualizarStock reads the results
    /// from the data manager.
    /// </summary>
    public void SoliciartStock()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.TraerTodosLosUltimosStock();

    }

    /// <summary>
    /// Drops any earlier filter result, because the working list becomes a full copy, even though
    /// the filter inputs keep their contents. The location handler is updated before the table is
    /// rebuilt at page one.
    /// </summary>
    public void ActualizarStock()
    {

        stockRegistrado = DataManager.Instance.stockProductos;
        stockActual = new List<Stock>(stockRegistrado);
        ubicacionesHandler.ActualizarStock();
        ListarStock();

    }

    public void ListarStock()
    {
        // Old rows are cleared first, so an empty result shows only the message.
        LimpiarLista();

        // Mostrar mensaje inmediatamente si no hay resultados
        if (stockActual.Count == 0)
        {
            RespuestaConsulta("0 Stock encontrados.");
            return; // Usamos return aquí también para evitar que se ejecute InicializarPaginacion si no hay resultados
        }

        // Inicializa la paginación con el total de elementos que realmente se van a mostrar (stockActual.Count)
        InicializarPaginacion(stockActual.Count);
        // Llama a ActualizarPagina para mostrar los primeros elementos de la lista filtrada
        ActualizarPagina();
    }

    /// <summary>
    /// A new Paginacion is made on every call, so each listing or filtering goes back to page 1.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }
    /// <summary>
    /// Draws the rows of the current page and updates the buttons and page labels; paginacion must
    /// already exist.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarLista();

        // Solo se muestra el mensaje si no hay resultados
        if (stockActual.Count == 0)
        {
            RespuestaConsulta("0 Stock encontrado.");
            return;
        }

        // Previous is disabled on the first page and Next on the last.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        // The list length caps this, so a short last page stays in range: with 23 items and an end
        // index of 30, fin is 23.
        int fin = Mathf.Min(paginacion.ObtenerIndiceFinal(), stockActual.Count);

        Debug.Log("Listar Stock");

        for (int i = inicio; i < fin; i++)
        {
            Stock s = stockActual[i];
            FilaStock fila = Instantiate(filaStock, ColumnTransform);

            // Numbering is 1-based across the whole list: index 10, the first row of the second
            // page of 10, shows as 11.
            int pos = i + 1;
            PopulateDatosStock(pos, fila, s);

            fila.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }

        ActualizarTextoPaginacion();
    }



    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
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

    /// <summary>
    /// Starts at 1 so child 0 stays. Destroy only takes effect at the end of the frame, so
    /// childCount does not shrink while this loop runs.
    /// </summary>
    private void LimpiarLista()
    {
        for (int i = 1; i < ColumnTransform.childCount; i++)
        {
            Destroy(ColumnTransform.GetChild(i).gameObject);
        }
    }

    //Populate objects con datos para mostrar
    private void PopulateDatosStock(int pos, FilaStock f, Stock s)
    {
        // The plaza, branch, location, description and internal code are looked up in the data
        // manager by the record's ids.
        f.SetId(s.Id);
        f.Numero.text = pos.ToString();
        f.Plaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(s.IdSucursal);
        f.Sucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(s.IdSucursal);
        f.NombreUbicacion.text = DataManager.Instance.ObtenerNombreUbicacionPorId(s.IdUbicacionStock);
        f.DescripcionProducto.text = DataManager.Instance.ObtenerDescripcionFacturaProductoPorId(s.IdProducto).ToString();
        f.CodIntProducto.text = DataManager.Instance.ObtenerCodigoInternoProductoPorId(s.IdProducto);
        f.Cantidad.text = s.Cantidad.ToString();
        f.CantidadCritica.text = s.StockCritico.ToString();
        f.FechaModificacion.text = s.FechaModificacion.ToString();
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
    }

    public void AplicarFiltros()
    {
        // The code is trimmed but not lowercased; the comparisons it feeds ignore case anyway.
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim().ToLower();

        // A record is kept only if its product is found in the data manager, so records without a
        // product are dropped even when every filter is empty.
        stockActual = stockRegistrado.Where(s =>
        {
            // Linear search through all products for each stock record.
            var p = DataManager.Instance.productos.FirstOrDefault(prod => prod.Id == s.IdProducto);
            if (p == null) return false;

            // An empty code matches everything; otherwise the internal, supplier or reference code
            // must match under FiltrarPorCriterio.
            bool matchesCodigo = string.IsNullOrEmpty(codigoFiltro) ||
                                 FiltrarPorCriterio(p.CodigoInterno, codigoFiltro) ||
                                 FiltrarPorCriterio(p.CodigoProveedor, codigoFiltro) ||
                                 FiltrarPorCriterio(p.CodigoReferencia, codigoFiltro);

            // An empty search text matches everything; otherwise FiltrarBusquedaGeneral decides.
            bool matchesBusqueda = string.IsNullOrEmpty(busquedaGeneral) || FiltrarBusquedaGeneral(p, busquedaGeneral);

            // Filtro por categoría
            bool matchesCategoria = FiltroCategorias.value == 0 || // 0 = "Todas"
                                    (p.IdCategoria.HasValue &&
                                    p.IdCategoria.Value == categorias[FiltroCategorias.value - 1].Id);

            // Filtro por subcategoría
            bool matchesSubcategoria = FiltroSubcategorias.value == 0 || // 0 = "Todas"
                                        (p.IdSubcategoria.HasValue &&
                                        currentSubcategorias.Count > 0 &&
                                        p.IdSubcategoria.Value == currentSubcategorias[FiltroSubcategorias.value - 1].Id);

            // Category option k compares against categorias[k-1].Id, so option 2 uses
            // categorias[1], and subcategory option k compares against currentSubcategorias[k-1].
            // The Count check stops that indexing when the list is empty, and products lacking the
            // ids fail any chosen category or subcategory.
            return matchesCodigo && matchesBusqueda && matchesCategoria && matchesSubcategoria;
        }).ToList();

        ListarStock();
    }

    /// <summary>
    /// After the reset both dropdowns read "Todas", so a later AplicarFiltros with empty fields
    /// keeps every record whose product exists.
    /// </summary>
    public void LimpiarFiltrosDeBusqueda()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;

        FiltroCategorias.value = 0;
        FiltroSubcategorias.value = 0;

        // Restaurar lista original
        stockActual = new List<Stock>(stockRegistrado);
        ListarStock();
    }

    /// <summary>
    /// A trailing "*" asks for a whole-field match, and otherwise any substring matches, both
    /// ignoring case: "AB1" matches "xab12", while "AB1*" matches only "ab1". TrimEnd strips every
    /// trailing "*", so "AB1**" acts like "AB1*".
    /// </summary>
    private bool FiltrarPorCriterio(string campo, string filtro)
    {
        // A null field never matches.
        if (campo == null) return false;

        if (!filtro.EndsWith("*"))
        {
            return campo.Contains(filtro, StringComparison.OrdinalIgnoreCase);
        }
        else
        {
            return campo.Equals(filtro.TrimEnd('*'), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The filter arrives already lowercased and trimmed.
    /// </summary>
    private bool FiltrarBusquedaGeneral(Producto p, string filtro)
    {
        // A substring match on NombreCorto, DescripcionProducto, Medida, the brand, origin,
        // category or subcategory name, or any OEM or part number; the subcategory lookup needs
        // both the category and subcategory ids.
        bool coincideParcial =
            (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.Medida) && p.Medida.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdMarca.HasValue && DataManager.Instance.GetMarca(p.IdMarca.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue &&
             DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.Oems != null && p.Oems.Any(oem => oem.Contains(filtro, StringComparison.OrdinalIgnoreCase))) ||
            (p.NumerosParte != null && p.NumerosParte.Any(np => np.Contains(filtro, StringComparison.OrdinalIgnoreCase)));

        // A trailing "*" discards the substring result and checks the same fields for an exact
        // match, with the asterisks removed.
        if (!filtro.EndsWith("*"))
        {
            return coincideParcial; // Coincidencia parcial
        }

        // Coincidencia exacta si termina en *
        return EsCoincidenciaExacta(p, filtro.TrimEnd('*'));
    }

    /// <summary>
    /// Uses the same fields as the substring search, but each must equal the filter entirely,
    /// ignoring case: "filtro" matches "FILTRO" but not "Filtros".
    /// </summary>
    private bool EsCoincidenciaExacta(Producto p, string filtro)
    {
        return
            (!string.IsNullOrEmpty(p.NombreCorto) && p.NombreCorto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.DescripcionProducto) && p.DescripcionProducto.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrEmpty(p.Medida) && p.Medida.Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdMarca.HasValue && DataManager.Instance.GetMarca(p.IdMarca.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdOrigen.HasValue && DataManager.Instance.GetNombreOrigenById(p.IdOrigen.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdCategoria.HasValue && DataManager.Instance.GetCategoria(p.IdCategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.IdSubcategoria.HasValue && p.IdCategoria.HasValue &&
             DataManager.Instance.GetSubcategoria(p.IdCategoria.Value, p.IdSubcategoria.Value).Equals(filtro, StringComparison.OrdinalIgnoreCase)) ||
            (p.Oems != null && p.Oems.Any(oem => oem.Equals(filtro, StringComparison.OrdinalIgnoreCase))) ||
            (p.NumerosParte != null && p.NumerosParte.Any(np => np.Equals(filtro, StringComparison.OrdinalIgnoreCase)));
    }

    //* -Filtados Cat-SubCat
    public void ActualizarDropdowns()
    {
        // Rebuilds the category options as "Todas" followed by each name in categorias order,
        // keeping option k+1 aligned with categorias[k].
        categorias = DataManager.Instance.categorias;
        List<string> opcionesCategorias = new List<string> { "Todas" };
        foreach (var categoria in categorias)
            opcionesCategorias.Add(categoria.Nombre);

        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(opcionesCategorias);
        FiltroCategorias.value = 0; // "Todas"
        // Called directly, so the subcategory list is reset to match the category reset whether or
        // not the value change raised an event.
        OnCategoriaChanged(); // Actualizar subcategorías al inicio
    }

    /// <summary>
    /// Keeps the subcategory dropdown and currentSubcategorias in step with the category choice and
    /// always resets the subcategory to "Todas"; category option 3 loads
    /// categorias[2].Subcategorias.
    /// </summary>
    public void OnCategoriaChanged()
    {
        if (FiltroCategorias.value == 0)
        {
            FiltroSubcategorias.ClearOptions();
            FiltroSubcategorias.AddOptions(new List<string> { "Todas" });
            FiltroSubcategorias.value = 0;
            currentSubcategorias = new List<Subcategoria>();
            return;
        }

        Categoria selectedCategoria = categorias[FiltroCategorias.value - 1];
        // Uses the category's own list, not a copy.
        currentSubcategorias = selectedCategoria.Subcategorias;

        List<string> opcionesSubcategorias = new List<string> { "Todas" };
        foreach (var sub in currentSubcategorias)
            opcionesSubcategorias.Add(sub.Nombre);

        FiltroSubcategorias.ClearOptions();
        FiltroSubcategorias.AddOptions(opcionesSubcategorias);
        FiltroSubcategorias.value = 0; // "Todas"
    }
}
