/*
 * Row for a product in a sale listing. It stores product and stock-location ids, raises a detail
 * event with the product id, and adds to the cart only with positive stock, otherwise showing a
 * message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class FilaProductoVenta : MonoBehaviour
{
    public TMP_Text Numero, CodInterno, CodProveedor, Descripcion, Medida, Stock, Ubicacion;
    public TMP_Text Precio;
    /// <summary>
    /// Fully qualified because the imported UnityEngine.UIElements also defines an Image type.
    /// </summary>
    [SerializeField] public UnityEngine.UI.Image Background;
    [SerializeField] private GameEventIntIntSO AgregarProductoACarro;
    [SerializeField] private GameEventIntSO VistaDetalle;
    public GameEventStringSO Modal;
    private int idProducto;
    private int idUbicacionStock;
    /// <summary>
    /// Must be set before AgregarProducto; a value of zero or less blocks adding to the cart.
    /// </summary>
    public int StockAmount;

    public void SetId(int _id)
    {
        idProducto = _id;
    }

    public void SetIdUbicacionStock(int _id)
    {
        idUbicacionStock = _id;
    }

    public void VerVistaDetalle()
    {
        VistaDetalle.Raise(idProducto);
    }
    
    public void AgregarProducto()
    {
        if (StockAmount > 0)
        {
            AgregarProductoACarro.Raise(idProducto, idUbicacionStock);
        }
        else
        {
            Modal.Raise("Stock Insuficiente");
        }
    }


}
