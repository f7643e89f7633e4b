/// <summary>
/// Property bag for a collaborator's personal, contact, cargo and branch data; most strings start
/// as empty rather than null, except FechaNacimiento, TelefonoSecundario and Password, which start
/// null.
/// </summary>
public class AltaColaboradorPersonaViewModel
{
    public int? IdColaborador { get; set; }
    public string RutPersona { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string FechaNacimiento { get; set; }
    public string Direccion { get; set; } = string.Empty;
    public string Comuna { get; set; } = string.Empty;
    public string Ciudad { get; set; } = string.Empty;
    public string TelefonoPrincipal { get; set; } = string.Empty;
    public string TelefonoSecundario { get; set; }
    public string Email { get; set; } = string.Empty;
    public int IdCargo { get; set; }
    public int IdSucursal { get; set; }
    /// <summary>
    /// Nullable but starts as true, so it is null only when explicitly set so.
    /// </summary>
    public bool? Estado { get; set; } = true;
    public string Password { get; set; }

}
