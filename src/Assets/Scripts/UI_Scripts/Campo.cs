/*
 * Wraps a TextMeshPro input field with validation feedback: a message text and a border that
 * switches between normal, selected and error colors. On enable it sets the character limit and
 * hooks the select, deselect, change and end-edit events, and it unhooks them on disable. Edits
 * can reformat digits with thousand separators and re-check required fields, and the end of
 * editing can uppercase the text. Separate checkers validate RUT, email and phone formats and
 * write their result through UpdateOutText.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Globalization;

public class Campo : MonoBehaviour
{
    [Header("Textos")]
    [Space]
    [SerializeField]
    public TMP_InputField Contenido;
    [SerializeField]
    private TMP_Text OutText;

    [Header("Bordes")]
    [Space]
    [SerializeField]
    private Image InputFieldBorder;
    [SerializeField]
    private ColorSetting borderColorNormalSetting;
    [SerializeField]
    private ColorSetting borderColorSelectedSetting;
    [SerializeField]
    private ColorSetting borderColorErrorSetting;
    public int maxCharacters = 10;
    public bool PermitoCampoVacio = true;
    public bool soloMayusculas = true;
    public bool EsNumeroTelefonico;
    public bool EnterosAmiles;

    private void OnEnable()
    {
        // maxCharacters is read only here, so changing it later takes effect on the next enable.
        Contenido.characterLimit = maxCharacters;
        Contenido.onSelect.AddListener(OnInputFieldSelected);
        Contenido.onDeselect.AddListener(OnInputFieldDeselected);
        Contenido.onValueChanged.AddListener(OnInputFieldValueChanged);
        Contenido.onEndEdit.AddListener(ConvertirAMayusculas);

        // A required field shows the error border before anything is typed.
        if (PermitoCampoVacio == false)
        {
            InputFieldBorder.color = borderColorErrorSetting.color;
        }
        else
        {
            InputFieldBorder.color = borderColorNormalSetting.color;
        }
    }

    public void CheckField()
    {
        if (PermitoCampoVacio == false && Contenido.text == string.Empty)
        {
            DatoObligatorio();
        }
        else
        {
            // OutText is optional; without it, nothing further happens.
            if (OutText == null) return;
            OutText.text = string.Empty;
        }
    }

    private void ConvertirAMayusculas(string texto)
    {
        if (!soloMayusculas) return;
        // Writing the text raises onValueChanged, so the formatting and empty checks run again on
        // the uppercased value.
        Contenido.text = texto.ToUpper();
    }

    private void OnDisable()
    {
        Contenido.onSelect.RemoveListener(OnInputFieldSelected);
        Contenido.onDeselect.RemoveListener(OnInputFieldDeselected);
        Contenido.onValueChanged.RemoveListener(OnInputFieldValueChanged);
        Contenido.onEndEdit.RemoveListener(ConvertirAMayusculas);
    }

    private void OnInputFieldSelected(string text)
    {
        InputFieldBorder.color = borderColorSelectedSetting.color;
    }

    private void OnInputFieldDeselected(string text)
    {
        InputFieldBorder.color = borderColorNormalSetting.color;
    }

    private void OnInputFieldValueChanged(string text)
    {
        // Formatting runs first, so the empty check reads the text as it ends up.
        if(EnterosAmiles) FormatearNumeroConMiles();
        CheckEmpty();
    }

    public void UpdateOutText(string mensaje)
    {

        if (OutText == null) return;

        OutText.text = mensaje;

        // An empty message doubles as the success signal and restores the normal border.
        if (string.IsNullOrEmpty(mensaje))
        {
            InputFieldBorder.color = borderColorNormalSetting.color;
        }
        else
        {
            InputFieldBorder.color = borderColorErrorSetting.color;
        }
    }

    public void CheckRut(string _rut)
    {
        int previousCursorPosition = Contenido.caretPosition;

        // Hyphens are stripped, and one is later reinserted before the last character, so 12345678
        // becomes 1234567-8.
        _rut = _rut.Replace("-", "");

        // All() is true for an empty string, so clearing the field clears the message and returns
        // without reformatting.
        if (_rut.All(c => c == '0'))
        {
            UpdateOutText(_rut.Length > 0 ? "Rut inválido - solo contiene ceros" : "");
            return;
        }

        if (_rut.Length > 1) 
        {
            _rut = _rut.Insert(_rut.Length - 1, "-");

            // A three-character result means two characters were typed plus the new hyphen, so the
            // caret moves by two; otherwise it moves by one, capped at the text length.
            if (_rut.Length == 3)
            {
                Contenido.stringPosition = Mathf.Min(previousCursorPosition + 2, _rut.Length);
            } else
            {
                Contenido.stringPosition = Mathf.Min(previousCursorPosition + 1, _rut.Length);
            }
        }

        SetInput(_rut);

        if (Rut.ValidaRut(_rut))
        {
            UpdateOutText("");
        } else
        {
            UpdateOutText("Rut inválido");
        }
    }

    public void CheckEmail(string _email)
    {
        // Under 8 characters nothing is checked, and any earlier message stays.
        if (_email.Length < 8) return;

        if (EmailValidator.IsValidEmail(_email))
        {
            UpdateOutText("");
        } else
        {
            UpdateOutText("Email inválido");
        }
    }

    public void CheckNumber1(string _number)
    {
        if (_number.Length < 8) return;

        // Accepts only a '+' followed by at least 10 characters that NumericValidator accepts:
        // +56912345678 passes, while 56912345678 fails for lacking the plus.
        if (_number.StartsWith("+") && _number.Length > 1)
        {
            string _numberCheck = _number.Substring(1);
            if (_numberCheck.Length >= 10 && NumericValidator.IsNumeric(_numberCheck))
            {
                UpdateOutText("");
            }
            else
            {
                UpdateOutText("Número inválido");
            }
        }

        else
        {
            UpdateOutText("Número inválido");
        }
    }

    /// <summary>
    /// Same rules as CheckNumber1, but it also returns the outcome; under 8 characters it returns
    /// false without touching the message.
    /// </summary>
    public bool CheckNumber(string _number)
    {
        if (_number.Length < 8) return false;

        if (_number.StartsWith("+") && _number.Length > 1)
        {
            string _numberCheck = _number.Substring(1);
            if (_numberCheck.Length >= 10 && NumericValidator.IsNumeric(_numberCheck))
            {
                UpdateOutText("");
                return true;
            }
            else
            {
                UpdateOutText("Número inválido");
                return false;
            }
        }

        else
        {
            UpdateOutText("Número inválido");
            return false;
        }
    }

    public void DatoObligatorio()
    {
        if (OutText == null) return;
        OutText.text = "Dato Obligatorio";
    }

    public string GetValue()
    {
        // Strips periods and spaces, so 1.234.567 becomes 1234567.
        return Contenido.text.Replace(".", "").Replace(" ", "");
    }

    public void CheckEmpty()
    {
        if (PermitoCampoVacio) return;
        if (OutText == null) return;


        // Unlike CheckField, this also sets the border color.
        if (Contenido.text == "")
        {
            OutText.text = "Dato obligatorio";
            InputFieldBorder.color = borderColorErrorSetting.color;
        }
        else
        {
            OutText.text = "";
            InputFieldBorder.color = borderColorNormalSetting.color;
        }
    }

    public void LimpiarInput()
    {
        Contenido.text = "";
    }

    public string GetInput()
    {
        return Contenido.text;
    }

    public void SetInput(string _input)
    {
        Contenido.text = _input;
    }

    public void SetInteractable(bool _state)
    {
        Contenido.interactable = _state;
    }

    public void AddPrefix()
    {
        // Overwrites any existing text with +56, the plus form that CheckNumber requires.
        Contenido.text = "+56";
    }

    private void FormatearNumeroConMiles()
    {
        // Only digits are kept, so periods, spaces and any other characters vanish before
        // reformatting. If there are no digits, or the value is too large for long, TryParse fails
        // and the text is left as typed.
        int cursorPosition = Contenido.stringPosition;
        string numeroSinFormato = "";

        // Eliminar los puntos del texto para obtener el número sin formato
        string texto = Contenido.text;
        for (int i = 0; i < texto.Length; i++)
        {
            char c = texto[i];
            if (char.IsDigit(c))
            {
                numeroSinFormato += c;
            }
        }

        // Parsear el número sin formato
        if (long.TryParse(numeroSinFormato, out long numero))
        {
            // es-CL N0 groups with periods, so 1234567 becomes 1.234.567, lengthDiff is 9 - 7 = 2,
            // and the caret shifts right by two.
            string formattedNumber = numero.ToString("N0", new CultureInfo("es-CL"));

            // Calcula la diferencia en longitud entre el número sin formato y el formateado
            int lengthDiff = formattedNumber.Length - numeroSinFormato.Length;

            // Actualizar el campo de entrada con el número formateado
            Contenido.text = formattedNumber;

            // Ajustar la posición del cursor teniendo en cuenta la diferencia en longitud
            int newCursorPosition = cursorPosition + lengthDiff;
            Contenido.stringPosition = Mathf.Clamp(newCursorPosition, 0, Contenido.text.Length);
        }
    }
}
