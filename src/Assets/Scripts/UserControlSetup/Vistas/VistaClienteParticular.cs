/*
 * Runs the individual-client form in the same way as the company form. It offers an add mode, and
 * an edit mode that loads DataManager.Instance.ParticularConsultado into the fields. On submit it
 * validates them into a fresh ClienteParticular, which either goes to
 * ApiController.Instance.AltaClienteParticular or produces a warning raised through Modal. The
 * warning field is shared: ValidarFormularioClienteParticular fills it and AltaCliente trims it,
 * so they must run in that order. This form checks the secondary phone with the same rules as the
 * main phone, unlike the company form.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VistaClienteParticular : MonoBehaviour
{      
    #region CamposCliente
    [SerializeField] private TMP_Text Titulo;
    [Header("Campos")]
    [Space()]
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreCompleto_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private CustomDropdownWithScroll ComunaDropdown;
    [SerializeField] private CustomDropdownWithScroll CiudadDropdown;

    #endregion
    /// <summary>
    /// LimpiarFormulario and EnableDisableFields act only on this array; the single *_field
    /// references are used to read and write values.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    #region Botones
    [Header("Botones")]
    [Space()]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonAlta;
    [SerializeField] private GameObject BotonGuardar;
    [SerializeField] private GameObject BotonModificar;
    #endregion
    #region Eventos
    
    [Header("Eventos")]
    [Space()]

    #endregion
    public GameEventStringSO Modal;
    /// <summary>
    /// This object is rebuilt inside ValidarFormularioClienteParticular. That is why the add-mode
    /// setup does not need to reset it.
    /// </summary>
    private ClienteParticular clienteIngresado = new ClienteParticular();
    private DatosParticular ClienteParticularConsultado;

    string warning;


    public void CerrarDropdowns()
    {
        ComunaDropdown.CerrarDropdown();
        CiudadDropdown.CerrarDropdown();
    }
    /// <summary>
    /// Add mode: the form is cleared, every button in Botones is hidden, the RUT is made editable,
    /// and only BotonAlta is shown.
    /// </summary>
    public void FormularioAltaPersonaCliente(){
        
        Titulo.text = "Agregar Cliente";
        LimpiarFormulario();
        DesactivarBotones();    
        Rut_field.SetInteractable(true);
        BotonAlta.SetActive(true);
        CerrarDropdowns();
    }
    public void FormularioModificarPersonaCliente(){

        Titulo.text = "Modificar datos de Cliente";
        LimpiarFormulario();
        // Loading runs after LimpiarFormulario so the filled values survive the clearing.
        CargarDatosPersonaCliente();
        DesactivarBotones();  
        EnableDisableFields(true);

        // This is set after EnableDisableFields(true) so the RUT stays locked even if Rut_field is
        // also in Campos.
        Rut_field.SetInteractable(false);
        BotonGuardar.SetActive(true);
        CerrarDropdowns();
    }
    public void CargarDatosPersonaCliente(){
        // Unlike the company form, DatosParticular is flat, so no nested contact or address object
        // is dereferenced.
        ClienteParticularConsultado = DataManager.Instance.ParticularConsultado;
        Rut_field.SetInput(ClienteParticularConsultado.id_rut);
        NombreCompleto_field.SetInput(ClienteParticularConsultado.nombre);
        Email_field.SetInput(ClienteParticularConsultado.email);
        telefono_principal_field.SetInput(ClienteParticularConsultado.telefono_principal);
        telefono_secundario_field.SetInput(ClienteParticularConsultado.telefono_secundario);
        calle_field.SetInput(ClienteParticularConsultado.direccion);
        comuna_field.SetInput(ClienteParticularConsultado.comuna);
        ciudad_field.SetInput(ClienteParticularConsultado.ciudad);

        CerrarDropdowns();
    }

    public bool ValidarFormularioClienteParticular(){
        
        bool formularioValido = true;
        clienteIngresado = new ClienteParticular();
        
        warning = "Revisar los siguientes valores : ";


        string Rut = Rut_field.GetInput();
        string NombreCompleto = NombreCompleto_field.GetInput();

        string Calle = calle_field.GetInput();
        string Comuna = comuna_field.GetInput();
        string Ciudad= ciudad_field.GetInput();
        string TelefonoPrincipal = telefono_principal_field.GetInput();
        string TelefonoSecundario = telefono_secundario_field.GetInput();
        string Email = Email_field.GetInput();


        // The global:: prefix reaches the Rut class, which the local variable of the same name
        // hides here.
        if(Rut != "" && global::Rut.ValidaRut(Rut))
            clienteIngresado.rut = Rut; 
        else
        {
            warning += " Rut,";
            formularioValido = false;
        }
            

        
        if(Email != "" && EmailValidator.IsValidEmail(Email))
            clienteIngresado.email = Email; 
        else
        {
            warning += " Email,";
            formularioValido = false;
        }
            

        
        if(NombreCompleto != "")
            clienteIngresado.nombre_completo = NombreCompleto; 
        else
        {
            warning += " Nombre completo,";
            formularioValido = false;
        }
            

        
        // When CheckNumber fails, the messages show the cause. For example, "+56abc" gets the
        // length message, since it has 6 characters, fewer than 8, and the non-numeric message for
        // "56abc". "912345" gets the length message and the missing-'+' message.
        if(TelefonoPrincipal != "" && telefono_principal_field.CheckNumber(TelefonoPrincipal))
            clienteIngresado.telefono_principal = TelefonoPrincipal;
        else{ 
            
            if (TelefonoPrincipal.Length < 8)
                warning += " Telefono principal debe tener al menos 10 digitos despues del '+',";
            

            if (TelefonoPrincipal.StartsWith("+") && TelefonoPrincipal.Length > 1)
            {
                if(!(NumericValidator.IsNumeric(TelefonoPrincipal.Substring(1))))
                    warning += " Telefono principal solo debe tener números despues del '+',";
            }
            else
                warning += " Telefono principal debe incluir simbolo '+',";

            formularioValido = false;
        }
        // The secondary phone goes through the same diagnostics as the main one, but they still
        // run when it is empty.
        if(TelefonoSecundario != "" && telefono_secundario_field.CheckNumber(TelefonoSecundario))
            clienteIngresado.telefono_secundario = TelefonoSecundario;
        else{ 
            
            if (TelefonoSecundario.Length < 8)
                warning += " Telefono secundario debe tener al menos 10 digitos despues del '+',";
            

            if (TelefonoSecundario.StartsWith("+") && TelefonoSecundario.Length > 1)
            {
                if(!(NumericValidator.IsNumeric(TelefonoSecundario.Substring(1))))
                    warning += " Telefono secundario solo debe tener números despues del '+',";
            }
            else
                warning += " Telefono secundario debe incluir simbolo '+',";

            // Only a non-empty secondary phone can fail the form. Any text added to the warning
            // for an empty one is shown only when another field has already failed.
            if (TelefonoSecundario != "")
                formularioValido = false;
        }

            
        // Address fields are copied without validation.
        clienteIngresado.id_tipoCliente = (int)tipo_cliente.Particular;
        clienteIngresado.direccion = Calle;
        clienteIngresado.comuna = Comuna;
        clienteIngresado.ciudad = Ciudad;


        return formularioValido;
    }
    public void EnableDisableFields(bool _state)
    {
        foreach(Campo c in Campos)
            c.SetInteractable(_state);
    }
    public void ModificarFormulario()
    {
        EnableDisableFields(true);
    }
    public void LimpiarFormulario()
    {
        foreach(Campo c in Campos)
            c.LimpiarInput();
    }
    public void DesactivarBotones()
    {
        foreach(GameObject c in Botones)
            c.SetActive(false);
    }

    public void AltaCliente()
    {
        if(ValidarFormularioClienteParticular())
        {

            ApiController.Instance.AltaClienteParticular(clienteIngresado);

        }else{
            // The final character, normally the comma after the last rejected item, is replaced by
            // a period before the message is raised.
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }

}
