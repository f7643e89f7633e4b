/*
 * Shows the services recorded for one collaborator as a paged, date-filterable list, with the
 * count and total value of the finished ones. SolicitarServiciosPorOperador asks ApiController for
 * the services and fills the collaborator header from DataManager. ServiciosOperadorRecibido takes
 * DataManager.Instance.operadoresConsultados into serviciosConsultados and lists it.
 * FiltrarPorFecha derives serviciosFiltrado from that list. ListarServicios recomputes the totals,
 * rebuilds the Paginacion and draws a page, and the paging buttons redraw from the same filtered
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServiciosOperadorHandler : MonoBehaviour
{
    //Colaborador
    [Header("Producto")]
    [Space]
    private Colaborador ColaboradorSeleccionado;

    [SerializeField]
    private TMP_Text NombreColaborador_Text;
    [SerializeField]
    private TMP_Text CodColaborador_Text;
    [SerializeField]
    private TMP_Text CantidadServicios_Text;
    [SerializeField]
    private TMP_Text MontoTotalServicios_Text;

    /// <summary>
    /// Row prefab, instantiated under StockContent once for each visible service.
    /// </summary>
    public FilaServicoOperador filaServicoOperador;
    /// <summary>
    /// Row parent; LimpiarLista keeps its first child.
    /// </summary>
    public Transform StockContent;
    [SerializeField]
    private TMP_Text OutText;

    // Listados
    private List<OperadorServicio> serviciosConsultados = new List<OperadorServicio>();
    /// <summary>
    /// The list that ListarServicios and paging read. After ServiciosOperadorRecibido it is the
    /// same list object as serviciosConsultados, until FiltrarPorFecha assigns a new list.
    /// </summary>
    private List<OperadorServicio> serviciosFiltrado = new List<OperadorServicio>();


    // Paginacion
    [Header("Paginación")]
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
    [SerializeField] private int elementosPorPagina = 50; // Número de elementos por página
    public Color oddColor;
    public Color evenColor;

    private Paginacion paginacion; // Instancia de la clase Paginacion

    // Filtro por fecha
    [Header("Filtros de Fecha")]
    public DatePicker datePickerInicio;
    public DatePicker datePickerFin;
    [SerializeField]
    private Button botonFiltrarFechas;

    /// <summary>
    /// Blanks only the two summary labels; the rows are cleared separately by LimpiarLista.
    /// </summary>
    public void LimpiarDatos()
    {
        CantidadServicios_Text.text = "";
        MontoTotalServicios_Text.text = "";
    }
    /// <summary>
    /// Each enable starts with an empty table and empty summary until a list is drawn again.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        botonFiltrarFechas.onClick.AddListener(FiltrarPorFecha);

        LimpiarLista(StockContent);
        LimpiarDatos();
    }

    /// <summary>
    /// Removes the three handlers added in OnEnable so re-enabling does not register them twice.
    /// </summary>
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        botonFiltrarFechas.onClick.RemoveListener(FiltrarPorFecha);
    }

    /// <summary>
    /// The header is filled right away from DataManager's collaborator data, independent of the
    /// services request. PopulateColaboradorData reads ColaboradorSeleccionado.Persona, so the
    /// lookup must return a collaborator.
    /// </summary>
    public void SolicitarServiciosPorOperador(int id)
    {
        ApiController.Instance.ObtenerServiciosPorOperador(id);
        ColaboradorSeleccionado = DataManager.Instance.ObtenerColaboradorPorId(id);

        PopulateColaboradorData();
    }

    public void PopulateColaboradorData()
    {
        NombreColaborador_Text.text = ColaboradorSeleccionado.Persona.nombre_completo;
        CodColaborador_Text.text = ColaboradorSeleccionado.id.ToString();
    }

    public void ServiciosOperadorRecibido()
    {
        // Any earlier date filter is dropped here, because serviciosFiltrado is reset to the full
        // result.
        serviciosConsultados = DataManager.Instance.operadoresConsultados;
        if (serviciosConsultados.Count > 0)
        {
            serviciosFiltrado = serviciosConsultados;
            ListarServicios();
        }
        else
        {
            LimpiarLista(StockContent);
            OutText.text = "0 Servicos proporcioando por el Colaborador .";
        }
    }

    /// <summary>
    /// Always filters serviciosConsultados rather than the previous result, so successive filters
    /// do not compound.
    /// </summary>
    public void FiltrarPorFecha()
    {
        DateTime fechaInicio = datePickerInicio.GetSelectedDate(); // Obtener del DatePicker
        DateTime fechaFin = datePickerFin.GetSelectedDate();  // Obtener del DatePicker
        // Pushes the end to the last second of the picked day so that whole day is included: a
        // picked day at 00:00 becomes 23:59:59 of the same day.
        fechaFin = fechaFin.AddDays(1).AddSeconds(-1);

        serviciosFiltrado = serviciosConsultados
            .Where(s => s.Fecha >= fechaInicio && s.Fecha <= fechaFin)
            .ToList();

        ListarServicios();
    }

    public void ListarServicios()
    {
        LimpiarFormulario();
        // Only IdEstadoServicio 4 counts as finished, the state ParsearIdEstadoServicio labels as
        // done. The query runs twice, once for Count and once for Sum.
        var finalizados = serviciosFiltrado.Where(s => s.IdEstadoServicio == 4);
        CantidadServicios_Text.text = "Cantidad servicios realizados : " + finalizados.Count().ToString();
        // Formatted with es-ES N0 grouping, e.g. a total of 250000 shows as 250.000.
        MontoTotalServicios_Text.text = "Monto total en servicios realizados : " + finalizados.Sum(s => s.ValorServicio).ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));

        // On an empty filter the summary still shows a count of 0 and a total of 0, because both
        // are set before this check.
        if (serviciosFiltrado.Count == 0)
        {
            OutText.text = "0 Servicos proporcioando por el Colaborador entre las fechas seleccionadas.";
            return;
        }
        OutText.text = "";
        InicializarPaginacion(serviciosFiltrado.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista(StockContent);
        if (serviciosFiltrado.Count == 0) // Verificar el total de elementos
        {
            LimpiarFormulario();
            return;
        }
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        // Mathf.Min keeps fin at most serviciosFiltrado.Count, so the loop cannot index past the
        // filtered list whatever end index the pager returns.
        int fin = Mathf.Min(paginacion.ObtenerIndiceFinal(), serviciosFiltrado.Count);

        for (int i = inicio; i < fin; i++)
        {
            var serv = serviciosFiltrado[i];
            FilaServicoOperador fila = Instantiate(filaServicoOperador, StockContent);
            // Position in the whole filtered list, not on the page; index 55 shows as 56.
            int pos = i + 1;
            // Configurar los datos del servicio en la fila
            PopulateDatosStock(pos, fila, serv);

            // Colors alternate by list index, with evenColor for even indices.
            if (i % 2 == 0)
                fila.Background.color = evenColor;
            else
                fila.Background.color = oddColor;
        }
        ActualizarTextoPaginacion();
    }

    private void PopulateDatosStock(int pos, FilaServicoOperador f, OperadorServicio s)
    {
        // The row keeps IdOT as its id, not the service's own id.
        f.SetId(s.IdOT);
        f.Numero.text = pos.ToString();
        f.Nombre.text = s.NombreServicio;
        f.Estado.text = ParsearIdEstadoServicio(s.IdEstadoServicio);
        f.Valor.text = s.ValorServicio.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
        DateTime dateTime = (DateTime)s.Fecha;
        // This sets the culture of the current thread, which then applies to all later
        // culture-sensitive formatting on that thread, not just this row.
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
        f.Fecha.text = dateTime.ToString("dd-MM-yyyy HH:mm");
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

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarFormulario()
    {
        LimpiarLista(StockContent);
        LimpiarDatos();
    }
    /// <summary>
    /// Keeps child 0 and destroys the rest; Destroy is deferred, so childCount stays fixed during
    /// the loop.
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
    /// <summary>
    /// Maps state ids 1 to 4 to their labels; any other id, including 0, shows a dash.
    /// </summary>
    private string ParsearIdEstadoServicio(int idEstadoServicio)
    {
        string stringEstado;
        switch (idEstadoServicio)
        {
            case 1:
                stringEstado = "Sin Iniciar";
                break;
            case 2:
                stringEstado = "En Progreso";
                break;
            case 3:
                stringEstado = "En Pausa";
                break;
            case 4:
                stringEstado = "Reliazado";
                break;
            default:
                stringEstado = "-";
                break;
        }
        return stringEstado;
    }
}
