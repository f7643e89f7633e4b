/// <summary>
/// Origin create-or-modify data. The parameterless constructor leaves Id null and Nombre empty; the
/// other constructor sets both.
/// </summary>
public class AltaOModificacionOrigenViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; } = string.Empty;

    public AltaOModificacionOrigenViewModel()
    {
    }

    public AltaOModificacionOrigenViewModel(int? id, string nombre)
    {
        Id = id;
        Nombre = nombre;
    }
}
