/*
 * Shows a branch's service catalogue as a paged list of rows and lets the user pick a plaza and
 * branch to reload it. Enabling the component asks ApiController for the current branch's
 * services, fills the plaza dropdown, preselects the current plaza and branch, and wires the
 * paging buttons. ListarServicios, once called, reads DataManager.Instance.servicios, builds a new
 * Paginacion and draws one page. The next/previous buttons move that pager and redraw the page.
 * Row text is formatted here from each Servicio, including the price and the duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;

public class ServiciosHandler : MonoBehaviour
{
    /// <summary>
    /// Raised just before each services request is sent, to show a loading screen.
    /// </summary>
    public GameEventSO OnCargaScreen;

    public Color oddColor;
    public Color evenColor;
    public FilaServicio filaServicio;
    /// <summary>
    /// Parent of the rows; LimpiarLista never removes its first child.
    /// </summary>
    public Transform ColumnTransform;
    
    [SerializeField]
    private TMP_Text OutConsultaText;
    [SerializeField]
    private DropdownControllerWithSearch PlazasDropdown;
    [SerializeField]
    private DropdownControllerWithSearch SucursalDropdown;

    //paginacion
    [Header("Paginacion")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;
    [SerializeField]
    private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;
    [SerializeField] private int elementosPorPagina = 10; 
    /// <summary>
    /// Created by InicializarPaginacion; ActualizarPagina and the paging buttons read it, so a
    /// non-empty list must have been shown first.
    /// </summary>
    private Paginacion paginacion; 

    /// <summary>
    /// The plaza dropdown is filled and the current plaza selected before
    /// PopulateDropdownSucursales, because that method reads PlazasDropdown.SelectedId; the branch
    /// is selected only after the branch options exist.
    /// </summary>
    private void OnEnable()
    {
        SolicitarListaDeServicios();
        PopulateDropdownPlazas();
        SucursalDropdown.InitializeWithNoOptions();
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);
        PopulateDropdownSucursales();
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable, so repeated enable/disable cycles don't
    /// stack duplicate listeners.
    /// </summary>
    private void OnDisable()
    {
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void CerrarDropdowns()
    {
        PlazasDropdown.CerrarDropdown();
        SucursalDropdown.CerrarDropdown();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Reloads services for the branch chosen in the dropdown, not DataManager's current branch;
    /// null or -1 means nothing is picked, so only a message is shown and no request goes out.
    /// </summary>
    public void RecargarSucursales()
    {
        if(SucursalDropdown.SelectedId == null || SucursalDropdown.SelectedId == -1)
        {
            RespuestaConsulta("Debe seleccionar una sucursal.");
            return;
        }
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerServicios((int)SucursalDropdown.SelectedId);
    }

    public void SolicitarListaDeServicios()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
    }
    public void SolicitarTipoDeServicios()
    {
        ApiController.Instance.ObtenerTiposServicio();
    }

    /// <summary>
    /// Clears old rows and, for a non-empty list, replaces the pager with one sized to the new
    /// count before drawing, so paging state from an earlier list is dropped.
    /// </summary>
    public void ListarServicios()
    {
        LimpiarLista();
        if (DataManager.Instance.servicios.Count==0)
        {
            RespuestaConsulta("0 Servicios encontrados.");
            return;
        }
        InicializarPaginacion(DataManager.Instance.servicios.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        // Old rows are removed first so that a page change replaces the previous page instead of
        // appending to it.
        LimpiarLista();
        if (DataManager.Instance.servicios.Count == 0) // Verificar el total de elementos
        {
            RespuestaConsulta("0 Servicios encontrados.");
            return;
        }
        // Disabling the buttons at either end keeps the pager from being stepped past its first or
        // last page.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();

        for (int i = inicio; i < fin; i++)
        {
            var servicio = DataManager.Instance.servicios[i];
            FilaServicio fila = Instantiate(filaServicio, ColumnTransform);
            // i indexes the whole list, so the item at index 12 shows as 13 whatever page it is
            // on.
            int pos = i + 1;
            // Configurar los datos del servicio en la fila
            PopularDatosServicio(pos,fila, servicio);

            // Striping follows the list index: even indices get evenColor and odd ones get
            // oddColor.
            if(i%2 == 0)
                fila.Background.color = evenColor;
            else
                fila.Background.color = oddColor;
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

    private void PopularDatosServicio(int pos, FilaServicio f, Servicio s)
    {
        f.Numero.text = pos.ToString();
        f.IdServicio.text = s.Id.ToString();
        f.Categoria.text = DataManager.Instance.ObtenerNombreTipoServicioPorId(s.IdTipoServicio);
        f.Nombre.text = $"{s.Nombre}";
        f.Descripcion.text = $"{s.Descripcion}";
        // N0 with es-ES groups thousands with a dot and shows no decimals, e.g. 15000 becomes
        // 15.000.
        f.Precio.text = s.Precio.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        // Minutes are cast to int and then formatted, e.g. 90 becomes 1 Hora 30 min.
        f.HH.text = ConvertirMinutosAHoras((int)s.Minutos);
        f.SetId(s.Id);
    }

    /// <summary>
    /// Destroys every child except index 0. Destroy is deferred to the end of the frame, so
    /// childCount does not shrink while the loop runs and each index still points at a child.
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

    public void RespuestaConsulta(string _string)
    {
        Debug.Log(_string);
        OutConsultaText.text = _string;
    }

    /// <summary>
    /// Each plaza's Id becomes the option id that SelectById and SelectedId work with.
    /// </summary>
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        foreach (var s in DataManager.Instance.Plazas)
        {
            DropdownOption option = new DropdownOption(s.NombrePlaza, s.Id);
            options.Add(option);
        }
        PlazasDropdown.SetOptions(options);
    }

    /// <summary>
    /// Rebuilds the branch options for the plaza currently selected in PlazasDropdown, and tells
    /// the user through the label whether that plaza has any branches.
    /// </summary>
    public void PopulateDropdownSucursales()
    {
        List<DropdownOption> options = new List<DropdownOption>();
        int plazaIdActual = (int)PlazasDropdown.SelectedId;

        List<Sucursal> listaSucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(plazaIdActual);

        if (listaSucursales == null || listaSucursales.Count <= 0)
        {
            OutConsultaText.text = "No hay sucursales disponibles";
        }
        else
        {
            OutConsultaText.text = ""; // Reiniciar el mensaje si hay sucursales disponibles
        }

        foreach (var s in listaSucursales)
        {
            DropdownOption option = new DropdownOption(s.Nombre, s.id);
            options.Add(option);
        }

        SucursalDropdown.SetOptions(options);
    }

    /// <summary>
    /// A cleared selection (null) is ignored, so the branch list is rebuilt only when an actual
    /// plaza is chosen.
    /// </summary>
    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        if (selectedId.HasValue)
        {
            PopulateDropdownSucursales();
        }
    }

    /// <summary>
    /// Splits minutes into hours and a remainder, using singular or plural for hours: 125 gives 2
    /// Horas 5 min, 60 gives 1 Hora, 45 gives 45 min.
    /// </summary>
    public string ConvertirMinutosAHoras(int minutos)
    {
        // Calcular las horas y minutos restantes
        int horas = minutos / 60;
        int minutosRestantes = minutos % 60;

        string resultado = "";

        // Agregar horas al resultado si hay alguna
        if (horas > 0)
        {
            resultado += horas == 1 ? $"{horas} Hora" : $"{horas} Horas";
        }

        // Agregar minutos al resultado si hay alguno
        if (minutosRestantes > 0)
        {
            // Agregar un espacio si ya se añadieron horas
            if (horas > 0)
            {
                resultado += " ";
            }
            resultado += $"{minutosRestantes} min";
        }

        // Si el resultado está vacío (no hay horas ni minutos positivos)
        if (string.IsNullOrEmpty(resultado))
        {
            // Zero and negative input land here because neither part is positive; -30 gives 0 min.
            return "0 min";
        }

        return resultado;
    }
}
