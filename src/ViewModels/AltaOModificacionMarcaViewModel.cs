/// <summary>
/// Brand create-or-modify data with a nullable Id and a name that defaults to empty.
/// </summary>
public class AltaOModificacionMarcaViewModel
{
    public int? Id { get; set; }
    public string Nombre { get; set; } = string.Empty;
}
