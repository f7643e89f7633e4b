/// <summary>
/// Field-only holder for a company client's rut, razon_social, giro, address, phones, email,
/// password, id_tipoCliente and two integer link ids.
/// </summary>
public class ClienteEmpresa
{
    public string rut;
    public string razon_social;
    public string giro;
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
