/*
 * Runs the client part of a work-order form: it fills the inputs from a person or company looked
 * up in DataManager, checks what was typed into a ClienteGenerico, and turns the inputs on or off.
 * After each fill, OTHandler.CompletarTarea is called, and a person fill also locks the fields
 * when OTHandler reports the order as assigned or in process. GetCliente is how callers get the
 * result: it runs ValidarCliente and returns ClienteActual when the checks pass, or raises the
 * Modal event with the collected warning and returns null. Changing the client-type dropdown
 * resets both the form and the stored client.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClienteOTHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text Output_Text;
    [SerializeField] public OTHandler OTHandler;

    [Header("Campos Cliente")]
    [Space]
    [SerializeField] public TMP_Dropdown TipoCliente;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private CustomDropdownWithScroll CiudadScroll;
    [SerializeField] private CustomDropdownWithScroll ComunaScroll;
    [SerializeField] private Campo[] Campos;
    public TMP_InputField[] inputFields;
    public GameEventStringSO Modal;

    /// <summary>
    /// Built by ValidarCliente as a fixed prefix followed by comma-terminated items, and shown by
    /// GetCliente when validation fails.
    /// </summary>
    private string warning;
    /// <summary>
    /// The client being assembled; each field is set only as its check passes, and LimpiarCliente
    /// replaces the whole object.
    /// </summary>
    private ClienteGenerico ClienteActual = new ClienteGenerico();
    private Empresa EmpresaConsultada = new Empresa();
    private Persona ParticularConsultado = new Persona();

    public ConsultarCliente consultarCliente;
    public Button BuscarRut;

    private void OnEnable()
    {
        // The listener is added in OnEnable and removed in OnDisable, so it is attached only while
        // the component is enabled and is not stacked again when the object is re-enabled.
        TipoCliente.onValueChanged.AddListener(OnTipoClienteChanged);

    }

    private void OnDisable()
    {
        
        TipoCliente.onValueChanged.RemoveListener(OnTipoClienteChanged);

    }
    private void OnTipoClienteChanged(int value)
    {
        LimpiarCliente();
        AsignarTipoCliente();

    }

    public void cerrarDropdowns()
    {
        CiudadScroll.CerrarDropdown();
        ComunaScroll.CerrarDropdown();

    }
    public void PopulateClientePersonaData()
    {

        ParticularConsultado = DataManager.Instance.PersonaConsultada;

        this.Rut_field.SetInput(this.ParticularConsultado.rut_persona);
        this.NombreRazonSocial_field.SetInput(this.ParticularConsultado.nombre_completo);
        this.Email_field.SetInput(this.ParticularConsultado.Contacto.email);
        this.telefono_principal_field.SetInput(this.ParticularConsultado.Contacto.telefono_principal);
        this.calle_field.SetInput(this.ParticularConsultado.Direccion.direccion);
        this.comuna_field.SetInput(this.ParticularConsultado.Direccion.comuna);
        this.ciudad_field.SetInput(this.ParticularConsultado.Direccion.ciudad);
        this.telefono_secundario_field.SetInput(this.ParticularConsultado.Contacto.telefono_secundario);
        cerrarDropdowns();
        ClienteActual.TipoCliente = (int)tipo_cliente.Particular;
        // A value of -1 skips the lock entirely; otherwise only the Asignada and Enproceso states
        // disable the fields.
        int idEstado = OTHandler.IdEstadoOT();
        if(idEstado != -1)
        {
            if(idEstado == (int)EstadoOT.Asignada || idEstado == (int)EstadoOT.Enproceso)
            {
                Debug.LogWarning("DeshabilitarEdicion");
                DesabilitarCampos();
            }
        }
       
        OTHandler.CompletarTarea();
    }

    public void PopulateClienteEmpresaData()
    {
        Debug.LogWarning("PopulateClienteEmpresaData");
        EmpresaConsultada = DataManager.Instance.EmpresaConsultada;

        this.Rut_field.SetInput(this.EmpresaConsultada.rut_empresa);
        this.NombreRazonSocial_field.SetInput(this.EmpresaConsultada.razon_social);
        this.Email_field.SetInput(this.EmpresaConsultada.contacto.email);
        this.telefono_principal_field.SetInput(this.EmpresaConsultada.contacto.telefono_principal);
        this.calle_field.SetInput(this.EmpresaConsultada.direccion.direccion);
        this.comuna_field.SetInput(this.EmpresaConsultada.direccion.comuna);
        this.ciudad_field.SetInput(this.EmpresaConsultada.direccion.ciudad);
        cerrarDropdowns();
        ClienteActual.TipoCliente = (int)tipo_cliente.Empresa;
        // Unlike the person fill, this path does not set the secondary phone field and does not
        // check the order state.
        OTHandler.CompletarTarea();
    }




    public void LimpiarFormulario()
    {
        foreach (Campo campo in Campos)
        {
            campo.LimpiarInput();
        }
        Output_Text.text = "";
        cerrarDropdowns();

    }
    public bool ValidarCliente()
    {
        bool isValid = true;
        // Each failed check appends " Item," to this prefix, and GetCliente later trims the final
        // character.
        warning = "Revisar los siguientes valores : ";
        string rut = Rut_field.GetInput();
        string razonSocial = NombreRazonSocial_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telefono_principal = telefono_principal_field.GetInput();
        string telefono_secundario = telefono_secundario_field.GetInput();
        string email = Email_field.GetInput();

        // ConsultarTipoCliente returns 0 when the dropdown index is neither 0 nor 1, which counts
        // here as no type selected.
        if (ConsultarTipoCliente() != 0)
        {
            ClienteActual.TipoCliente = ConsultarTipoCliente();
        }
        else
        {
            warning += " Debe selecionar tipo de cliente,";
            isValid = false;
        }

        // An empty RUT fails without calling Rut.ValidaRut.
        if (rut != "" && Rut.ValidaRut(rut))
        {
            ClienteActual.RutCliente = rut;
        }
        else
        {
            warning += " Rut,";
            isValid = false;
        }

        if (razonSocial != "")
        {
            ClienteActual.NombreCliente = razonSocial;
        }
        else
        {
            warning += " Nombre completo,";
            isValid = false;
        }

        // On failure, more than one message can be appended: for "+56abc", the length of 6 is
        // below 8, which adds the length message, and it starts with '+' but "56abc" is not
        // numeric, which adds the numbers-only message.
        if (telefono_principal != "" && telefono_principal_field.CheckNumber(telefono_principal))
        {
            ClienteActual.TelefonoCliente = telefono_principal;
        }
        else
        {
            if (telefono_principal.Length < 8)
            {
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            }
            if (telefono_principal.StartsWith("+") && telefono_principal.Length > 1)
            {
                if (!NumericValidator.IsNumeric(telefono_principal.Substring(1)))
                {
                    warning += " Telefono principal solo debe tener números despues del '+',";
                }
            }
            else
            {
                warning += " Telefono principal debe incluir simbolo '+',";
            }

            isValid = false;
        }

        // Failures here add text to the warning but leave isValid unchanged, so the secondary
        // phone alone never makes GetCliente return null, and its messages are shown only when
        // another check fails.
        if (telefono_secundario != "" && telefono_secundario_field.CheckNumber(telefono_secundario))
        {

            ClienteActual.TelefonoSecundarioCliente = telefono_secundario;


        }
        else
        {
            if (telefono_secundario.Length < 8)
            {
                warning += " Telefono secundario debe tener al menos 10 digitos despues del '+',";

            }
            if (telefono_secundario.StartsWith("+") && telefono_secundario.Length > 1)
            {
                if (!NumericValidator.IsNumeric(telefono_secundario.Substring(1)))
                {
                    warning += " Telefono secundario solo debe tener números despues del '+',";
                }

            }
            else
            {
                warning += " Telefono secundario debe incluir simbolo '+',";
            }


        }

        // Email, street, comuna and city are copied with no checks, even when empty.
        ClienteActual.EmailCliente = email;
        ClienteActual.DireccionCliente = calle;
        ClienteActual.ComunaCliente = comuna;
        ClienteActual.CiudadCliente = ciudad;


        return isValid;
    }

    public void LimpiarCliente()
    {
        // A fresh instance keeps values from a previous client from carrying over into the next
        // one.
        ClienteActual = new ClienteGenerico();
        Rut_field.LimpiarInput();

        LimpiarFormulario();
    }

    public ClienteGenerico GetCliente()
    {
        if (ValidarCliente())
        {

            return ClienteActual;

        }
        // Replaces the last character with a period: a warning ending in " Rut," becomes one
        // ending in " Rut.".
        warning = warning.Substring(0, warning.Length - 1) + ".";
        Modal.Raise(warning);
        return null;

    }

    /// <summary>
    /// Maps dropdown index 0 to Particular and 1 to Empresa; any other index gives 0.
    /// </summary>
    public int ConsultarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            return (int)tipo_cliente.Particular;

        }
        else if (TipoCliente.value == 1)
        {
            return (int)tipo_cliente.Empresa;

        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Uses the same mapping as ConsultarTipoCliente, but leaves TipoCliente unchanged for any
    /// other index.
    /// </summary>
    public void AsignarTipoCliente()
    {
        if (TipoCliente.value == 0)
        {
            ClienteActual.TipoCliente = (int)tipo_cliente.Particular;

        }
        else if (TipoCliente.value == 1)
        {
            ClienteActual.TipoCliente = (int)tipo_cliente.Empresa;

        }
    }

    /// <summary>
    /// Besides the form inputs, this also disables the lookup button and the type dropdown of
    /// consultarCliente, so the client being looked up cannot change either.
    /// </summary>
    public void DesabilitarCampos()
    {
        foreach (Campo item in Campos)
        {
            item.SetInteractable(false);
        }
        this.Rut_field.SetInteractable(false);
        this.consultarCliente.BotonConsulta.interactable = false;
        this.consultarCliente.TipoCliente.interactable = false;
    }

    public void HabilitarCampos()
    {
        foreach (Campo item in Campos)
        {
            item.SetInteractable(true);
        }
        this.Rut_field.SetInteractable(true);
        this.consultarCliente.BotonConsulta.interactable = true;
        this.consultarCliente.TipoCliente.interactable = true;
    }

    public void RespuestaConsulta(string _string)
    {
        Output_Text.text = _string;
    }
}



/// <summary>
/// Plain data that GetCliente hands to callers; RUT, name and main phone start as empty strings,
/// while the other strings stay null until ValidarCliente assigns them, and IdCliente is never set
/// here.
/// </summary>
[System.Serializable]
public class ClienteGenerico
{
    public int? IdCliente { get; set; }
    public string RutCliente { get; set; } = string.Empty;
    public string NombreCliente { get; set; } = string.Empty;
    public string TelefonoCliente { get; set; } = string.Empty;
    public ClienteGenerico()
    {

    }
    public int TipoCliente { get; set; }
    public string DireccionCliente { get; set; }
    public string ComunaCliente { get; set; }
    public string CiudadCliente { get; set; }
    public string TelefonoSecundarioCliente { get; set; }
    public string EmailCliente { get; set; }
}
