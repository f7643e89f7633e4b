using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Checks the RUT and password before calling the login API. It remembers the last valid RUT
/// between sessions in PlayerPrefs.
/// </summary>
public class LoginHandler : MonoBehaviour
{
    [SerializeField] private Campo Rut_field;
    [SerializeField] private Campo Password_field;
    private LoginClientViewModel ColaboradorLogin = new LoginClientViewModel();
    private string warning;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;

    // Campos para la función de mostrar/ocultar contraseña
    [SerializeField] private TMP_InputField passwordInputField;
    [SerializeField] private Toggle showPasswordToggle;

     // Clave para almacenar el último rut válido
    private const string LastRutKey = "LastValidRut";

    private void OnEnable()
    {
        // Configuramos el estado inicial del Toggle y el tipo de InputField
        showPasswordToggle.isOn = passwordInputField.contentType != TMP_InputField.ContentType.Pin;

        // Escuchamos los cambios en el Toggle
        showPasswordToggle.onValueChanged.AddListener(OnToggleValueChanged);

        if (PlayerPrefs.HasKey(LastRutKey))
        {
            string lastRut = PlayerPrefs.GetString(LastRutKey);
            Rut_field.SetInput(lastRut);  // Rellenar el campo de texto con el último rut guardado
        }
    }

    private void Update()
    {
        // Enter runs the same validation as the login button.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            Login();
        }
    }

    /// <summary>
    /// Returns false if either check fails. Each failed field adds a part ending in a comma to
    /// warning.
    /// </summary>
    public bool valdiarLogin()
    {
        bool valido = true;
        warning = "Revisar los siguientes valores : ";

        string rut = Rut_field.GetInput();
        string password = Password_field.GetInput();

        if (rut != "" && Rut.ValidaRut(rut))
        {
            ColaboradorLogin.rut = rut;

            // Guardamos el rut en PlayerPrefs si es válido
            PlayerPrefs.SetString(LastRutKey, rut);
            PlayerPrefs.Save();
        }
        else
        {
            warning += " Rut,";
            //rut error
            valido = false;
        }


        if (!string.IsNullOrEmpty(password))
        {
            ColaboradorLogin.password = password;
        }
        else
        {
            warning += " Ingrese su clave de acceso," ;
            //clave error
            valido = false;
        }
        return valido;
    }
    public void Login()
    {
        if(valdiarLogin()){

            ApiController.Instance.LoginColaborador(ColaboradorLogin);
        }else
        {
            // When validation fails, warning always ends in a comma, which becomes a period: "...
            // : Rut, Ingrese su clave de acceso," ends with "acceso.".
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }

    }

    // Función que actualiza el tipo de InputField en base al estado del Toggle
    private void OnToggleValueChanged(bool isOn)
    {
        // Pin hides the characters, and Standard shows them.
        passwordInputField.contentType = isOn ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Pin;

        // Forzar la actualización visual del InputField
        passwordInputField.ForceLabelUpdate();
    }
}
