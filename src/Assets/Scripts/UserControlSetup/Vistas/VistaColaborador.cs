/*
 * Drives a collaborator form with two modes: adding, started by FormularioAltaColaborador, and
 * editing, started by ModificarColaborador with an id that is looked up in DataManager. Both modes
 * clear the inputs and hide every button in Botones, then show only the button for that mode;
 * editing also fills the fields and dropdowns from the fetched record. AltaColaborador validates
 * the inputs into a fresh view model and either passes it to ApiController or raises the collected
 * warning through the Modal event. ValidarFormularioColaborador treats a non-empty code field as
 * an edit of ColaboradorConsultado, so that field must stay empty in add mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class VistaColaborador : MonoBehaviour
{      
    [SerializeField] private TMP_Text Titulo;
    #region CamposCliente

    [Header("Campos Persona")]
    [Space()]
    [SerializeField] private Campo Codigo_field;
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo NombreCompleto_field;
    [SerializeField] private Campo Email_field;
    [SerializeField] private Campo telefono_principal_field;
    [SerializeField] private Campo telefono_secundario_field;
    [SerializeField] private Campo calle_field;
    [SerializeField] private Campo comuna_field;
    [SerializeField] private Campo ciudad_field;
    [SerializeField] private Campo Password_field;
    /// <summary>
    /// Fields that LimpiarFormulario, EnableDisableFields and CheckFields loop over; a Campo left
    /// out of this array is not cleared, enabled or checked by them.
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
    public GameObject BuscadorRut;
    public GameEventStringSO Modal;
    #endregion
    [SerializeField] private TMP_InputField passwordInputField;
    [SerializeField] private Toggle showPasswordToggle;
    /// <summary>
    /// Replaced with a new instance on every validation, so values from an earlier failed attempt
    /// do not carry over.
    /// </summary>
    private AltaColaboradorPersonaViewModel ColaboradorIngresado = new AltaColaboradorPersonaViewModel();
     private Colaborador ColaboradorConsultado;
     private Persona PersonaEncontrada;
    /// <summary>
    /// Each failed check appends a label ending in a comma; AltaColaborador turns that final comma
    /// into a period.
    /// </summary>
    string warning;
    #endregion
    #region Dropdown
    [Header("Dropdown")]
    [Space()]
    [SerializeField] private DropdownControllerWithSearch CargoDropdown;
    [SerializeField] private DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] private TMP_Dropdown Estado;
    [SerializeField] private GameObject EstadoDropdown; // Dropdown alta de baja
    #endregion
    /// <summary>
    /// Dropdown options are rebuilt from DataManager each time the view is enabled, so cargos or
    /// sucursales loaded since the last time appear.
    /// </summary>
    private void OnEnable()
    {
        PopulateDropdownCargos();
        PopulateDropdownSucursales();
        
        // Inicializa el estado del toggle basado en el contenido inicial del campo de contraseña
        showPasswordToggle.isOn = passwordInputField.contentType != TMP_InputField.ContentType.Password;
        showPasswordToggle.onValueChanged.AddListener(OnToggleValueChanged);
    }
    /// <summary>
    /// Copies DataManager.PersonaConsultada into the person fields. Contacto and Direccion are read
    /// without checks, so the found person must have both. The code, password and dropdowns are
    /// left unchanged.
    /// </summary>
    public void PersonaEcontrada()
    {
        PersonaEncontrada = DataManager.Instance.PersonaConsultada;

        Rut_field.SetInput(PersonaEncontrada.rut_persona);
        NombreCompleto_field.SetInput(PersonaEncontrada.nombre_completo);
        Email_field.SetInput(PersonaEncontrada.Contacto.email);
        telefono_principal_field.SetInput(PersonaEncontrada.Contacto.telefono_principal);
        telefono_secundario_field.SetInput(PersonaEncontrada.Contacto.telefono_secundario);
        calle_field.SetInput(PersonaEncontrada.Direccion.direccion);
        comuna_field.SetInput(PersonaEncontrada.Direccion.comuna);
        ciudad_field.SetInput(PersonaEncontrada.Direccion.ciudad);
    }
    
    /// <summary>
    /// Rut stays editable and the rut search is shown so an existing person can be looked up. The
    /// code field is hidden, which makes validation treat the record as new.
    /// </summary>
    public void FormularioAltaColaborador(){
        
        Titulo.text = "Agregar Colaborador";
        Rut_field.SetInteractable(true);
        BuscadorRut.SetActive(true);
        LimpiarFormulario();
        DesactivarBotones();    
        BotonAlta.SetActive(true);
        Codigo_field.gameObject.SetActive(false);
        EnableDisableFields(true);
        CheckFields();

        //ocultar dropdown
        EstadoDropdown.SetActive(false);
    }


    /// <summary>
    /// Title example: the name "juan perez soto" gives "Modificar Colaborador - [ JPS ]". Rut and
    /// code are locked after EnableDisableFields(true), so they stay read-only even if they are
    /// part of Campos.
    /// </summary>
    public void ModificarColaborador(int _id){
        ColaboradorConsultado = DataManager.Instance.ObtenerColaboradorPorId(_id);
        Titulo.text = "Modificar Colaborador - [ " + ObtenerIniciales(ColaboradorConsultado.Persona.nombre_completo)+ " ]";
        LimpiarFormulario();
        BuscadorRut.SetActive(false);
        LimpiarFormulario();
        DesactivarBotones();  
        EstadoDropdown.SetActive(true);
        CargarDatosColaborador();
        EnableDisableFields(true);
        Rut_field.SetInteractable(false);
        Codigo_field.gameObject.SetActive(true);
        Codigo_field.SetInteractable(false);
        BotonGuardar.SetActive(true);

    }

    /// <summary>
    /// ColaboradorConsultado must be set first, which ModificarColaborador does. The password goes
    /// directly into passwordInputField. The boolean estado is shown through the "De Alta" and "De
    /// Baja" labels.
    /// </summary>
    public void CargarDatosColaborador(){
        Codigo_field.SetInput((ColaboradorConsultado.id).ToString());

        Rut_field.SetInput(ColaboradorConsultado.rut_persona);
        NombreCompleto_field.SetInput(ColaboradorConsultado.Persona.nombre_completo);
        Email_field.SetInput(ColaboradorConsultado.Persona.Contacto.email);
        telefono_principal_field.SetInput(ColaboradorConsultado.Persona.Contacto.telefono_principal);
        telefono_secundario_field.SetInput(ColaboradorConsultado.Persona.Contacto.telefono_secundario);
        calle_field.SetInput(ColaboradorConsultado.Persona.Direccion.direccion);
        comuna_field.SetInput(ColaboradorConsultado.Persona.Direccion.comuna);
        ciudad_field.SetInput(ColaboradorConsultado.Persona.Direccion.ciudad);
        passwordInputField.text = ColaboradorConsultado.password;


        CargoDropdown.SelectById(ColaboradorConsultado.id_cargo);
        SucursalDropdown.SelectById(ColaboradorConsultado.id_sucursal);
        SetDropdownValue(Estado, ColaboradorConsultado.estado );

    }
    public void PopulateDropdownCargos()
    {

        // Each cargo becomes an option labelled with its name and carrying its id, so
        // CargoDropdown.SelectedId later yields a cargo id.
        var options = DataManager.Instance.Cargos.Select(cargo => new DropdownOption(cargo.cargo, cargo.id)).ToList();
        CargoDropdown.SetOptions(options);

    } 
    public void PopulateDropdownSucursales()
    {
        var options = DataManager.Instance.sucursales.Select(sucursal => new DropdownOption(sucursal.Nombre, sucursal.id)).ToList();
        SucursalDropdown.SetOptions(options);
    } 
    /// <summary>
    /// Every check runs even after one fails, so the warning lists every problem at once. Rut,
    /// email, name, main phone, street, comuna, ciudad, cargo and sucursal are required. Example:
    /// with an empty name and no cargo, warning ends "Nombre completo, Debe seleccionar Cargo," and
    /// the method returns false.
    /// </summary>
    public bool ValidarFormularioColaborador(){
        
        bool formularioValido = true;
        
        warning = "Revisar los siguientes valores : ";

        ColaboradorIngresado = new AltaColaboradorPersonaViewModel();

        // The id comes from ColaboradorConsultado, not from the code text. Estado is set only for
        // edits; for a new record IdColaborador is null and Estado keeps its default.
        if (!string.IsNullOrEmpty(Codigo_field.GetInput())){
            ColaboradorIngresado.IdColaborador = ColaboradorConsultado.id; //cod colaborador
            ColaboradorIngresado.Estado = ParseDropdownToBool(Estado);
        }else{
            ColaboradorIngresado.IdColaborador = null;
        }

        string Rut = Rut_field.GetInput();

        string NombreCompleto = NombreCompleto_field.GetInput();

        string Calle = calle_field.GetInput();
        string Comuna = comuna_field.GetInput();
        string Ciudad= ciudad_field.GetInput();

        string TelefonoPrincipal = telefono_principal_field.GetInput();
        string TelefonoSecundario = telefono_secundario_field.GetInput();
        string Email = Email_field.GetInput();

        string Password = Password_field.GetInput();

         // An empty password leaves Password unset instead of sending an empty string.
         if (!string.IsNullOrEmpty(Password))
            ColaboradorIngresado.Password = Password;



        // global:: is needed because the local variable Rut hides the Rut type's name.
        if(Rut != "" && global::Rut.ValidaRut(Rut))
            ColaboradorIngresado.RutPersona = Rut; 
        else
        {
            warning += " Rut invalido,";
            formularioValido = false;
        }
            

        
        if(Email != "" && EmailValidator.IsValidEmail(Email))
            ColaboradorIngresado.Email = Email; 
        else
        {
            warning += " Email,";
            formularioValido = false;
        }
            

        
        if(NombreCompleto != "")
            ColaboradorIngresado.NombreCompleto = NombreCompleto;
        else
        {
            warning += " Nombre completo,";
            formularioValido = false;
        }
            

        
        if(TelefonoPrincipal != "" && telefono_principal_field.CheckNumber(TelefonoPrincipal))
            ColaboradorIngresado.TelefonoPrincipal = TelefonoPrincipal;
        else
        {
            warning += " Teléfono principal incorrecto,";
            formularioValido = false;
        }

            
        // The secondary phone is optional. An empty or invalid value is left out without a warning
        // and does not fail the form.
        if(TelefonoSecundario != "" && telefono_secundario_field.CheckNumber(TelefonoSecundario))
            ColaboradorIngresado.TelefonoSecundario = TelefonoSecundario;

        if(Calle != "")
            ColaboradorIngresado.Direccion = Calle;
        else
        {
            warning += " Dirección,";
            formularioValido = false;
        }

        if(Comuna != "")
            ColaboradorIngresado.Comuna = Comuna;
        else
        {
            warning += " Comuna,";
            formularioValido = false;
        }

        if(Ciudad != "")
            ColaboradorIngresado.Ciudad = Ciudad;
        else
        {
            warning += " Ciudad,";
            formularioValido = false;
        }


        // A dropdown with nothing selected has no SelectedId value, which fails the form.
        if (!CargoDropdown.SelectedId.HasValue)
        {
            warning += " Debe seleccionar Cargo,";
            formularioValido = false;
        }
        else
        {
            ColaboradorIngresado.IdCargo = CargoDropdown.SelectedId.Value;
        }

        if (!SucursalDropdown.SelectedId.HasValue)
        {
            warning += " Debe seleccionar Sucursal,";
            formularioValido = false;
        }
        else
        {
            ColaboradorIngresado.IdSucursal = SucursalDropdown.SelectedId.Value;
        }


        return formularioValido;
    }
    public void EnableDisableFields(bool _state)
    {
        foreach(Campo c in Campos)
            c.SetInteractable(_state);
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
     /// <summary>
     /// Runs each Campo's own CheckField on the current inputs; add mode calls it right after
     /// clearing.
     /// </summary>
     public void CheckFields()
    {
        foreach(Campo c in Campos)
        {
            c.CheckField();
        }
    }

    /// <summary>
    /// Only the invalid path trims the string. formularioValido is set to false only alongside an
    /// append that ends in a comma, so the last character removed is always that comma.
    /// </summary>
    public void AltaColaborador()
    {
        if(ValidarFormularioColaborador())
            ApiController.Instance.DarAltaOModificarColaborador(ColaboradorIngresado);
        else{
            warning = warning.Substring(0, warning.Length - 1);
            warning += ".";
            Modal.Raise(warning);
        }
    }


    /// <summary>
    /// Standard shows the password text and Password masks it. ForceLabelUpdate redraws the text so
    /// the change shows at once.
    /// </summary>
    void OnToggleValueChanged(bool isOn)
    {
        if(isOn){
            passwordInputField.contentType = TMP_InputField.ContentType.Standard;
        }else{
            passwordInputField.contentType = TMP_InputField.ContentType.Password;
        }
        passwordInputField.ForceLabelUpdate();
    }


    /// <summary>
    /// Splits on spaces, drops empty pieces and upper-cases the first character of each word.
    /// Example: "  ana  maria " gives "AM"; null or whitespace gives an empty string.
    /// </summary>
    public static string ObtenerIniciales(string input)
{
    if (string.IsNullOrWhiteSpace(input))
    {
        return string.Empty;
    }

    // Dividir el nombre en palabras y obtener la primera letra de cada palabra
    string iniciales = new string(input
        .Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
        .Select(palabra => char.ToUpper(palabra[0])) // Convertir la primera letra de cada palabra a mayúsculas
        .ToArray());

    return iniciales;
}
    /// <summary>
    /// Options are found by exact label, so the dropdown's options must read "De Alta" and "De
    /// Baja" exactly.
    /// </summary>
    public void SetDropdownValue(TMP_Dropdown dropdown, bool isAlta)
    {

        if (isAlta)
        {
            // Encuentra el índice de la opción "De Alta"
            dropdown.value = dropdown.options.FindIndex(option => option.text == "De Alta");
        }
        else
        {
            // Encuentra el índice de la opción "De Baja"
            dropdown.value = dropdown.options.FindIndex(option => option.text == "De Baja");
        }

        // Refresca el dropdown para actualizar la selección
        dropdown.RefreshShownValue();
    } 

     /// <summary>
     /// Any label other than exactly "De Alta" counts as false.
     /// </summary>
     public bool ParseDropdownToBool(TMP_Dropdown dropdown)
    {
        // Define el valor booleano basado en la opción del dropdown
        bool estado;

        if (dropdown.options[dropdown.value].text == "De Alta")
        {
            estado = true;
        }
        else{
            estado = false;
        }
        Debug.LogWarning("Estado registrado = "+ estado);
        return estado;
       
    } 
}
