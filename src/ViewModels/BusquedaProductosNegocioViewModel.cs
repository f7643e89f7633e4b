/// <summary>
/// Product search filter for one branch. Descripcion, Codigo and NParte are nullable, so each can
/// be left out.
/// </summary>
public class BusquedaProductosNegocioViewModel
{
    public int IdSucursal { get; set; }
    public string? Descripcion { get; set; }
    public int? Codigo { get; set; }
    public string? NParte { get; set; }
}
