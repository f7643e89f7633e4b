/// <summary>
/// Pairs a discount id with a service id.
/// </summary>
public class RelacionDescuentoServicioViewModel
{
    public int IdDescuento { get; set; }
    public int IdServicio { get; set; }
}
