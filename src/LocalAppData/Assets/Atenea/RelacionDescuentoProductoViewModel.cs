/// <summary>
/// Pairs a discount id with a product id.
/// </summary>
public class RelacionDescuentoProductoViewModel
{
    public int IdDescuento { get; set; }
    public int IdProducto { get; set; }
}
