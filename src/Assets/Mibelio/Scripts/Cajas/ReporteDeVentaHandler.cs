using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReporteDeVentaHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;
    public FilaVentaItemReporte filaItemReporte;
    public FilaCategoriaReporte filaCateogriaReporte;
    public Transform CategoriasTransform;
    public Transform ItemsTransform;


    [SerializeField] private TMP_Text OutConsultaText;

    // TOTALES POR TIPO
    [Header("Totales por Tipo")]
    [Space]
    [SerializeField] TMP_Text TotalVendidoServicio;
    [SerializeField] TMP_Text TotalVendidoProductos;
    [SerializeField] TMP_Text TotalVendidoExtras;

    // PAGINACION ITEMS RESULTADOS
    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField] TMP_Text paginaActualText;
    [SerializeField] TMP_Text TotalPaginasText;
    [SerializeField] TMP_Text totalElementosText;
    [SerializeField] Button botonPaginaSiguiente;
    [SerializeField] Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 10; // Cuántas ventas mostrar por página (ajusta según necesites)
    private Paginacion paginacion;

    private List<ItemVendidoViewModel> ventasRegistradas = new List<ItemVendidoViewModel>();
    private List<ItemVendidoViewModel> ventasActuales = new List<ItemVendidoViewModel>();

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown Sucursales;
    public TMP_InputField searchCodigo;

    [SerializeField] public List<Categoria> categorias = new();

    [Header("Filtros de Fecha")]
    public DatePicker datePickerInicio;
    public DatePicker datePickerFin;

    private int sucursalSeleccionada;

    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        LimpiarListaItems();
        LimpiarListaCategorias();
        LimpiarTotales();
        sucursalSeleccionada = DataManager.Instance.sucursalActual.id;
        int indiceSucursal = DataManager.Instance.sucursales.FindIndex(s => s.id == sucursalSeleccionada);
        // OnEnable runs before Start on the first activation, so the dropdown may not have its
        // options yet; the range check skips the selection then. FindIndex gives -1 when the
        // current sucursal is not in the list.
        if (indiceSucursal >= 0 && indiceSucursal < Sucursales.options.Count)
        {
            // SetValueWithoutNotify keeps OnSucursalDropdownChanged from firing while the saved
            // selection is restored.
            Sucursales.SetValueWithoutNotify(indiceSucursal);
            Sucursales.RefreshShownValue();
        }
        // SolicitarReporteDeVentas reads both pickers, so they must hold a date before the
        // request.
        datePickerInicio.PreloadCurrentDate(); datePickerFin.PreloadCurrentDate(); // las fechas antes de pedir
        SolicitarReporteDeVentas();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    void Start()
    {
        PopulateSucursalesDropdown();
        Sucursales.onValueChanged.AddListener(OnSucursalDropdownChanged);
    }

    public void PopulateSucursalesDropdown()
    {
        // Preparar la lista de nombres para el dropdown
        List<string> opciones = new List<string>();
        List<Sucursal> lista = DataManager.Instance.sucursales;

        // If the current sucursal is not found, the first entry stays selected.
        int sucursalActualIndex = 0;

        for (int i = 0; i < lista.Count; i++)
        {
            opciones.Add(lista[i].Nombre);

            // Compara el id de la sucursal con el id de la sucursalActual
            if (lista[i].id == DataManager.Instance.sucursalActual.id)
            {
                sucursalActualIndex = i; // Guarda el índice de la sucursal correspondiente a la actual
            }
        }

        // Limpiar opciones existentes y añadir nombres de sucursales
        Sucursales.ClearOptions();
        Sucursales.AddOptions(opciones);

        // Seleccionar por defecto la sucursal correspondiente a sucursalActual
        Sucursales.value = sucursalActualIndex;
        Sucursales.RefreshShownValue();

        // Expects at least one sucursal; with an empty list this index is out of range.
        sucursalSeleccionada = lista[sucursalActualIndex].id;
    }

    /// <summary>
    /// The dropdown index matches the list index because the options were built in list order. An
    /// out-of-range index keeps the previous selection. A change does not fetch anything; only the
    /// next SolicitarReporteDeVentas uses the new id.
    /// </summary>
    public void OnSucursalDropdownChanged(int index)
    {
        List<Sucursal> lista = DataManager.Instance.sucursales;

        // Verificar que el índice seleccionado sea válido
        if (index >= 0 && index < lista.Count)
        {
            // Obtener el ID de la sucursal seleccionada usando el índice
            sucursalSeleccionada = lista[index].id;

            Debug.Log("Sucursal seleccionada: " + sucursalSeleccionada);
        }
    }


    public void SolicitarReporteDeVentas()
    {
        OutConsultaText.text = "";
        ApiController.Instance.ObtenerItemsVendidos(datePickerInicio.GetSelectedDate(), datePickerFin.GetSelectedDate(),sucursalSeleccionada);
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

    // Componente totales por categorias

    public void ListarTotalesPorCategorias()
    {
        LimpiarTotales();

        // Totales por tipo de item

        decimal totalVendidoProductos = ventasActuales
            .Where(item => item.TipoItem == 1)
            .Sum(item => item.ValorTotal);

        decimal totalVendidoServicio = ventasActuales
            .Where(item => item.TipoItem == 2)
            .Sum(item => item.ValorTotal);

        // Any TipoItem other than 1 or 2, including 3, counts as "Otros".
        decimal totalVendidoOtros = ventasActuales
            .Where(item => item.TipoItem != 1 && item.TipoItem != 2)  // Excluyendo productos y servicios
            .Sum(item => item.ValorTotal);


        // Mostrar totales
        TotalVendidoProductos.text = "Total vendido en Productos " + totalVendidoProductos.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalVendidoServicio.text = "Total vendido en Servicios " + totalVendidoServicio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalVendidoExtras.text = "Total vendido en Otros " + totalVendidoOtros.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void ListarCategoriasReporte()
    {
        LimpiarListaCategorias();

        // Agrupar las ventas por categoría
        var ventasPorCategoria = ventasActuales.GroupBy(item => ObtenerNombreCategoria(item));  // Usa el método para determinar la categoría

        int posicion = 1;

        foreach (var grupo in ventasPorCategoria)
        {
            // Crear una nueva fila con los datos de la categoría
            var nuevaFila = Instantiate(filaCateogriaReporte, CategoriasTransform);

            // Datos de la categoría
            string categoria = grupo.Key;  // Clave del grupo (Nombre de la categoría)
            int cantidadTotal = grupo.Sum(item => item.Cantidad);  // Sumar la cantidad de todos los ítems de esa categoría
            decimal valorTotal = grupo.Sum(item => item.ValorTotal);  // Sumar el valor total de todos los ítems de esa categoría

            // Llenar los datos de la fila
            nuevaFila.Numero.text = posicion.ToString();
            nuevaFila.Categoria.text = categoria;
            nuevaFila.CantidadTotal.text = cantidadTotal.ToString();
            nuevaFila.ValorTotal.text = valorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

            // Alternar colores de fondo
            nuevaFila.Background.color = (posicion % 2 == 0) ? evenColor : oddColor;

            posicion++;
        }

        ListarTotalesPorCategorias();
    }

    // Método auxiliar para obtener el nombre de la categoría
    private string ObtenerNombreCategoria(ItemVendidoViewModel item)
    {
        if (item.TipoItem == 1)
        {
            return item.Categoria.HasValue ? DataManager.Instance.ObtenerNombreCategoriaPorId(item.Categoria.Value).ToUpper() : "Sin categoría";
        }
        else if (item.TipoItem == 2)
        {
            return item.Categoria.HasValue ? DataManager.Instance.ObtenerNombreTipoServicioPorId(item.Categoria.Value).ToUpper() : "Sin categoría";
        }

        return "Sin categoría";  // Para ítems sin categoría
    }

    // Componente de ventas pagina actual

    // Método principal actualizado para incluir paginación
    public void ListarItemsReporte()
    {
        LimpiarListaItems();

        // An empty result replaces both lists with fresh ones and resets paging, so no older data
        // stays visible or can be sorted.
        if (DataManager.Instance.itemsVendidos.Count == 0)
        {
            
            LimpiarListaItems();
            LimpiarListaCategorias();
            LimpiarTotales();
            ventasRegistradas = new List<ItemVendidoViewModel>();
            ventasActuales = new List<ItemVendidoViewModel>();
            InicializarPaginacion(0);
            RespuestaConsulta("0 Items encontrados en el rango de fechas.");
            return;
        }

        ventasRegistradas = DataManager.Instance.itemsVendidos;
        // Both fields point at the DataManager list itself. The sort and filter methods build new
        // lists with ToList or new List, so they never reorder that shared list.
        ventasActuales = ventasRegistradas;
        // Paging must exist before ActualizarPagina reads it.
        InicializarPaginacion(ventasActuales.Count); // Inicia la paginación y muestra la primera página
        ListarCategoriasReporte();
        ActualizarPagina(); // Muestra la primera página de resultados

    }

    public void InicializarPaginacion(int total)
    {
        // Every call goes back to page 1, so sorting or filtering always shows the first page.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        LimpiarListaItems();

        // Actualizar el estado de los botones de navegación según la paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();

        // Asegúrate de que el índice 'fin' no exceda la cantidad total de elementos
        fin = Mathf.Min(fin, ventasActuales.Count);

        // Mostrar los elementos de la página actual
        for (int i = inicio; i < fin; i++)
        {
            ItemVendidoViewModel item = ventasActuales[i];


            var nuevaFila = Instantiate(filaItemReporte, ItemsTransform);
            // The number is the position in the whole result, so the first row of page 2 shows 11,
            // not 1.
            int posicion = i + 1;
            PopularItemReporte(posicion, nuevaFila, item);

            // Alternar colores de fondo
            nuevaFila.Background.color = (i % 2 == 0) ? evenColor : oddColor;

        }

        // Actualizar elementos visuales
        ActualizarTextoPaginacion();
    }


    private void PopularItemReporte(int pos, FilaVentaItemReporte f, ItemVendidoViewModel p)
    {

        f.Numero.text = pos.ToString();
        // Only null falls back to "No ingresado"; an empty code is shown empty.
        f.CodigoInterno.text = p.CodigoInterno ?? "No ingresado";
        f.CodigoProveedor.text = p.CodigoProveedor ?? "No ingresado";
        f.CantidadTotal.text = p.Cantidad.ToString() ?? "No ingresado";
        // A missing discount is shown as 0.
        f.DescuentoTotal.text = p.DescuentoTotal.GetValueOrDefault().ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.ValorTotal.text = p.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        // Tipo de ítem
        if (p.TipoItem == 1)
        {
            f.TipoItem.text = "Producto";
        }
        else if (p.TipoItem == 2)
        {
            f.TipoItem.text = "Servicio";
        }
        else if (p.TipoItem == 3)
        {
            f.TipoItem.text = "No especificado";
        }
        else
        {
            f.TipoItem.text = "NN";
        }

        // Categoría

        if (p.Categoria != null)
        {
            if (p.TipoItem == 1)
            {
                f.Categoria.text = DataManager.Instance.ObtenerNombreCategoriaPorId(p.Categoria.Value).ToUpper();
            }
            else if (p.TipoItem == 2)
            {
                f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(p.Categoria.Value).ToUpper();
            }
            else
            {
                if (p.TipoItem == 3)
                {
                    f.Categoria.text = "Sin categoria";
                }
            }
        }
        else
        {
            f.Categoria.text = "Sin categoria";
        }

        f.Fecha.text = p.Fecha.ToString("dd-MM-yyyy");
        f.SetId(p.IdDocumento);
    }

    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                // Destroy only takes effect at the end of the frame, so childCount does not shrink
                // inside this loop and every index stays valid. Index 0 is skipped, so the first
                // child always stays.
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }

    public void LimpiarListaCategorias()
    {
        if (CategoriasTransform.childCount > 1)
        {
            for (int i = 1; i < CategoriasTransform.childCount; i++)
            {
                // Same rule as the items list: removal is deferred, and the first child is never
                // destroyed.
                Destroy(CategoriasTransform.GetChild(i).gameObject);
            }
        }
    }

    public void LimpiarTotales()
    {
        TotalVendidoServicio.text = "";
        TotalVendidoProductos.text = "";
        TotalVendidoExtras.text = "";
    }

    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);
        OutConsultaText.text = _string;
    }


    /// <summary>
    /// Each sort keeps the current filter, returns to page 1 and rebuilds the category rows in the
    /// new order.
    /// </summary>
    public void OrdenarPorFecha()
    {
        // Ordenar por fecha usando LINQ
        ventasActuales = ventasActuales.OrderBy(item => item.Fecha).ToList();
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }

    public void OrdenarPorCategoria()
    {
        // Ordenar por categoría usando LINQ
        ventasActuales = ventasActuales.OrderBy(item => ObtenerNombreCategoria(item)).ToList();
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }

    public void OrdenarPorTipo()
    {
        // Ordenar por tipo usando LINQ
        ventasActuales = ventasActuales.OrderBy(item => item.TipoItem).ToList();
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }


    // BUSQUEDA
    public void FiltrarVentasPorCodigo()
    {
        // The filter always starts again from ventasRegistradas, so filters do not stack and any
        // earlier sort order is lost.
        string filtro = searchCodigo.text.Trim();

        // Empty or whitespace-only input restores a copy of the full result.
        if (string.IsNullOrEmpty(filtro))
        {
            // Si el filtro es vacío, restablecer la lista de ventas actuales
            ventasActuales = new List<ItemVendidoViewModel>(ventasRegistradas);
        }
        else
        {
            // Filtrar las ventas cuyo código interno o de proveedor contenga el filtro ignorando mayúsculas y minúsculas
            ventasActuales = ventasRegistradas
                .Where(item =>
                    (!string.IsNullOrEmpty(item.CodigoInterno) && item.CodigoInterno.Contains(filtro, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(item.CodigoProveedor) && item.CodigoProveedor.Contains(filtro, StringComparison.OrdinalIgnoreCase))
                )
                .ToList();
        }

        // Inicializar paginación y actualizar la vista
        InicializarPaginacion(ventasActuales.Count);
        ActualizarPagina();
        ListarCategoriasReporte();
    }


    public void LimpiarFiltrosDeBusqueda()
    {
        searchCodigo.text = "";
        ventasActuales = new List<ItemVendidoViewModel>(ventasRegistradas);
        InicializarPaginacion(ventasActuales.Count);
        LimpiarListaItems();
        LimpiarListaCategorias();
        LimpiarTotales();
        ActualizarPagina();
        ListarCategoriasReporte();
        OutConsultaText.text = "";
    }
}
