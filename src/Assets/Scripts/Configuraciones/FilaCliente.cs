/*
 * A list row for one client: its text fields are filled by whoever builds the row, and
 * ModificarCliente raises the modificarCliente string event carrying the value stored by SetRut.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class FilaCliente : MonoBehaviour
{
    public TMP_Text Numero;
    public TMP_Text IdCliente;
    public TMP_Text Tipo;
    public TMP_Text Rut;
    public TMP_Text Nombre;
    public TMP_Text Email;
    public TMP_Text Telefono;
    public TMP_Text Credito;
    public TMP_Text Estado;

    [SerializeField]
    public Image Background;

    private tipo_cliente tipo;
    [SerializeField]
    private GameEventStringSO modificarCliente;
    private string rutCliente;

    public void SetRut(string _rut)
    {
        rutCliente = _rut;
    }

    public void SetTipo(tipo_cliente _tipo)
    {
        tipo = _tipo;
    }

    public void ModificarCliente()
    {
        // SetRut must run before this, because rutCliente starts as null and would be raised as
        // null.
        modificarCliente.Raise(rutCliente);
    }
}
