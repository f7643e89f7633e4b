/// <summary>
/// Identifies one product at one branch and stock location by their three ids.
/// </summary>
public class IdProductoSucursalUbicacionViewModel
{
    public int IdProducto { get; set; }
    public int IdSucursal { get; set; }
    public int IdUbicacionStock { get; set; } 
}
