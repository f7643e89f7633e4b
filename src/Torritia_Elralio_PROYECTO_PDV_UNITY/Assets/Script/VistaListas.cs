using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Linq;


public  class VistaListas : MonoBehaviour
{
    [SerializeField] public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;
    
    public FillaCarro filaCarro;

    [Header("Paginacion Productos")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;                                    // Texto para la página actual
    [SerializeField] private TMP_Text TotalPaginasText;                                    // Texto para el total de páginas
    [SerializeField] private TMP_Text totalElementosText;                                  // Texto para denotar la cantidad de elementos encontrados
    [SerializeField] private Button botonPaginaSiguiente;                                              // Botón para ir a la siguiente página
    [SerializeField] private Button botonPaginaAnterior;                                               // Botón para ir a la página anterior
    private Paginacion paginacion;                                                         // Instancia de la clase Paginacion
    [SerializeField] private int elementosPorPagina = 10;                                  // Número de elementos por página

    public Transform CarrosTransform;

    public GameEventStringSO Modal;

    private List<ListaItem> Listas = new List<ListaItem>();


    #region Paginacion
    private void OnEnable()
    {
        // Añade listeners a los botones de paginación
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        // Remueve listeners de los botones de paginación
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarListas()
    {
            ApiController.Instance.ObtenerListasPorSucursal(DataManager.Instance.sucursalActual.id);
    }

    public void LimpiarLista()
    {
        if (CarrosTransform.childCount > 1)
        {
            for (int i = 1; i < CarrosTransform.childCount; i++)
            {
                Destroy(CarrosTransform.GetChild(i).gameObject);
            }
        }
    }

    public void ActualizarListaCarros()
    {
        Listas = DataManager.Instance.listas;
        ListarCarros();
    }

     public void ListarCarros()
    {
        LimpiarLista();

        if (Listas.Count == 0)
        {
            Modal.Raise("0 Carros encontrados.");
            return;
        }
        // Inicializamos la paginación con la cantidad total de carros
        InicializarPaginacion(Listas.Count);
        ActualizarPagina();
    }
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void ActualizarPagina()
    {
        LimpiarLista(); // Asegúrate de limpiar la lista antes de actualizar

        if (Listas.Count == 0)
        {
            Modal.Raise("0 Carros encontrados.");
            return;
        }

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // Calcula el índice de inicio y fin para elementos a mostrar
        int inicio = paginacion.ObtenerIndiceInicio();
        int fin = paginacion.ObtenerIndiceFinal(); // Usa el método de la clase Paginacion

        Debug.Log("Listar Carros");
        for (int i = inicio; i < fin; i++)
        {
            ListaItem item = Listas[i];
            // Creamos la fila del POS
            FillaCarro fila = Instantiate(filaCarro, CarrosTransform);
            // Instanciamos los datos en la fila
            int pos = i + 1;
            PopularDatosCarro(pos, fila, item);
            // Dependiendo si la posicion es par o impar la pintamos de un color
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor; // Color para filas pares
            }
            else
            {
                fila.Background.color = oddColor; // Color para filas impares
            }
        }
        ActualizarTextoPaginacion();
    }


    private void PopularDatosCarro(int pos, FillaCarro f, ListaItem  l)
    {
        f.Id.text = l.IdListaItem.ToString();
        f.Comentario.text = l.Comentario;
        f.Fecha.text = l.FechaModificacion.ToString("yyyy-MM-dd");
        f.Items.text = l.Items.Count.ToString();
        f.SetId(l.IdListaItem.Value);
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

    #endregion
}
