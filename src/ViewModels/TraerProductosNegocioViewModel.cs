/// <summary>
/// Holds the single branch id used to fetch product pricing.
/// </summary>
public class TraerProductosNegocioViewModel
{
    public int IdSucursal { get; set; }
}
