/// <summary>
/// Holds a rut and password, both starting as empty strings.
/// </summary>
public class LoginClientViewModel
{
    public string rut { get; set; }  = string.Empty;
    public string password { get; set; } = string.Empty;
}
