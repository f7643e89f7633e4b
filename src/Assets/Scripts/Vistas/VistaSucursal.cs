/*
 * Drives a Unity form for creating or editing a branch ("Sucursal"). OnEnable fills the plaza
 * dropdown from DataManager. FormularioAltaSucursal and FormularioModificarSucursal set the title,
 * the fields and the one visible button for each mode. On submit, AltaSucursal calls
 * ValidarFormularioSucursal, which reads every Campo into a new SucursalView and builds a warning
 * text as it goes. If the form is valid, the view goes to ApiController.ActualizarSucursal;
 * otherwise the warning is raised through the Modal event. Pressing Escape closes the form through
 * FormulariosHandler.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VistaSucursal : MonoBehaviour
{
    [SerializeField]
    private TMP_Text Titulo;
    [Space]
    [Header("Campos")]
    [SerializeField]
    private Campo Codigo_field;
    [SerializeField]
    private Campo NombreSucursal_field;
    [SerializeField]
    private Campo Email_field;
    [SerializeField]
    private Campo telefono_principal_field;
    [SerializeField]
    private Campo telefono_secundario_field;
    [SerializeField]
    private Campo calle_field;
    [SerializeField]
    private Campo comuna_field;
    [SerializeField]
    private Campo ciudad_field;
    /// <summary>
    /// The loops that enable, check and clear fields use only this array, not the named fields
    /// above, so a field reaches those loops only if it is also listed here.
    /// </summary>
    [SerializeField]
    private Campo[] Campos;
    [Space]
    [Header("Botones")]
    [SerializeField]
    private GameObject[] Botones;
    [SerializeField]
    private GameObject BotonAlta;
    [SerializeField]
    private GameObject BotonGuardar;
    [SerializeField]
    private GameObject BotonModificar;
    [Space]
    [Header("Eventos")]
    public GameEventStringSO Modal;
 
    [Space]
    [Header("Dropdown")]
    [SerializeField]
    private DropdownControllerWithSearch PlazasDropdownWithSearch;
    [SerializeField]
    private CustomDropdownWithScroll CiudadDropdown;
    [SerializeField]
    private CustomDropdownWithScroll ComunaDropdown;

    /// <summary>
    /// Loaded in modify mode; validation copies its id whenever the code field has text.
    /// </summary>
    Sucursal sucursalSeleccionada = new Sucursal();
    /// <summary>
    /// Rebuilt on every validation; this is the object sent to the API.
    /// </summary>
    SucursalView sucursalIngresada = new SucursalView();
    /// <summary>
    /// Filled by ValidarFormularioSucursal, where each entry ends with a comma; AltaSucursal
    /// rewrites the last character before showing it.
    /// </summary>
    private string warning;

    [SerializeField]
    private FormulariosHandler formulariosHandler;
    [SerializeField]
    private GameObject formularioActual;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CerrarFormulario();
        }
    }
    public void CerrarFormulario()
    {
        // Both references must be assigned, or Escape does nothing.
        if (formularioActual != null && formulariosHandler != null)
        {
            // Llamar al método para cerrar el formulario actual
            formulariosHandler.CerrarFormulario(formularioActual);
        }
    }
    void OnEnable()
    {
        // Options are rebuilt on every enable, so plazas added to DataManager since the last time
        // show up; all dropdowns are then closed so none stays open from earlier use.
        PopulateDropdownPlazas();
        CerrarDropdown();
    }
    public void CerrarDropdown()
    {
        CiudadDropdown.CerrarDropdown();
        ComunaDropdown.CerrarDropdown();
        PlazasDropdownWithSearch.CerrarDropdown();
    }
    public void PopulateDropdownPlazas()
    {
        List<DropdownOption> plazaOptions = new List<DropdownOption>();

        foreach (var plaza in DataManager.Instance.Plazas)
        {
            // The option carries the plaza Id, which SelectById and SelectedId later match
            // against.
            var option = new DropdownOption(plaza.NombrePlaza, plaza.Id);
            plazaOptions.Add(option);
        }

        PlazasDropdownWithSearch.SetOptions(plazaOptions);
    }
    public void FormularioAltaSucursal()
    {
        Titulo.text = "Alta Sucursal";
        sucursalIngresada = new SucursalView();
        LimpiarFormulario();
        DesactivarBotones();
        BotonAlta.SetActive(true);
        // The code field is hidden because the record is new; when its input is empty, validation
        // sends Id as null instead of sucursalSeleccionada.id.
        Codigo_field.gameObject.SetActive(false);
        EnableDisableFields(true);
        // Runs each Campo's own check on the freshly cleared inputs.
        CheckFields();
    }
    public void FormularioModificarSucursal(int _id)
    {
        Titulo.text = "Modificar Sucursal";
        // The code field is shown read-only, so the id cannot be edited, and its non-empty text
        // makes validation reuse this branch's id.
        sucursalSeleccionada = DataManager.Instance.ObtenerSucursalPorId(_id);
        CargarDatosSucursal();
        DesactivarBotones();
        EnableDisableFields(true);
        Codigo_field.gameObject.SetActive(true);
        Codigo_field.SetInteractable(false);
        BotonGuardar.SetActive(true);
    }

    public void CargarDatosSucursal()
    {
        Codigo_field.SetInput(sucursalSeleccionada.id.ToString());
        NombreSucursal_field.SetInput(sucursalSeleccionada.Nombre);
        Email_field.SetInput(sucursalSeleccionada.Contacto.email);
        telefono_principal_field.SetInput(sucursalSeleccionada.Contacto.telefono_principal);
        telefono_secundario_field.SetInput(sucursalSeleccionada.Contacto.telefono_secundario);
        calle_field.SetInput(sucursalSeleccionada.Direccion.direccion);
        comuna_field.SetInput(sucursalSeleccionada.Direccion.comuna);
        ciudad_field.SetInput(sucursalSeleccionada.Direccion.ciudad);
        // Selecting by the stored plaza Id makes SelectedId match it, so validation passes the
        // plaza check without user input.
        PlazasDropdownWithSearch.SelectById(sucursalSeleccionada.Plaza.Id);
    }

    public void EnableDisableFields(bool _state)
    {
        foreach (var i in Campos)
        {
            i.SetInteractable(_state);
        }
    }

    public void CheckFields()
    {
        foreach (var i in Campos)
        {
            i.CheckField();
        }
    }

    /// <summary>
    /// Only re-enables the inputs; buttons and loaded data stay as they are.
    /// </summary>
    public void ModificarFormulario()
    {
        EnableDisableFields(true);
    }
    public void LimpiarFormulario()
    {
        foreach (var i in Campos)
        {
            i.LimpiarInput();
        }
    }
    public void DesactivarBotones()
    {
        foreach (var i in Botones)
        {
            i.SetActive(false);
        }
    }

    /// <summary>
    /// Returns false if any required check fails, but it still stores every value that passed;
    /// Direccion, Comuna and Ciudad are copied without any check and may be empty.
    /// </summary>
    public bool ValidarFormularioSucursal()
    {
        bool tempBool = true;
        sucursalIngresada = new SucursalView();
        warning = "Revisar los siguientes valores : ";
        // Recuperar los valores del UI y asignarlos al objeto sucursalIngresada
        if (!string.IsNullOrEmpty(Codigo_field.GetInput()))
        {
            sucursalIngresada.Id = sucursalSeleccionada.id;
        }
        else
        {
            Debug.LogWarning("Id Null Or Empty");
            sucursalIngresada.Id = null;
        }

        string nom = NombreSucursal_field.GetInput();
        string calle = calle_field.GetInput();
        string comuna = comuna_field.GetInput();
        string ciudad = ciudad_field.GetInput();
        string telPrinc = telefono_principal_field.GetInput();
        string telSecun = telefono_secundario_field.GetInput();
        string email = Email_field.GetInput();

        // Email is required and must also pass EmailValidator.
        if (email != "" && EmailValidator.IsValidEmail(email))
        {
            sucursalIngresada.Email = email;
        }
        else
        {
            warning += " Email,";
            tempBool = false;
        }
        if (nom != "")
        {
            sucursalIngresada.Nombre = nom;
        }
        else
        {
            warning += " Nombre completo,";
            tempBool = false;
        }
        // The main phone is required; when CheckNumber rejects it, the else branch picks messages
        // by form. Example: "12345" adds the length message, since 5 < 8, and the missing '+'
        // message.
        if (telPrinc != "" && telefono_principal_field.CheckNumber(telPrinc))
        {
            sucursalIngresada.TelefonoPrincipal = telPrinc;
        }
        else
        {
            // Validar el formato del número de teléfono principal
            if (telPrinc.Length < 8)
            {
                warning += " Teléfono principal debe tener al menos 10 dígitos después del '+',";
            }
            if (telPrinc.StartsWith("+") && telPrinc.Length > 1)
            {
                if (!NumericValidator.IsNumeric(telPrinc.Substring(1)))
                {
                    warning += " Teléfono principal solo debe tener números después del '+',";
                }
            }
            else
            {
                warning += " Teléfono principal debe incluir símbolo '+',";
            }
            tempBool = false;
        }
        // The secondary phone is optional; an empty value skips all checks and leaves
        // TelefonoSecundario unset.
        if (telSecun != "")
        {
            if (telefono_secundario_field.CheckNumber(telSecun))
            {
                sucursalIngresada.TelefonoSecundario = telSecun;
            }
            else
            {
                // Validar el formato del número de teléfono secundario
                if (telSecun.Length < 8)
                {
                    warning += " Teléfono secundario debe tener al menos 10 dígitos después del '+',";
                }
                if (telSecun.StartsWith("+") && telSecun.Length > 1)
                {

                    if (!NumericValidator.IsNumeric(telSecun.Substring(1)))
                    {
                        warning += " Teléfono secundario solo debe tener números después del '+',";
                    }
                }
                else
                {
                    warning += " Teléfono secundario debe incluir símbolo '+',";
                }
                tempBool = false;
            }
        }
        // Both null and -1 count as no plaza selected.
        if (PlazasDropdownWithSearch.SelectedId == null || PlazasDropdownWithSearch.SelectedId == -1)
        {
            warning += " Debe seleccionar Plaza,";
            tempBool = false;
        }
        else
        {
            sucursalIngresada.IdPlaza = PlazasDropdownWithSearch.SelectedId;
        }
        sucursalIngresada.Direccion = calle;
        sucursalIngresada.Comuna = comuna;
        sucursalIngresada.Ciudad = ciudad;
        return tempBool;
    }
    public void AltaSucursal()
    {

        if (ValidarFormularioSucursal())
        {
            // The same call handles new and modified branches; the only difference set here is the
            // Id in sucursalIngresada, which is null or the selected id.
            ApiController.Instance.ActualizarSucursal(sucursalIngresada);
            
        }else{
            // Drops the trailing comma and ends the text with a period before the modal shows it.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }
}
