/// <summary>
/// Holds the branch id for a list-item lookup by branch.
/// </summary>
public class ListaItemPorSucursalViewModel
{
    public int IdSucursal { get; set; }
}
