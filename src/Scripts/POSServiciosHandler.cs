/*
 * Shows the current branch's services as a paged list of rows, filtered by id, by name or
 * description text, and by service type. Enabling the component fills the type dropdown, requests
 * the services through the API controller and wires the paging buttons; ActualizarListaServicios
 * later takes the loaded list from the data manager. Filtering and clearing rebuild
 * serviciosActuales from serviciosRegistrados, reset paging and redraw one page. The type dropdown
 * has no change listener, so a new type takes effect only when AplicarFiltros runs, whether
 * directly or through EjecutarBusqueda.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class POSServiciosHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField]
    private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    private Paginacion paginacion;

    [Header("Fila Servicio")]
    [Space]
    public FilaServicioVenta filaServicio;
    /// <summary>
    /// Row container whose first child survives LimpiarListaServicios.
    /// </summary>
    public Transform ServiciosTransform;

    [Header("Inputs Busqueda")]
    [Space]
    public TMP_Dropdown FiltroCategorias;
    public TMP_InputField searchInputField;
    public TMP_InputField searchCodigo;

    [Header("Campos de Busqueda")]
    [Space]
    private List<Servicio> serviciosRegistrados = new List<Servicio>();
    private List<Servicio> serviciosActuales = new List<Servicio>();
    /// <summary>
    /// Service types in dropdown order after the leading "Todas" entry; dropdown index i refers to
    /// categorias[i - 1].
    /// </summary>
    [SerializeField] public List<TipoServicio> categorias = new List<TipoServicio>();
    public GameEventStringSO Modal;

    #region UnityEvents
    private void OnEnable()
    {
        ActualizarDropdowns();
        SolicitarListaDeServicios();
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    #endregion UnityEvents
    #region Metodos
    /// <summary>
    /// Only rebuilds the options and selects "Todas"; no filter pass runs here.
    /// </summary>
    public void ActualizarDropdowns()
    {
        categorias = DataManager.Instance.tiposServicios;
        var optionsList = new List<string> { "Todas" };
        foreach (var cat in categorias)
            optionsList.Add(cat.TipoServicioNombre);
        FiltroCategorias.ClearOptions();
        FiltroCategorias.AddOptions(optionsList);
        FiltroCategorias.value = 0;
    }

    public void SolicitarListaDeServicios()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Both fields share the data manager's list; filters assign new lists, so the shared list is
    /// not changed.
    /// </summary>
    public void ActualizarListaServicios()
    {
        serviciosRegistrados = DataManager.Instance.servicios;
        serviciosActuales = serviciosRegistrados;
        ListarServicios();
    }


    /// <summary>
    /// Shows a supplied list while keeping serviciosRegistrados, so the next filter or clear starts
    /// again from the full set.
    /// </summary>
    public void ListaResultado(List<Servicio> list)
    {
        serviciosActuales = list;
        ListarServicios();
    }

    public void ListarServicios()
    {
        LimpiarListaServicios();
        if (serviciosActuales.Count == 0)
        {
            RespuestaConsulta("No se encontraron servicios.");
            return;
        }
        InicializarPaginacion(serviciosActuales.Count);
        ActualizarPagina();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Clears the old rows, sets the button states, then adds rows from the start index up to the
    /// end index clamped to the list size.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaServicios();
        if (serviciosActuales.Count == 0)
        {
            RespuestaConsulta("No hay servicios disponibles.");
            return;
        }
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        fin = Mathf.Min(fin, serviciosActuales.Count);
        for (int i = inicio; i < fin; i++)
        {
            var s = serviciosActuales[i];
            FilaServicioVenta instancia = Instantiate(filaServicio, ServiciosTransform);
            // Numbering and the even/odd colour follow the index across all pages; for example,
            // index 10 becomes row 11 and gets evenColor.
            int numero = i + 1;
            PopularDatosServicio(numero, instancia, s);
            instancia.Background.color = (i % 2 == 0) ? evenColor : oddColor;
        }
        ActualizarTextoPaginacion();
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

    /// <summary>
    /// Keeps the first child. Destroy waits until the end of the frame, so childCount stays fixed
    /// while the loop runs.
    /// </summary>
    private void LimpiarListaServicios()
    {
        if (ServiciosTransform.childCount > 1)
        {
            for (int i = 1; i < ServiciosTransform.childCount; i++)
            {
                Destroy(ServiciosTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// The duration column shows Minutos converted by ConvertirMinutosAHoras, with null treated as
    /// 0; the price uses es-ES grouping with no decimals.
    /// </summary>
    private void PopularDatosServicio(int pos, FilaServicioVenta f, Servicio s)
    {
        f.Numero.text = pos.ToString();
        f.IdServicio.text = s.Id.ToString();
        f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(s.IdTipoServicio);
        f.Nombre.text = s.Nombre;
        f.Descripcion.text = s.Descripcion;
        f.Precio.text = s.Precio.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.HH.text = ConvertirMinutosAHoras(s.Minutos.GetValueOrDefault());
        f.SetId(s.Id);
    }

    /// <summary>
    /// Splits the minutes into hours and a remainder: 125 gives "2 Horas 5 min", 60 gives "1 Hora"
    /// and 45 gives "45 min". Zero gives "0 min", and so does a negative value, because C# keeps
    /// the dividend's sign in % and neither part is then positive.
    /// </summary>
    public string ConvertirMinutosAHoras(int minutos)
    {
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;
        string resultado = "";
        if (horas > 0)
        {
            resultado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }
        if (minutosRestantes > 0)
        {
            if (horas > 0)
                resultado += " ";
            resultado += $"{minutosRestantes} min";
        }
        return string.IsNullOrEmpty(resultado) ? "0 min" : resultado;
    }

    public void RespuestaConsulta(string mensaje)
    {
    }

    /// <summary>
    /// Quoted patterns must match the whole input, and leading or trailing stars anchor the end or
    /// start. There is no branch for stars only in the middle, so a*c is escaped whole into
    /// .*a\*c.* and its star is matched literally.
    /// </summary>
    private bool MatchesWildcard(string input, string pattern)
    {
        if (pattern.Length >= 2 && pattern.StartsWith("\"") && pattern.EndsWith("\""))
        {
            string exact = pattern.Substring(1, pattern.Length - 2);
            string exactRegex = "^" + Regex.Escape(exact).Replace("\\*", ".*") + "$";
            return Regex.IsMatch(input, exactRegex, RegexOptions.IgnoreCase);
        }
        pattern = pattern.Trim();
        bool startsWithWildcard = pattern.StartsWith("*");
        bool endsWithWildcard = pattern.EndsWith("*");
        string inner = pattern;
        if (startsWithWildcard) inner = inner.Substring(1);
        if (endsWithWildcard && inner.Length > 0) inner = inner.Substring(0, inner.Length - 1);
        string escapedInner = Regex.Escape(inner);
        string regexPattern;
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

    public void EjecutarBusqueda()
    {
        AplicarFiltros();
    }

    /// <summary>
    /// Clears both text inputs and shows a copy of the full set; the type dropdown keeps its
    /// selection, which is not applied until the next filter pass.
    /// </summary>
    public void LimpiarFiltros()
    {
        searchCodigo.text = string.Empty;
        searchInputField.text = string.Empty;
        serviciosActuales = new List<Servicio>(serviciosRegistrados);
        InicializarPaginacion(serviciosActuales.Count);
        ActualizarPagina();
    }

    /// <summary>
    /// Checks each service in order: the code filter against its Id as text, the free text against
    /// Nombre or Descripcion, then its service type against the dropdown choice.
    /// </summary>
    public void AplicarFiltros()
    {
        string codigoFiltro = searchCodigo.text.Trim();
        string busquedaGeneral = searchInputField.text.Trim();
        serviciosActuales = serviciosRegistrados.Where(s =>
        {
            // An Id of 42 becomes "42", so the code 4* matches 42 but not 142.
            bool pasaCodigo = string.IsNullOrEmpty(codigoFiltro) || MatchesWildcard(s.Id.ToString(), codigoFiltro);
            if (!pasaCodigo) return false;
            bool pasaBusquedaGeneral = string.IsNullOrEmpty(busquedaGeneral) ||
                                       MatchesWildcard(s.Nombre, busquedaGeneral) ||
                                       MatchesWildcard(s.Descripcion, busquedaGeneral);
            if (!pasaBusquedaGeneral) return false;
            // Index 0 passes every service; any other index picks the type just past "Todas".
            bool pasaCategoria = (FiltroCategorias.value == 0) || (s.IdTipoServicio == categorias[FiltroCategorias.value - 1].Id);
            return pasaCategoria;
        }).ToList();
        InicializarPaginacion(serviciosActuales.Count);
        ActualizarPagina();
    }
    #endregion
}
