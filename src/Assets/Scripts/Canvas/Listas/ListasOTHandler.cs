/*
 * Shows the current branch's work orders as a paginated table of row prefabs, with search filters.
 * Enabling the panel asks ApiController for all orders of DataManager's current branch and wires
 * the page buttons. ActualizarListaOrdenes then loads DataManager.ordenesConsultadas into both
 * lists. AplicarFiltros narrows ordenesRegistradas into ordenesActuales, and LimpiarFiltros
 * restores a copy of it. Every list change goes through ListarOrdenes, which rebuilds the
 * Paginacion. ActualizarPagina then destroys the old rows, creates one FilaOrdenTrabajo per index
 * of the current page under ColumnTransform, and updates the page labels.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ListasOTHandler : MonoBehaviour
{
    /// <summary>
    /// Orders currently shown and paged. Filter results replace this list, and right after
    /// ActualizarListaOrdenes it is the same list instance as ordenesRegistradas.
    /// </summary>
    public List<OrdenDeTrabajo> ordenesActuales = new List<OrdenDeTrabajo>();
    /// <summary>
    /// Full set last loaded from DataManager. AplicarFiltros always starts from it, so one filter
    /// run never narrows an earlier filter result.
    /// </summary>
    public List<OrdenDeTrabajo> ordenesRegistradas = new List<OrdenDeTrabajo>();

    [SerializeField]
    private TMP_Text OutText_OTs;

    [Header("Paginacion")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;

    [SerializeField]
    private TMP_Text TotalPaginasText;

    [SerializeField]
    private TMP_Text totalElementosText;

    [SerializeField]
    private int elementosPorPagina = 10;

    [SerializeField]
    private Button botonPaginaSiguiente;

    [SerializeField]
    private Button botonPaginaAnterior;

    public Color oddColor; // Color para filas impares
    public Color evenColor; // Color para filas pares

    public FilaOrdenTrabajo  filaOrden;
    public Transform ColumnTransform;
    /// <summary>
    /// Created only by InicializarPaginacion. It is null until the first non-empty list is shown,
    /// and it keeps its old state when a later list is empty.
    /// </summary>
    private Paginacion paginacion;

    public GameEventSO OnCargaScreen;

    [Header("Campos de Busqueda")]
    [Space]
    public TMP_InputField NumeroOT_Input;
    public TMP_InputField Rut_Input;
    public TMP_InputField  Solicitante_Input;
	public TMP_InputField  Descripcion_Input;
	public TMP_InputField CodigoInterno_Input;
	public TMP_InputField  Patente_Input ;
	public TMP_InputField Marca_Input ;
	public TMP_InputField Year_Input ;
	public TMP_InputField Version_Input ;
	public TMP_InputField Modelo_Input ;
	public TMP_InputField Motor_Input ;
	public TMP_InputField  FAire_Input ;
	public TMP_InputField FAceite_Input;
	public TMP_InputField  FCabina_Input ;
	public TMP_InputField  FComb_Input ;

	private void OnEnable()
    {
        // This only starts the fetch; rows appear when ActualizarListaOrdenes is called, and this
        // class never calls it itself.
        SolicitarTodasOTs();
        OnCargaScreen.Raise();
        // Listeners are added here and removed in OnDisable, so each enable registers them once.
        // Without the removal, a re-enabled panel would run SiguientePagina twice per click.
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    // Se solicitan todas las ot's aonsideradas desde el principio de los registro
    public void SolicitarTodasOTs()
    {
         ApiController.Instance.ObtenerTodasLasOrdenes(DataManager.Instance.sucursalActual.id);
    }

	public void SolicitarOTsDia()
    {
        ApiController.Instance.ObtenerOrdenesDiaActual(DataManager.Instance.sucursalActual.id);
    }

    public void SolicitarOTsSemana()
    {
        ApiController.Instance.ObtenerOrdenesSemanaActual(DataManager.Instance.sucursalActual.id);
    }

    // Se actualiza la lista con la informacion del singelton Data manager
    public void ActualizarListaOrdenes()
    {
        // Assigns references, not copies: both fields point at DataManager's list, so anything
        // that changes that list changes what this panel shows.
        ordenesRegistradas = DataManager.Instance.ordenesConsultadas;
        ordenesActuales = ordenesRegistradas;

        ListarOrdenes();
    }

    // Se listan las ordenes de acuerdo a la lista actualizada
    public void ListarOrdenes()
    {
        LimpiarLista();

        // On an empty list the Paginacion is not rebuilt, so the page, total-pages and total-items
        // labels keep their previous values; only the message changes.
        if (ordenesActuales.Count == 0)
        {
            OutText_OTs.text = "No hay Ordenes registradas este dia.";
            return;
        }

        // A new Paginacion replaces the old one here, which is what sends a reload or a new filter
        // back to the first page.
        InicializarPaginacion(ordenesActuales.Count);
        ActualizarPagina();
    }

    // Se actualiza la lista de ordenes con la paginacion
    public void ActualizarPagina()
    {
        LimpiarLista();

        if (ordenesActuales.Count == 0)
        {
            // Reached when the page buttons are used after the current list became empty; the old
            // rows are already cleared above.
            OutText_OTs.text = "0 Oodebes encontradas.";
            return;
        }

        // Limpiamos el texto de salida para evitar mensajes residuales
        OutText_OTs.text = ".";

        // Disabling the buttons at either end keeps clicks within the range that Paginacion
        // reports.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        // The end index is exclusive. For example, with 23 orders and 10 per page, if Paginacion
        // returns 20 and 23 for the last page, rows for indices 20, 21 and 22 are created.
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            var orden = ordenesActuales[i];
            var filaInstance = GameObject.Instantiate(filaOrden, ColumnTransform);
            // Numbering follows the position in ordenesActuales, not within the page, so index 20
            // is shown as 21.
            int pos = i+1;

            PopularDatosoOrden(pos, filaInstance, orden);
            // Parity uses the absolute index, so the stripes stay continuous across pages; index
            // 0, shown as row 1, gets evenColor.
            if (i % 2 == 0)
            {
                filaInstance.Background.color = evenColor;
            }
            else
            {
                filaInstance.Background.color = oddColor;
            }
        }

        // Actualiza el texto de paginación
        ActualizarTextoPaginacion();
    }


    /// <summary>
    /// Fills one row. The date is FechaModificacion formatted as dd-MM-yyyy, the supervisor name is
    /// looked up in DataManager by IdSupervisor, and SetId stores the order Id on the row.
    /// </summary>
    private void PopularDatosoOrden(int  pos, FilaOrdenTrabajo f, OrdenDeTrabajo o)
    {
		f.Numero.text = pos.ToString(); 
		f.Fecha.text = o.FechaModificacion.ToString("dd-MM-yyyy");
		f.NumeroOT.text = o.NumeroOrden.ToString();
		f.Patente.text = o.Patente;
		f.Cliente.text = o.RutCliente;
		f.Solicitante.text = o.Solicitante;
		f.Supervisor.text = DataManager.Instance.ObtenerNombreColaboradorPorId(o.IdSupervisor);
        f.Estado.text = ConvertirEstadoOT(o.IdEstadoOT);
		f.SetId(o.Id);
	}  


	// Metodo para actualizar el numero de la pagina y el total de páginas
	private void ActualizarTextoPaginacion()
    {
        // Both labels read from the current Paginacion, so they only change after ActualizarPagina
        // runs.
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    // Elimnar todos lo ojetos de la lista. exepto la cabecera
    public  void LimpiarLista()
    {
        // Child 0 is the header and is kept; the loop removes children from the last one down to
        // index 1. GameObject.Destroy takes effect at the end of the frame, so the old rows still
        // count as children while the new page is created in the same frame.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = ColumnTransform.childCount - 1; i > 0; i--)
            {
                GameObject elemento = ColumnTransform.GetChild(i).gameObject;
                GameObject.Destroy(elemento);
            }
        }
    }

    public void SiguientePagina()
    {
        // Paginacion changes the page first, and ActualizarPagina then redraws using its new start
        // and end indices.
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    // Metodo que inicializa los valores para gestionar la paginacion
    public void InicializarPaginacion(int total)
    {
        // Incializacion de paginacion y sincronizacion en UI
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        // This shows the item count of the list being paged, which is the filtered count after
        // AplicarFiltros, not the total loaded.
        totalElementosText.text = total.ToString();
    }

    /// <summary>
    /// Método para convertir el número de estado OT en el texto correspondiente.
    /// </summary>
    /// <param name="idEstado">El número correspondiente al estado de la OT.</param>
    /// <returns>Una cadena de texto con el nombre del estado de la OT.</returns>
    public string ConvertirEstadoOT(int idEstado)
    {
        // Maps 1 to 4 to fixed labels; any other value, including 0 or a negative id, gets the
        // default label.
        switch (idEstado)
        {
            case 1:
                return "Sin Iniciar";
            case 2:
                return "Iniciado";
            case 3:
                return "Cerrado";
            case 4:
                return "Cancelado";
            default:
                return "No Espesificado";
        }
    }

    public void AplicarFiltros()
    {
        string NumOTFiltro = NumeroOT_Input.text.Trim();
        string rutFiltro = Rut_Input.text.Trim();
        string solicitanteFiltro = Solicitante_Input.text.Trim();
        string descripcionFiltro = Descripcion_Input.text.Trim();
        string codigoInternoFiltro = CodigoInterno_Input.text.Trim();
        string patenteFiltro = Patente_Input.text.Trim();
        string marcaFiltro = Marca_Input.text.Trim();
        string yearFiltro = Year_Input.text.Trim();
        string versionFiltro = Version_Input.text.Trim();
        string modeloFiltro = Modelo_Input.text.Trim();
        string motorFiltro = Motor_Input.text.Trim();
        string faireFiltro = FAire_Input.text.Trim();
        string faceiteFiltro = FAceite_Input.text.Trim();
        string fcabinaFiltro = FCabina_Input.text.Trim();
        string fcombFiltro = FComb_Input.text.Trim();

        // Each Where is deferred and combined with the earlier ones as AND; nothing is evaluated
        // until ToList.
        IEnumerable<OrdenDeTrabajo> resultados = ordenesRegistradas;

        if (!string.IsNullOrEmpty(NumOTFiltro))
        {
            // A number that does not parse, such as 12a, adds no condition at all rather than
            // matching nothing.
            if (int.TryParse(NumOTFiltro, out int numOT))
            {
                resultados = resultados.Where(o => o.NumeroOrden == numOT);
            }
        }


        if (!string.IsNullOrEmpty(rutFiltro))
        {
            // Text filters are case-insensitive substring matches, and any order whose field is
            // null or empty is dropped whenever that filter is set.
            resultados = resultados.Where(o => 
            !string.IsNullOrEmpty(o.RutCliente) && 
            o.RutCliente.ToLower().Contains(rutFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(solicitanteFiltro))
        {
            resultados = resultados.Where(o => 
            !string.IsNullOrEmpty(o.Solicitante) && 
            o.Solicitante.ToLower().Contains(solicitanteFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(descripcionFiltro))
        {
            // An order matches if any of its cart items has a Descripcion containing the text;
            // orders with no Carro are dropped.
            resultados = resultados.Where(o => 
            o.Carro != null && o.Carro.Items.Any(i => i.Descripcion.ToLower().Contains(descripcionFiltro.ToLower())));
        }

        if (!string.IsNullOrEmpty(codigoInternoFiltro))
        {
            resultados = resultados.Where(o => 
                o.Carro != null && 
                o.Carro.Items.Any(i => i.CodigoInterno.ToLower().Contains(codigoInternoFiltro.ToLower())));
        }

        if (!string.IsNullOrEmpty(patenteFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Patente) && 
                o.Patente.ToLower().Contains(patenteFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(marcaFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Marca) && 
                o.Marca.ToLower().Contains(marcaFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(yearFiltro))
        {
            // Digits are compared as text, so 20 matches 2019 and 2020, and 19 matches both 1999
            // and 2019. Orders with no Year are dropped.
            resultados = resultados.Where(o => o.Year.HasValue && o.Year.Value.ToString().Contains(yearFiltro));
        }

        if (!string.IsNullOrEmpty(versionFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Version) && 
                o.Version.ToLower().Contains(versionFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(modeloFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Modelo) && 
                o.Modelo.ToLower().Contains(modeloFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(motorFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Motor) && 
                o.Motor.ToLower().Contains(motorFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(faireFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Faire) && 
                o.Faire.ToLower().Contains(faireFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(faceiteFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.Faceite) && 
                o.Faceite.ToLower().Contains(faceiteFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(fcabinaFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.FCabina) && 
                o.FCabina.ToLower().Contains(fcabinaFiltro.ToLower()));
        }

        if (!string.IsNullOrEmpty(fcombFiltro))
        {
            resultados = resultados.Where(o => 
                !string.IsNullOrEmpty(o.FComb) && 
                o.FComb.ToLower().Contains(fcombFiltro.ToLower()));
        }

        // The result is built once, here, from the inputs read above, before ListarOrdenes starts
        // again from the first page.
        ordenesActuales = resultados.ToList();
        ListarOrdenes();
    }

    public void LimpiarFiltros()
    {
        NumeroOT_Input.text = "";
        Rut_Input.text = "";
        Solicitante_Input.text = "";
        Descripcion_Input.text = "";
        CodigoInterno_Input.text = "";
        Patente_Input.text = "";
        Marca_Input.text = "";
        Year_Input.text = "";
        Version_Input.text = "";
        Modelo_Input.text = "";
        Motor_Input.text = "";
        FAire_Input.text = "";
        FAceite_Input.text = "";
        FCabina_Input.text = "";
        FComb_Input.text = "";

        // Unlike ActualizarListaOrdenes, this makes a new list, so later replacement or changes to
        // ordenesActuales leave ordenesRegistradas as it is.
        ordenesActuales = new List<OrdenDeTrabajo>(ordenesRegistradas);
        ListarOrdenes();
    }
}
