using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaItem : MonoBehaviour
{
    public TMP_Text CodInterno;
    public TMP_Text Descripcion;
    public TMP_Text PrecioUnitario;
    public TMP_Text Descuento;
    public TMP_Text Tipo;
    public TMP_Text DescuentoTotal;
    public TMP_InputField cantidad;
    public TMP_Text Valor;

    public int stockDisponible;
    [SerializeField] private GameEventSO ActualizarTotales;
    [SerializeField] public Image Background;

    public Item thisItem;

    public delegate void RemoverItemDelegate(Item item);
    public RemoverItemDelegate OnRemoverItem;

    public delegate void IncremenetarCantidadDelegate(int tipo, int idItem, int? idUbicacionStock);
    public IncremenetarCantidadDelegate OnIncrement;

    public delegate void DecrementarCantidadDelegate(int tipo, int idItem, int? idUbicacionStock);
    public DecrementarCantidadDelegate OnDecrement;

    public delegate void ActualizarValorDelegate(Item _item, int valor);
    public ActualizarValorDelegate OnActualizarValor;

    public delegate void ActualizarDesripcionDelegate(Item _item, string valor);
    public ActualizarDesripcionDelegate OnActualizarDesripcion;



    [SerializeField] private GameEventIntSO BuscarDescuentoProducto;
    [SerializeField] private GameEventIntSO BuscarDescuentoServicio;
    public GameEventStringSO Modal;


    public int cantidadItem = 1;
    public Button boorarBoton;
    public Button descuentoBoton;
    public Button incrementBoton;
    public Button decrementBoton;

    public void BloquearEdicion()
    {
        boorarBoton.interactable = false;
        descuentoBoton.interactable = false;
        incrementBoton.interactable = false;
        decrementBoton.interactable = false;
    }

    // Método para incrementar la cantidad
    public void IncrementarCantidad()
    {
        // Verificar si la cantidad actual es menor al stockDisponible
        if (cantidadItem < this.stockDisponible)
        {
            OnIncrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
        else
        {
            Modal.Raise("Stock insuficiente"); // Mensaje si la cantidad supera el stock
        }
    }


    // Método para decrementar la cantidad
    public void DecrementarCantidad()
    {
        if (cantidadItem > 1)
        {
            OnDecrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
    }

    // Remover este ítem de la lista
    public void RemoverItem()
    {
        OnRemoverItem?.Invoke(thisItem); // Invocar el método en el VentaHandler
    }

    // Método para buscar descuentos aplicables
    public void BuscarDescuentos()
    {
        if (thisItem.IdTipoItem == 1)
        {
            BuscarDescuentoProducto.Raise(thisItem.Codigo.Value);
        }
        else if (thisItem.IdTipoItem == 2)
        {
            // aqui buscar descuento Servicio;
            BuscarDescuentoServicio.Raise(thisItem.Codigo.Value);
        }
    }

    // Método para recalcular el valor total (en pesos) en función del precio unitario y la cantidad
    public void CalcularValor()
    {
        // Calcular el valor basado en la cantidad y el precio unitario
        decimal ValorItem = (decimal)this.cantidadItem * thisItem.PrecioUnitario;
        // Formatear como pesos (con separador de miles y sin decimales)
        Valor.text = ValorItem.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("es-ES"));
    }
}
