/*
 * Keeps the services of a work order in operadoresActuales, each with an optional assigned
 * operator and a state, and draws them as paged rows under ItemsTransform. Entries arrive all at
 * once through PopulateOperadores after an API request, or one at a time through
 * AgregarItemOperadorServicio. Adding, removing or reassigning an entry is followed by
 * ActualizarLista, which destroys the old rows and rebuilds the current page. Each row holds a
 * reference to its entry, so edits made through a row write straight into the list, and OTHandler
 * is told of unsaved changes. Time and count totals come from the whole list, and GetOperarios
 * hands the list on only when every entry has an operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


//Service Flow 
//1. se Revisa el estado de la OT. 
//2. Obtenemos la lista de operadores de la OT desde la API
//3. Actualizamos la lista de Operadores en el Handler
//4. Listamos los Operadores en el Layout



public class ServicioOperadorHandler : MonoBehaviour
{
    /// <summary>
    /// Raised just before the operators of a work order are requested from the API.
    /// </summary>
    public GameEventSO OnCargaScreen;

    // Colores
    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Page size passed to each new Paginacion.
    /// </summary>
    [Header("Paginacion Servicios"),Space]
    [SerializeField] private int elementosPorPagina = 50;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;

    /// <summary>
    /// Rebuilt by InicializarPaginacion and null until a non-empty list is first drawn; the page
    /// buttons depend on it being set.
    /// </summary>
    private Paginacion paginacion;

    [Header("Totales"), Space]
    [SerializeField] private TMP_Text TiempoTotalEstimado;
    [SerializeField] private TMP_Text CantidadTotalServicios;

    [Header("Eventos"), Space]
    public GameEventStringSO Modal;

    /// <summary>
    /// Built by ValidarOperadores and shown by GetOperarios when validation fails.
    /// </summary>
    private string warning;

    /// <summary>
    /// The first child is kept when rows are cleared, and new rows are instantiated after it.
    /// </summary>
    public Transform ItemsTransform;
    public Fila_ServicioOperador filaServicioOperador;
    public Button CambiarSupervisor;

    public OTHandler OTHandler;

    /// <summary>
    /// Rows of the current page only; refilled by ActualizarPagina and read by DeshabilitarEdicion.
    /// </summary>
    public List<Fila_ServicioOperador> Filas = new List<Fila_ServicioOperador>();

    // Operarios seleccionados, se va agregando / quitando los que estan seleccionados y se almacenan temporalmente, luego se almacenan en la API con el resto de la informacion de la ot
    public List<OperadorServicio> operadoresActuales = new List<OperadorServicio>();

    public OperadorServicio OperadorSeleccionado = new OperadorServicio();

    //Variables para almacenar los totales del Carro de OT
    private int totalTiempo = 0;
    /// <summary>
    /// Numbers the rows of a page from 1 and restarts on every redraw, so a row's InstanciaId is
    /// its position on the page shown.
    /// </summary>
    private int instanciaCounter = 0;
    private int cantidadTotalSerivios = 0;

    //Asigna un colaborador como operador del servicio de la fila seleccionada
    public void AsignarOperarioAServicio(int idColaborador, int idServicio)
    {
        // Buscar la fila específica usando idServicio e InstanciaId
        var filaEspecifica = ItemsTransform
            .GetComponentsInChildren<Fila_ServicioOperador>()
            .FirstOrDefault(f => f.idServicio == idServicio && f.InstanciaId == DataManager.Instance.InstanciaOperador);

        // The row is matched on service id and on InstanciaId equal to
        // DataManager.Instance.InstanciaOperador, so when one service appears twice the instance
        // number decides which row is meant.
        if (filaEspecifica != null)
        {
            // Buscar el servicio solo si la fila específica existe
            var operadorServicio = operadoresActuales.FirstOrDefault(o =>
                o.IdServicio == idServicio &&
                o == filaEspecifica._operadorServicio);

            // The entry must be the same service and also the entry bound to that row; the redraw
            // that follows puts the operator's name on screen.
            if (operadorServicio != null)
            {
                operadorServicio.IdOperador = idColaborador;
                OTHandler.CambiosSinGuardar();
                ActualizarLista();
            }
            else
            {
                Modal.Raise("Servicio no encontrado");
            }
        }
        else
        {
            Modal.Raise("Instancia específica no encontrada");
        }
    }

    /// <summary>
    /// Writes the state into the entry bound to the matching row without rebuilding the rows, since
    /// that row's dropdown already shows the choice; the value is stored one above the dropdown
    /// index used in ActualizarPagina.
    /// </summary>
    public void ActualizarEstadoServicio(int idServicio, int estado)
    {
        // La fila que cambio su estado (idServicio e InstanciaId), asi un servicio repetido no escribe en la primera
        var operadorServicio = ItemsTransform
            .GetComponentsInChildren<Fila_ServicioOperador>()
            .LastOrDefault(f => f.idServicio == idServicio && f.InstanciaId == DataManager.Instance.InstanciaOperador)?._operadorServicio;

        if (operadorServicio != null)
        {
            operadorServicio.IdEstadoServicio = estado; ;
        }
        else
        {
            Modal.Raise("Servicio no encontrado");
        }

        OTHandler.CambiosSinGuardar();
    }

    /// <summary>
    /// The new entry has a null Id, no operator, state 1 (the first dropdown option), and price and
    /// name copied from the catalog; the id must exist in the catalog, since the lookup result is
    /// read directly.
    /// </summary>
    public void AgregarItemOperadorServicio(int id)
    {
        Debug.Log("AgregarOperadorServicio");

        OperadorServicio operadorServicio = new OperadorServicio();

        Servicio servicioEncontrado = DataManager.Instance.ObtenerServicioPorId(id);

        operadorServicio.Id = null;
        operadorServicio.IdOperador = null;
        operadorServicio.IdServicio = id;
        operadorServicio.IdEstadoServicio = 1;
        operadorServicio.ValorServicio = servicioEncontrado.Precio;
        operadorServicio.NombreServicio = servicioEncontrado.Nombre;

        operadoresActuales.Add(operadorServicio);

        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    public void RemoverOperadorServicio(int id)
    {
        Debug.Log("RemoverOperadorServicio : " + id);

        // With duplicate services, the entry nearest the end of the list is removed first.
        operadoresActuales.Remove(operadoresActuales.LastOrDefault(o => o.IdServicio == id));

        ActualizarLista();
        OTHandler.CambiosSinGuardar();
    }

    /// <summary>
    /// Only starts the request; the response is not handled here.
    /// </summary>
    public void SolicitarListaDeOperadores(int idOT)
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerOperadoresPorOrdenDeTrabajo(idOT);
    }

    /// <summary>
    /// When nothing was fetched, no listing runs, so CompletarTarea is called directly.
    /// </summary>
    public void ActualizarListaOperadores()
    {
        // Actualizar la lista de equipo con los que se obtienen en el ordenTrabajo del DataManager
        if (DataManager.Instance.operadoresConsultados.Count > 0)
        {
            PopulateOperadores(DataManager.Instance.operadoresConsultados);
        }
        else
        {
            OTHandler.CompletarTarea();
        }
    }

    public void PopulateOperadores(List<OperadorServicio> operadores)
    {
        Debug.LogWarning("PopulateOperadores");
        // The list is assigned, not copied, so later additions, removals and ClearList also change
        // the list that was passed in.
        operadoresActuales = operadores;
        ActualizarLista();
    }

    public void ActualizarLista()
    {
        LimpiarListaOperadores();
        ListarItems();
    }

    public void LimpiarListaOperadores()
    {
        //Limpiar contenido anterior
        if (ItemsTransform.childCount > 1)
        {
            // Index 0 is skipped to keep the first child; Unity's Destroy takes effect at the end
            // of the frame, so childCount stays the same while this loop runs.
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }

    public void ListarItems()
    {
        // An empty list clears the totals and rows and builds no pagination.
        if (operadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Operadores encontrados.");
            LimpiarOperarios();
            return;
        }

        // Inicializar la paginacion
        InicializarPaginacion(operadoresActuales.Count);
        // A new Paginacion is built from the current count on every redraw before the page is
        // drawn.
        ActualizarPagina();

    }

    public void ActualizarPagina()
    {
        if (operadoresActuales.Count == 0)
        {
            RespuestaConsulta("0 Operadores encontrados.");
            LimpiarOperarios();
            return;
        }

        // Each button is enabled only when its page step is possible.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();

        instanciaCounter = 0; // Reinicia el contador si es necesario para cada actualización de la página

        // The previous rows were destroyed just before, so their references are dropped here.
        Filas.Clear();


        for (int i = inicio; i < final; i++)
        {
            OperadorServicio operadorServicio = operadoresActuales[i];
            Fila_ServicioOperador fila = Instantiate(filaServicioOperador, ItemsTransform);

            // Popular datos item
            PopularDatosItem(fila, operadorServicio);

            //Modificar valor del Dropdown en base al dato obtenido de ApiController, asi funciona bien el refresh con la info si ya viene almacenada en la ot
            fila.EstadoServicio.value = operadorServicio.IdEstadoServicio - 1;
            // The dropdown index is the state minus one: state 1 selects option 0 and state 4
            // selects option 3; RefreshShownValue makes the label match the value set.
            fila.EstadoServicio.RefreshShownValue();

            // Parity uses the index in the whole list, so row shading continues across pages
            // instead of restarting on each one.
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }
            else
            {
                fila.Background.color = oddColor;
            }

            Filas.Add(fila);
        }

        ActualizarTextoPaginacion();

        CalcularTotalesCarro();

        // -1 means no state is known, and editing stays enabled.
        var idEstado = OTHandler.IdEstadoOT();

        if (idEstado != -1)
        {
            // Finalizado || Anulado
            if (idEstado == 4 || idEstado == 3)
            {
                DeshabilitarEdicion();
            }
        }

        // Called after every non-empty draw, including page changes.
        OTHandler.CompletarTarea();
    }

    /// <summary>
    /// Fills a row from the catalog entry for the service and binds it to os; the catalog service
    /// must have Minutos set, since .Value is read.
    /// </summary>
    private void PopularDatosItem(Fila_ServicioOperador f, OperadorServicio os)
    {
        Servicio servicioActual = DataManager.Instance.ObtenerServicioPorId(os.IdServicio);

        f.SetId(servicioActual.Id);
        // Pre-increment, so the first row on a page gets 1.
        f.InstanciaId = ++instanciaCounter; // Asigna la instancia única
        f.Codigo.text = os.IdServicio.ToString();

        // Without an operator the row shows a placeholder text, which ValidarOperadores also
        // treats as missing.
        if (os.IdOperador.HasValue)
        {
            f.NombreOperario.text = DataManager.Instance.ObtenerNombreColaboradorPorId(os.IdOperador.Value);
        }
        else
        {
            f.NombreOperario.text = "Sin Operador Asignado!";

        }
        f.Nombre.text = servicioActual.Nombre;
        f._operadorServicio = os;
        f.TiempoEstimado.text = ConvertirMinutosAHoras(servicioActual.Minutos.Value);
    }

    /// <summary>
    /// Sums over the whole list, not only the page shown: services of 90 and 45 minutes give 135,
    /// shown as "2 Horas 15 min" with a count of 2.
    /// </summary>
    public void CalcularTotalesCarro()
    {
        totalTiempo = 0;
        cantidadTotalSerivios = 0;

        foreach (var equipo in operadoresActuales)
        {
            totalTiempo += DataManager.Instance.ObtenerServicioPorId(equipo.IdServicio).Minutos.Value;
            cantidadTotalSerivios++;
        }

        CantidadTotalServicios.text = cantidadTotalSerivios.ToString();
        TiempoTotalEstimado.text = ConvertirMinutosAHoras(totalTiempo) + "";

    }

    /// <summary>
    /// Recomputes first, which also refreshes the total labels, and returns minutes.
    /// </summary>
    public int GetTotalEstimado()
    {
        CalcularTotalesCarro();
        return totalTiempo;
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Empties the data, then the totals, then the rows on screen.
    /// </summary>
    public void LimpiarOperarios()
    {
        ClearList();
        LimpiarTotales();
        LimpiarListaOperadores();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Listeners are added here and removed in OnDisable, so enabling again does not attach them
    /// twice.
    /// </summary>
    private void OnEnable()
    {
        // Suscribirse a eventos
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        // Remover listeners
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    /// <summary>
    /// Requires paginacion to have been built by a previous non-empty listing.
    /// </summary>
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        LimpiarListaOperadores();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        LimpiarListaOperadores();
        ActualizarPagina();
    }

    public void LimpiarTotales()
    {
        totalTiempo = 0;
        cantidadTotalSerivios = 0;
        TiempoTotalEstimado.text = "";
        CantidadTotalServicios.text = "";
    }

    public void ClearList()
    {
        operadoresActuales.Clear();
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }

    /// <summary>
    /// 60 gives "1 Hora", 135 gives "2 Horas 15 min", 45 gives "45 min"; 0 and negative values give
    /// neither part, so they return "0 min".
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
            if (horas > 0) resultado += " "; // Agregar espacio si también hay horas
            resultado += $"{minutosRestantes} min";
        }

        return !string.IsNullOrEmpty(resultado) ? resultado : "0 min"; // En caso de 0 minutos
    }

    /// <summary>
    /// Stops at the first entry without an operator and returns false; an empty list passes.
    /// </summary>
    public bool ValidarOperadores()
    {
        bool validado = true;
        warning = "Revisar los siguientes valores : ";

        if (operadoresActuales.Count > 0)
        {

            foreach (OperadorServicio os in operadoresActuales)
            {
                if (!os.IdOperador.HasValue)
                {
                    warning = "Debe asignar un operador por servicio : ";
                    validado = false;
                    return validado;
                }
            }
        }

        return validado;
    }

    /// <summary>
    /// Returns null when validation fails, after the warning has had trailing commas trimmed, a
    /// period added and been raised as a modal, so callers must check for null.
    /// </summary>
    public List<OperadorServicio> GetOperarios()
    {
        if (ValidarOperadores())
        {
            return operadoresActuales;
        }

        //Solo pasar a envio si se logra validar la asignacion de operarios
        warning = warning.TrimEnd(',') + ".";
        Modal.Raise(warning);
        return null;
    }

    /// <summary>
    /// Sets every entry to state 4, which shows as the fourth dropdown option after the redraw.
    /// </summary>
    public void FinalizarServicios()
    {
        foreach (OperadorServicio os in operadoresActuales)
        {
            os.IdEstadoServicio = 4;
        }

        ActualizarLista();
    }

    /// <summary>
    /// Affects only the rows of the current page; rows drawn later are rebuilt from the prefab by
    /// ActualizarPagina.
    /// </summary>
    public void DeshabilitarEdicion()
    {
        foreach (var f in Filas)
        {
            f.DesabilitarEdicion();
        }

        CambiarSupervisor.interactable = false;
    }

    /// <summary>
    /// Only the supervisor button is re-enabled here; the rows are not touched.
    /// </summary>
    public void HabilitarEdicion()
    {
        CambiarSupervisor.interactable = true;
    }
}
