/*
 * Holds one payment row: a receipt text, a payment type picked from a dropdown and an amount typed
 * as digits. Changing the amount or the type stores the value in a private field, then asks
 * PagoHandler to recalculate totals, which can read the values back through the getters.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class FilaImporte : MonoBehaviour
{
    private string comprobante = "";
    private int tipoPago = 0;
    private decimal abono = 0;
    public TMP_InputField ComprobanteInput;
    public TMP_InputField AbonoInput;
    public TMP_Dropdown TipoPago;
    public PagoHandler PagoHandler; 

    void Awake()
    {
        abono = 0;
        comprobante = "";
        tipoPago = 0;

    }

    void OnEnable()
    {
        ComprobanteInput.text = "";
        AbonoInput.text = "";
    }

    public void OnDropdownTipoPagoChange(int _tipoPago)
    {
        tipoPago = _tipoPago;
        Debug.Log("Tipo Pago : "+tipoPago);
        PagoHandler.CalcularTotales();
    }

    public int GetTipoPago()
    {
        // The dropdown index starts at 0, so the first option returns 1.
        return tipoPago + 1;
    }

    public string GetComprovante()
    {
        return comprobante;
    }

    public decimal GetAbono()
    {
        return abono;
    }

    public void UpdateComprobante(string text)
    {
        comprobante = text;
    }

    public void UpdateAbono(string text)
    {
        int caretPos = AbonoInput.stringPosition;

        // Keeps only digits, so "12.345a" becomes "12345".
        string newText = "";
        foreach (char c in text)
            if (char.IsDigit(c)) newText += c;

        if (long.TryParse(newText, out long number))
        {
            abono = number;
            string formattedText = number.ToString("N0", new System.Globalization.CultureInfo("es-CL"));
            // "12345" formats as "12.345" under es-CL, one character longer, so the caret moves
            // right by one.
            int dotsDifference = formattedText.Length - newText.Length;
            AbonoInput.text = formattedText;

            int newCaretPos = caretPos + dotsDifference;
            AbonoInput.stringPosition = Mathf.Clamp(newCaretPos, 0, AbonoInput.text.Length);
        }
        else
        {
            // Reached when no digits are left or the number is too large for a long.
            abono = 0;
            AbonoInput.text = "0";
        }

        PagoHandler.CalcularTotales();
    }

    // Método para eliminar esta fila
    public void EliminarFila()
    {
        // Asegúrate de que Handler esté configurado en el Inspector o mediante código.
        if (PagoHandler != null)
        {
            PagoHandler.RemoverImporte(this);
        }
    }
}
