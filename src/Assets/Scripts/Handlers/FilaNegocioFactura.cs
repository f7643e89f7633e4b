/*
 * Drives one editable pricing row. Setters and input callbacks store a product's unit price, its
 * percentage surcharges and its fixed amounts, and write them back formatted with es-CL
 * separators. Except for the final price, they then call AutoCalcularValor, which rereads every
 * percentage from its text, rebuilds the total cost and shows a suggested price that includes 19%
 * tax and is rounded up to a multiple of ten. The final price is typed in or copied from the
 * suggestion, and only then does CalcularIVAyNeto split it into net and tax. Getters reparse
 * monetary text, so the displayed text is what they return.
 */
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilaNegocioFactura : MonoBehaviour
{
    public TMP_Text Number_Text;
    public TMP_InputField CodInterno_Input;
    public TMP_InputField Descripcion_Input;
    public TMP_InputField PrecioUnitario_Input;
    public TMP_InputField flete_Input;
    public TMP_InputField credito_Input;
    public TMP_InputField leyRep_Input;
    public TMP_InputField CostoTotal_Input;
    public TMP_InputField margen_Input;
    public TMP_InputField variacion_Input;
    public TMP_InputField sugerido_Input;
    public TMP_InputField precioFinal_Input;
    public TMP_InputField flete_valor_Input;
    public TMP_InputField leyRep_valor_Input;
    public TMP_InputField PrecioFinalActual_Input; 
    public TMP_InputField PrecioUnitarioAnterior_Input; 
    /// <summary>
    /// AgregarNavegacion hands this array to the handler's navigation helper.
    /// </summary>
    public TMP_InputField[] Inputs;
    public int idProducto;
    public string codigoInterno;
    public string descripcion;
    /// <summary>
    /// Amounts are decimal and displayed with N0, so any fraction is hidden in the text but kept in
    /// the field until a getter reparses the text.
    /// </summary>
    private decimal precioUnitario;
    private decimal precioSugerido; 
    private decimal precioFinal;
    private decimal costoTotal;
    private decimal flete_valor;
    private decimal leyrep_valor;
    private decimal IVA;
    private decimal Neto;
    /// <summary>
    /// Percent units, where 5 means 5%. AutoCalcularValor overwrites these from the input text on
    /// every recalculation, so a value assigned here without also updating the text is lost.
    /// </summary>
    private float flete;
    private float leyrep;
    private float variacion;
    private float margen;
    private float credito;
    [SerializeField] private GameEventIntSO modificarNegocio;
    public NegocioFacturaHandler Handler;


    public void SetId(int _id)
    {
        idProducto = _id;
    }

    public void ModificarNegocio()
    {
        // Listeners receive the id stored by SetId, or 0 if SetId was never called.
        modificarNegocio.Raise(idProducto);
    }

    public void AgregarNavegacion()
    {
        // Handler and its navigation must be assigned before this runs.
        Handler.navigation.AgregarInputFields(Inputs);
    }

    public void SetPrecioUnitario(decimal value)
    {
        precioUnitario = value;
        PrecioUnitario_Input.text = value.ToString("N0",new CultureInfo("es-CL"));
        // SetCodigoInterno and SetDescripcion also lock the code field, so the code can't be
        // edited once the row holds product data.
        CodInterno_Input.readOnly = true;
        AutoCalcularValor();
    }

    public void SetFleteValor(decimal value)
    {
        flete_valor = value;
        flete_valor_Input.text = value.ToString("N0", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetFletePorcentaje(decimal value)
    {
        // The N1 text written next is what AutoCalcularValor reads back, so for example 2,36 is
        // used as 2,4.
        flete = (float)value;
        flete_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetLeyRepValor(decimal value)
    {
        leyrep_valor = value;
        leyRep_valor_Input.text = value.ToString("N0", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetLeyRepPorcentaje(decimal value)
    {
        leyrep = (float)value;
        leyRep_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetCreditoPorcentaje(decimal value)
    {

        credito = (float)value;
        credito_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }
    
    public void SetVariacionPorcentaje(decimal value)
    {
        variacion = (float)value;
        variacion_Input.text = value.ToString("N1", new CultureInfo("es-CL"));
        AutoCalcularValor();
    }

    public void SetCodigoInterno(string cod)
    {
        codigoInterno = cod;
        CodInterno_Input.text = cod;
        CodInterno_Input.readOnly = true;
    }

    public void SetDescripcion(string desc)
    {
        descripcion = desc;
        Descripcion_Input.text = desc;
        CodInterno_Input.readOnly = true;
    }


    /// <summary>
    /// Text callback for the freight percentage. Any parse failure, including empty text, resets
    /// the value to 0 and the text to "0,0". A success rewrites the text with one decimal, for
    /// example "3" becomes "3,0". Under es-CL, ',' is the decimal mark.
    /// </summary>
    public void updateFlete(string value)
    {  
        if(float.TryParse((value), NumberStyles.Any, new CultureInfo("es-CL"), out float result))
        {
            flete = result;
            flete_Input.text = result.ToString("N1",new CultureInfo("es-CL"));
        }
        else
        {
            flete = 0;
            flete_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// Same parse, reformat and recalculate steps as updateFlete.
    /// </summary>
    public void updateLeyRep(string value)
    {
        if(float.TryParse((value), NumberStyles.Any, new CultureInfo("es-CL"), out float result))
        {
            leyrep = result;
            leyRep_Input.text = result.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            leyrep = 0;
            leyRep_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// Same steps as updateFlete.
    /// </summary>
    public void updateCredito(string value)
    {
        if(float.TryParse((value), NumberStyles.Any, new CultureInfo("es-CL"), out float result))
        {
            credito = result;
            credito_Input.text = result.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            credito = 0;
            credito_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// Same steps as updateFlete. Margin is applied to the cost, not added to the surcharge sum.
    /// </summary>
    public void updateMargen(string value)
    {
        if(float.TryParse((value), NumberStyles.Any, new CultureInfo("es-CL"), out float result))
        {
            margen = result;
            margen_Input.text = result.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            margen = 0;
            margen_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// Same steps as updateFlete.
    /// </summary>
    public void updateVariacion(string value)
    {
        if(float.TryParse((value), NumberStyles.Any, new CultureInfo("es-CL"), out float result))
        {
            variacion = result;
            variacion_Input.text = result.ToString("N1", new CultureInfo("es-CL"));
        }
        else
        {
            variacion = 0;
            variacion_Input.text = "0,0";
        }
        AutoCalcularValor();
    }

    /// <summary>
    /// Keeps digits only through UpdateNumericFieldWithCaret, then recalculates, because this fixed
    /// amount is added directly to the total cost.
    /// </summary>
    public void updateFleteValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref flete_valor, flete_valor_Input);
        AutoCalcularValor();
    }

    public void updateLeyRepValor(string text)
    {
        UpdateNumericFieldWithCaret(text, ref leyrep_valor, leyRep_valor_Input);
        AutoCalcularValor();
    }

    /// <summary>
    /// Does not run AutoCalcularValor, because the final price feeds neither cost nor suggestion;
    /// only the tax split is refreshed.
    /// </summary>
    public void updatePrecioFinal (string text)
    {
        UpdateNumericFieldWithCaret(text, ref precioFinal, precioFinal_Input);
        CalcularIVAyNeto();
    }

    /// <summary>
    /// Splits a tax-inclusive price at 19%. For example, 11 900 gives Neto 10 000 and IVA 1 900.
    /// Neither result is rounded, so Neto can carry a long fraction.
    /// </summary>
    public void CalcularIVAyNeto()
    {
        decimal IVA_Tasa = 0.19m;

        // A zero or negative final price sets both parts to 0.
        if (precioFinal <= 0)
        {
            Neto = 0;
            IVA = 0;
            return;
        }
        Neto = precioFinal / (1 + IVA_Tasa);
        IVA = precioFinal - Neto;

    }

    
    /// <summary>
    /// Rereads all percentages from their input text rather than the fields, so the numbers match
    /// what is displayed. Unparsable text counts as 0.
    /// </summary>
    public void AutoCalcularValor()
    {
        flete = float.TryParse(flete_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float f) ? f : 0f;
        leyrep = float.TryParse(leyRep_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float l) ? l : 0f;
        credito = float.TryParse(credito_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float c) ? c : 0f;
        margen = float.TryParse(margen_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float m) ? m : 0f;
        variacion = float.TryParse(variacion_Input.text, NumberStyles.Any, new CultureInfo("es-CL"), out float v) ? v : 0f;

        // The four percentages are summed and applied once, then the fixed amounts are added. For
        // example, price 10 000 with flete 5, credito 2, leyrep 0, variacion 3 and flete_valor 500
        // gives 10 000 × 1,10 + 500 = 11 500.
        costoTotal = precioUnitario * (1 + (decimal)(flete + credito + leyrep + variacion) / 100) + flete_valor + leyrep_valor;
        CostoTotal_Input.text = costoTotal.ToString("N0",new CultureInfo("es-CL"));

        // This local hides the IVA field, so the stored tax is not touched here.
        decimal IVA = 0.19m;

        precioSugerido = costoTotal * (1 + (decimal)margen/100) * (1 + IVA);

        // Rounds up to a multiple of 10. Continuing the example with margen 20: 11 500 × 1,2 ×
        // 1,19 = 16 422, displayed as 16 430.
        precioSugerido = Math.Ceiling(precioSugerido / 10) * 10;
        
        // Unlocked only for the write and locked again afterwards, so users can see the suggestion
        // but not edit it.
        sugerido_Input.readOnly = false;
        sugerido_Input.text = precioSugerido.ToString("N0",new CultureInfo("es-CL"));
        sugerido_Input.readOnly = true;
    }

    public decimal GetPrecioUnitario()
    {
        // Both separators are stripped and the rest is read as whole digits, so "12.345" gives
        // 12345. If parsing fails, the last stored value is returned.
        if(decimal.TryParse(PrecioUnitario_Input.text.Replace(".","").Replace(",",""), out decimal pU))
        {
            precioUnitario = pU;
        }
        return precioUnitario;
    }

    public decimal GetPrecioFinal()
    {
        // Same strip-and-parse as GetPrecioUnitario.
        if (decimal.TryParse(precioFinal_Input.text.Replace(".", "").Replace(",", ""), out decimal pF))
        {
            precioFinal = pF;
        }
        return precioFinal;
    }

    public decimal GetFleteValor()
    {
        // Same strip-and-parse as GetPrecioUnitario.
        if(decimal.TryParse(flete_valor_Input.text.Replace(".","").Replace(",",""), out decimal fV))
        {
            flete_valor = fV;
        }
        return flete_valor;
    }

    public decimal GetLeyRepValor()
    {
        // Same strip-and-parse as GetPrecioUnitario.
        if(decimal.TryParse(leyRep_valor_Input.text.Replace(".","").Replace(",",""), out decimal lR))
        {
            leyrep_valor = lR;
        }
        return leyrep_valor;
    }

    public decimal GetCostoTotal()
    {
        // Reads back the rounded N0 text, so the stored cost becomes its displayed whole value; 11
        // 500,6 becomes 11 501.
        if(decimal.TryParse(CostoTotal_Input.text.Replace(".","").Replace(",",""), out decimal cT))
        {
            costoTotal = cT;
        }
        return costoTotal;
    }

    /// <summary>
    /// Current only after CalcularIVAyNeto has run for the present final price; GetPrecioFinal does
    /// not refresh it.
    /// </summary>
    public decimal GetIVA()
    {
        return IVA;
    }
    public decimal GetNeto()
    {
        return Neto;
    }
    /// <summary>
    /// The percent getters return the last parsed values without reparsing.
    /// </summary>
    public float GetFletePorcentaje()
    {
        return flete;
    }
    public float GetCreditoPorcentaje()
    {
        return credito;
    }
    public float GetLeyRepPorcentaje()
    {
        return leyrep;
    }
    public float GetVariacionPorcentaje()
    {
        return variacion;
    }


    /// <summary>
    /// Keeps only digits, dropping signs and decimal marks, reformats with es-CL grouping, and
    /// shifts the caret by the total number of separators. For example, "1.2345" with the caret at
    /// 6 becomes "12.345", and 6 + 1 = 7 is clamped to 6.
    /// </summary>
    private void UpdateNumericFieldWithCaret(string text, ref decimal field, TMP_InputField inputField)
    {
        int caret = inputField.stringPosition;

        string raw = ""; 
        foreach (char c in text) if (char.IsDigit(c)) raw += c; 
        // Fails when no digits remain or the number exceeds the long range; the field is then
        // reset to 0.
        if (long.TryParse(raw, out long value))
        {
            field = value;
            string formatted = field.ToString("N0", new CultureInfo("es-CL"));
            int diff = formatted.Length - raw.Length;

            inputField.text = formatted;

            int newCaret = caret + diff;
            inputField.stringPosition = Mathf.Clamp(newCaret, 0, inputField.text.Length);
        }
        else
        {
            field = 0;
            inputField.text = "0";
            inputField.stringPosition = 1;
        }
    }

    public void CargarSugeridoComoPrecioFinal()
    {
        // Uses the stored suggestion, so AutoCalcularValor must have run for it to be current.
        precioFinal = precioSugerido; 
        precioFinal_Input.text = precioSugerido.ToString("N0", new CultureInfo("es-CL"));
        CalcularIVAyNeto();
    }

    /// <summary>
    /// Null and zero both show "No Existente". The field is unlocked only while the text is
    /// written.
    /// </summary>
    public void MostrarPrecioFinalActual(decimal? valor)
    {
        PrecioFinalActual_Input.readOnly = false;
        if (valor == null || valor == 0)
            PrecioFinalActual_Input.text = "No Existente";
        else
            PrecioFinalActual_Input.text = valor.Value.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
        PrecioFinalActual_Input.readOnly = true;
    }
    /// <summary>
    /// Same display rule as MostrarPrecioFinalActual.
    /// </summary>
    public void MostrarPrecioUnitarioAnterior(decimal? valor)
    {
        PrecioUnitarioAnterior_Input.readOnly = false;
        if (valor == null || valor == 0)
            PrecioUnitarioAnterior_Input.text = "No Existente";
        else
            PrecioUnitarioAnterior_Input.text = valor.Value.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
        PrecioUnitarioAnterior_Input.readOnly = true;
    }


}
