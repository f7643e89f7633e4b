/// <summary>
/// Pairs a service id with a branch id.
/// </summary>
public class DescuentoServicioSucursalViewModel
{
    public int IdServicio { get; set; }
    public int IdSucursal { get; set; }
}
