/// <summary>
/// Pairs a product id with a branch id.
/// </summary>
public class DescuentoProductoSucursalViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
}
