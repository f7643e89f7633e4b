/// <summary>
/// Field-only holder for an individual client's rut, name, birth date kept as a string, address,
/// phones, email, password and integer ids.
/// </summary>
public class ClienteParticular
{
    public string rut;
    public string nombre_completo;
    public string fecha_nacimiento;
    public string direccion;
    public string comuna;
    public string ciudad;
    public string telefono_principal;
    public string telefono_secundario;
    public string email;
    public int id_tipoCliente;
    public string password;
    public int id_direccion;
    public int id_contacto;
}
