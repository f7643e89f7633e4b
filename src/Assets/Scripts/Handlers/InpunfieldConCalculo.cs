/*
 * Links a percentage field and an amount field through a reference value held in a float asset.
 * Entering one fills the other, and each computed, default or summed amount is rounded to cents
 * and stored in the target asset. AsignarSumatoria fills the amount with the sum of several assets
 * instead.
 */
using UnityEngine;
using TMPro;

public class InpunfieldConCalculo : MonoBehaviour
{
    [SerializeField] private TMP_InputField Porcentaje;
    [SerializeField] private TMP_InputField Monto;
    /// <summary>
    /// A fraction, unlike the typed percentage: 0.15 means 15% in CalcularProcentageConDefault.
    /// </summary>
    public float porcentaje;
    public SOFloat valorRef;
    public SOFloat valor;
    public SOFloat[] valores;

    public void ClearPorcentaje()
    {
        Porcentaje.text = "";
    }

    public void AsignarSumatoria()
    {
        Monto.text = FormatNumber(SumatoriaFloatSO());
        UpdateSOValue();
    }


    public float SumatoriaFloatSO()
    {
        float valor = 0;
        foreach (var item in valores)
        {
            valor += item.GetFloat();
        }
        return valor;
    }

    public void CalcularMontoConProcentageIngresado()
    {
        if (string.IsNullOrWhiteSpace(Porcentaje.text))
            return;

        // Parsed with the current culture's decimal mark.
        if (float.TryParse(Porcentaje.text, out float percentage))
        {
            percentage /= 100f;

            // Zero or negative percentages change nothing and log nothing. For example, 15 on a
            // reference of 20 000 gives 3 000.
            if (percentage > 0)
            {
                float referenceValue = valorRef.GetFloat();

                float calculatedValue = percentage * referenceValue;

                Monto.text = FormatNumber(calculatedValue);
                GuardarValorEnSO(calculatedValue);
            }
        }
        else
        {
            Debug.LogError("El valor ingresado en Porcentaje no es válido.");
        }
    }

    public void CalcularProcentageConMonto()
    {
        if (string.IsNullOrWhiteSpace(Monto.text))
            return;

        if (float.TryParse(Monto.text, out float amount))
        {
            float referenceValue = valorRef.GetFloat();

            if (referenceValue > 0)
            {
                // For example, 3 000 over a reference of 20 000 gives 15. The amount, not the
                // percentage, is stored.
                float percentage = (amount / referenceValue) * 100f;

                Porcentaje.text = FormatNumber(percentage);
                GuardarValorEnSO(amount);
            }
            else
            {
                Debug.LogError("El valor de referencia es cero o negativo.");
            }
        }
        else
        {
            Debug.LogError("El valor ingresado en Monto no es válido.");
        }
    }

    public void CalcularProcentageConDefault()
    {
        float defaultValue = (porcentaje * valorRef.GetFloat());
        GuardarValorEnSO(defaultValue);
        Monto.text = FormatNumber(defaultValue);
    }



    public void UpdateSOValue()
    {
        if (string.IsNullOrWhiteSpace(Monto.text))
            return;
        // Unlike the TryParse paths, float.Parse throws on non-numeric text.
        float value = float.Parse(Monto.text);
        GuardarValorEnSO(value);
    }


    private void GuardarValorEnSO(float value)
    {
        // Rounds to two decimals, for example 3 000.456 to 3 000.46.
        float roundedValue = Mathf.Round(value * 100f) / 100f;

        valor.SetFloat(roundedValue);
    }


    private string FormatNumber(float number)
    {
        // Whole numbers print with no decimals and others with one, so 3000 gives "3000" and 2.56
        // gives "2.6" under a culture that uses '.' as the decimal mark.
        if (number % 1 != 0)
        {

            return number.ToString("F1");
        }
        else
        {
            return ((int)number).ToString();
        }
    }
}
