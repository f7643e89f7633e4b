/*
 * Builds a paged table of client rows from the client list held by DataManager and asks
 * ApiController for that list or for one client's details. Requests go out through
 * SolicitarListaCliente and ConsutlarMasDatosCliente, and the loaded data comes back through the
 * public ListarClientes and ListarCliente. ActualizarPagina then rebuilds the visible rows from
 * ClientesActuales using the current Paginacion window. The next and previous buttons move that
 * window and redraw it. The Paginacion object is replaced each time a list is loaded, so every
 * page step acts on the most recent total.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ClientesHandler : MonoBehaviour
{
    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Page size handed to every new Paginacion created in this class.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 10;

    private Paginacion paginacion;
    private List<Cliente> ClientesRegistrados = new List<Cliente>();
    /// <summary>
    /// Source of the rows that ActualizarPagina draws; ListarClientes points it at DataManager's
    /// client list.
    /// </summary>
    private List<Cliente> ClientesActuales = new List<Cliente>();
    [SerializeField] public GameEventSO OnCargaScreen;
    [SerializeField] private Cliente clienteSeleccionado;
    public Color oddColor;
    public Color evenColor;
    [SerializeField] private TMP_Text OutConsultaText;
    public FilaCliente clientePrefab;
    public Transform ColumnTransform;


    /// <summary>
    /// Listeners are attached before the list is requested, so the buttons work as soon as the
    /// first page arrives.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        SolicitarListaCliente();
    }
    /// <summary>
    /// Removing the listeners here stops a second OnEnable from adding duplicates, which would
    /// advance two pages per click.
    /// </summary>
    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }
    public void SolicitarListaCliente()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarClientes();
    }

    /// <summary>
    /// Looks up the client by rut and picks the detail query from its type. Particular and
    /// Colaborador both use the person query. OnCargaScreen is raised after the call, and also when
    /// the type matches no case.
    /// </summary>
    public void ConsutlarMasDatosCliente(string rut)
    {
        clienteSeleccionado = DataManager.Instance.ObtenerClientePorRut(rut);
        switch ((tipo_cliente)clienteSeleccionado.id_tipoCliente)
        {
            case tipo_cliente.Empresa:
                Debug.Log("Empresa");
                ApiController.Instance.ConsultarDatosEmpresa(rut);
                break;
            case tipo_cliente.Particular:
                ApiController.Instance.ConsultarDatosPersona(rut);
                Debug.Log("Particular");
                break;
            case tipo_cliente.Colaborador:
                ApiController.Instance.ConsultarDatosPersona(rut);
                Debug.Log("Colaborador");
                break;
        }
        OnCargaScreen.Raise();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }
    /// <summary>
    /// Builds a fresh Paginacion from the total, so the view starts from a new window, and then
    /// draws it.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
        ActualizarPagina();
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


    public void RespuestaConsulta(string _string)
    {
        Debug.Log(_string);
        OutConsultaText.text = _string;
    }


    /// <summary>
    /// Shows only DataManager.clienteConsultado as row 1 of a one-item pagination, with both page
    /// buttons disabled. If no client was consulted, the table stays empty.
    /// </summary>
    public void ListarCliente()
    {
        LimpiarLista();
        paginacion = new Paginacion(1, elementosPorPagina);
        totalElementosText.text = "1";
        botonPaginaAnterior.interactable = false;
        botonPaginaSiguiente.interactable = false;
        ActualizarTextoPaginacion();
        if (DataManager.Instance.clienteConsultado != null)
        {
            var c = DataManager.Instance.clienteConsultado;
            FilaCliente fila = Instantiate(clientePrefab, ColumnTransform);
            PopularDatosCliente(1, fila, c);
            fila.Background.color = evenColor;
        }
    }


    public void ListarClientes()
    {
        LimpiarLista();

        // With no clients the method returns before ClientesActuales and the pagination change, so
        // the previous values stay in place.
        if (DataManager.Instance.clientes.Count == 0)
        {
            RespuestaConsulta("0 Clietnes encontrados.");
            return;
        }
        ClientesActuales = DataManager.Instance.clientes;
        ClientesRegistrados = ClientesActuales;
        InicializarPaginacion(ClientesActuales.Count);
        ActualizarPagina();

    }

    /// <summary>
    /// Clears the rows, sets button state from the window's edges, and creates one row for each
    /// index in [inicio, fin).
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarLista();
        if (ClientesActuales.Count == 0)
        {
            RespuestaConsulta("0 Clientes encontrados.");
            return;
        }
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int rowPosition;
        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal();
        for (int i = inicio; i < fin; i++)
        {
            Cliente c = ClientesActuales[i];
            FilaCliente fila = Instantiate(clientePrefab, ColumnTransform);
            // Row numbers count across all pages, not within one page. With 10 per page, the first
            // row of the second page has i = 10 and shows 11.
            rowPosition = i + 1;
            PopularDatosCliente(rowPosition, fila, c);
            // Colour follows the index across the whole list, so the first row of every page (i =
            // 0, 10, 20…) uses evenColor.
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }
            else
            {
                fila.Background.color = oddColor;
            }


        }
        ActualizarTextoPaginacion();
    }

    /// <summary>
    /// Copies the client fields into the row's text components. The boolean credit and status
    /// fields become Si/No and De Alta/De Baja.
    /// </summary>
    private void PopularDatosCliente(int pos, FilaCliente f, Cliente c)
    {
        f.Numero.text = pos.ToString();
        f.IdCliente.text = c.id.ToString();
        f.Tipo.text = ParseTipoCliente(c.id_tipoCliente);
        f.Rut.text = c.id_rut.ToString();
        f.Nombre.text = c.nombre.ToString();
        f.Email.text = c.email.ToString();
        f.Telefono.text = c.telefono_principal.ToString();
        f.Credito.text = c.posee_credito ? "Si" : "No";
        f.Estado.text = c.estado ? "De Alta" : "De Baja";

        // Stores the rut on the row separately from its display text.
        f.SetRut(c.id_rut);
    }

    /// <summary>
    /// Child 0 of ColumnTransform is kept, and only children after it are removed.
    /// </summary>
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1)
        {

            // Unity's Destroy takes effect at the end of the frame, so childCount does not shrink
            // while this loop runs.
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Resets the pagination to zero items and shows 0 in all counters, with both buttons disabled.
    /// </summary>
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    /// <summary>
    /// Maps a numeric type id to its label, and any other number gets no label text.
    /// </summary>
    public string ParseTipoCliente(int num)
    {
        string s = "";
        switch (num)
        {
            case (int)tipo_cliente.Empresa:
                return "Empresa";

            case (int)tipo_cliente.Particular:
                return "Particular";

            case (int)tipo_cliente.Colaborador:
                return "Colaborador";

            default:
                return s;

        }
    }




}
