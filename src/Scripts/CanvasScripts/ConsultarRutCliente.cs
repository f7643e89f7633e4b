/*
 * Puts a hyphen before the last character of the RUT typed into the input field, validates it, and
 * enables the query button only when it passes. The query sends the value stored by
 * AssingStringValue through the ConsultarRut event, and RespuestaConsulta shows the reply.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using UnityEngine.UI;

public class ConsultarRutCliente : MonoBehaviour
{
    [SerializeField]
    TMP_Text OutText;
    [SerializeField]
    TMP_InputField Contenido;

    [SerializeField]
    TMP_Text OutConsultaText;

    public GameEventStringSO ConsultarRut;

    string rut;

    public Button BotonConsulta;
    private void OnEnable()
    {
        // The button stays disabled until CheckRut accepts a value.
        BotonConsulta.interactable = false;
    }
    public void CheckRut(string _rut)
    {
        int _charIndex = Contenido.caretPosition;
        _rut = _rut.Replace("-", "");

        // All is true for an empty string, so cleared input also ends here, with an empty message.
        if (_rut.All(c => c == '0'))
        {
            OutText.text = _rut.Length > 0 ? "Rut inválido - solo contiene ceros" : "";
            BotonConsulta.interactable = false;
            return;
        }

        if (_rut.Length > 1)
        {
            // For example, 123456789 becomes 12345678-9.
            _rut = _rut.Insert(_rut.Length - 1, "-");

            // The caret moves ahead two places when the result has three characters and one place
            // otherwise, never past the end.
            if (_rut.Length == 3)
            {
                Contenido.stringPosition = Mathf.Min(_charIndex + 2, _rut.Length);
            }
            else
            {
                Contenido.stringPosition = Mathf.Min(_charIndex + 1, _rut.Length);

            }
        }
        SetInput(_rut);
        if (Rut.ValidaRut(_rut))
        {
            OutText.text = "";
            BotonConsulta.interactable = true;
        }
        else
        {
            OutText.text = "Rut inválido";

            BotonConsulta.interactable = false;

        }
    }
    

    public void AssingStringValue(string _string)
    {
        rut = _string;
    }

    public void RespuestaConsulta(string _string)
    {
        Debug.Log("RespuestaConsulta " + _string);

        OutConsultaText.text = _string;
    }
    public void ConsultarRutIngresado()
    {
        OutConsultaText.text = "";
        // Sends the stored rut, not the input field text.
        ConsultarRut.Raise(rut);
    }
    public void SetInput(string _input)
    {
        Contenido.text = _input;
    }
}
