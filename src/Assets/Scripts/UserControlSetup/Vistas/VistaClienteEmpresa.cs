/*
 * Runs the company-client form. It switches the panel between an add mode and an edit mode, and in
 * edit mode fills the fields from DataManager.Instance.EmpresaConsultada. On submit it reads every
 * Campo into a fresh ClienteEmpresa and either sends it to
 * ApiController.Instance.AltaClienteEmpresa or raises Modal with a list of rejected values. The
 * warning field is shared between ValidarFormularioClienteEmpresa, which builds it, and
 * AltaCliente, which trims and raises it, so validation must run first.
 */
using UnityEngine;
using TMPro;

public class VistaClienteEmpresa : MonoBehaviour
{      
    [SerializeField] private TMP_Text Titulo;
    #region CamposCliente

    [Header("Campos")]
    [Space()]
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreRazonSocial_field;
    [SerializeField] private Campo Giro_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    #endregion
    /// <summary>
    /// LimpiarFormulario and EnableDisableFields act only on this array, while values are read and
    /// written through the single *_field references, so a field left out here is neither cleared
    /// nor toggled.
    /// </summary>
    [SerializeField] private Campo[] Campos;
    [SerializeField] private CustomDropdownWithScroll ComunaDropdown;
    [SerializeField] private CustomDropdownWithScroll CiudadDropdown;
    #region Botones
    [Header("Botones")]
    [Space()]
    [SerializeField] private GameObject[] Botones;
    /// <summary>
    /// Each mode first hides everything in Botones and then shows one of these buttons.
    /// </summary>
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
    /// Replaced at the start of every validation, so values accepted in an earlier failed attempt
    /// never carry over into the API call.
    /// </summary>
    private ClienteEmpresa clienteIngresado = new ClienteEmpresa();
     private Empresa EmpresaConsultada;

    /// <summary>
    /// Holds the message from the last validation; each rejected value adds an item ending in a
    /// comma.
    /// </summary>
    string warning;
    


    public void CerrarDropdowns()
    {
        ComunaDropdown.CerrarDropdown();
        CiudadDropdown.CerrarDropdown();
    }



    /// <summary>
    /// The RUT is made editable only in this mode, because a new record needs one.
    /// </summary>
    public void FormularioAltaEmpresaCliente(){
        
        clienteIngresado = new ClienteEmpresa();
        Titulo.text = "Agregar Empresa";
        LimpiarFormulario();
        DesactivarBotones();    
        Rut_field.SetInteractable(true);
        BotonAlta.SetActive(true);
        CerrarDropdowns();
    }
    public void FormularioModificarEmpresaCliente(){

        Titulo.text = "Modificar datos de Empresa";
        LimpiarFormulario();
        // This runs after LimpiarFormulario so the loaded values are not wiped by the clearing.
        CargarDatosEmpresaCliente();
        EnableDisableFields(true);
        DesactivarBotones();  
        // This comes after EnableDisableFields(true); if Rut_field is in Campos, the reverse order
        // would make the RUT editable again.
        Rut_field.SetInteractable(false);
        BotonGuardar.SetActive(true);
        CerrarDropdowns();
    }
    public void CargarDatosEmpresaCliente(){
         // contacto and direccion are dereferenced directly, so if either is null the lines below
         // throw a NullReferenceException.
         EmpresaConsultada = DataManager.Instance.EmpresaConsultada;

        Rut_field.SetInput(EmpresaConsultada.rut_empresa);
        NombreRazonSocial_field.SetInput(EmpresaConsultada.razon_social);
        Giro_field.SetInput(EmpresaConsultada.giro);
        Email_field.SetInput(EmpresaConsultada.contacto.email);
        telefono_principal_field.SetInput(EmpresaConsultada.contacto.telefono_principal);
        telefono_secundario_field.SetInput(EmpresaConsultada.contacto.telefono_secundario);
        calle_field.SetInput(EmpresaConsultada.direccion.direccion);

        comuna_field.SetInput(EmpresaConsultada.direccion.comuna);

        ciudad_field.SetInput(EmpresaConsultada.direccion.ciudad);

        Debug.Log(EmpresaConsultada.contacto.email.ToString());
        CerrarDropdowns();
    }
    public bool ValidarFormularioClienteEmpresa(){
        
        bool formularioValido = true;
        clienteIngresado = new ClienteEmpresa();
        
        warning = "Revisar los siguientes valores : ";


        string Rut = Rut_field.GetInput();

        string NombreRazonSocial = NombreRazonSocial_field.GetInput();

        string Giro = Giro_field.GetInput();

        string Calle = calle_field.GetInput();
        string Comuna = comuna_field.GetInput();
        string Ciudad = ciudad_field.GetInput();

        string TelefonoPrincipal = telefono_principal_field.GetInput();
        string TelefonoSecundario = telefono_secundario_field.GetInput();
        string Email = Email_field.GetInput();


        // The global:: prefix is needed because the local string Rut hides the Rut class inside
        // this method.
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
            

        
        if(NombreRazonSocial != "")
            clienteIngresado.razon_social = NombreRazonSocial; 
        else
        {
            warning += " Nombre completo,";
            formularioValido = false;
        }
            

        
        // When CheckNumber rejects the number, the branch below names the likely causes. For
        // example, "912345" is shorter than 8 characters and has no '+', so it adds both of those
        // messages. "+56abc" adds the length message and the "only digits after '+'" message.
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
        // The secondary phone is optional, and an empty one leaves the form valid. When one is
        // given, it is checked with NumericValidator.IsNumericAndMinLength and a minimum of 9, not
        // with the field's CheckNumber.
        if(TelefonoSecundario != "")
        {
             if(NumericValidator.IsNumericAndMinLength(TelefonoSecundario, 9))
                clienteIngresado.telefono_secundario = TelefonoSecundario;
            else
            {
                warning += " Telefono secundario,";
                formularioValido = false;
            }
        }
        // Giro is optional; when it is empty the property stays at the value set by the
        // ClienteEmpresa constructor.
        if(Giro != "")
            clienteIngresado.giro = Giro;

            
        // The street, comuna and ciudad values are copied without any check, so empty strings
        // reach the request.
        clienteIngresado.id_tipoCliente = (int)tipo_cliente.Empresa;
        clienteIngresado.direccion = Calle;
        clienteIngresado.comuna = Comuna;
        clienteIngresado.ciudad = Ciudad;


        return formularioValido;
    }
    public void AltaCliente()
    {
        if(ValidarFormularioClienteEmpresa())
            ApiController.Instance.AltaClienteEmpresa(clienteIngresado);
        else
        {
            // The last character is swapped for a period, which turns the trailing comma of the
            // last item into an ending. For example, "...: Rut, Email," becomes "...: Rut,
            // Email.".
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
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
}
