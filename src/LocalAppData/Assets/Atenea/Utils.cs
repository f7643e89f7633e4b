/*
 * Rut.ValidaRut strips dots, uppercases, requires a digits-hyphen-digit-or-K form, then compares
 * the final character with the check digit Digito computes from the numeric part; the two-argument
 * overload joins rut and dv with a hyphen first.
 */
using System;
using System.Text.RegularExpressions;
public class Utils
{
    
}
class Rut
{
    static public bool ValidaRut(string rut)
    {
        rut = rut.Replace(".", "").ToUpper();
        if (string.IsNullOrEmpty(rut) || rut.Length < 3)
            return false;

        Regex expression = new Regex("^([0-9]+-[0-9K])$");
        if (!expression.IsMatch(rut))
            return false;

        String dv = rut.Substring(rut.Length - 1, 1);
        String[] rutNumericalParts = rut.Split('-');

        if (dv != Digito(int.Parse(rutNumericalParts[0])))
            return false;

        return true;
    }
    static public bool ValidaRut(string rut, string dv)
    {
        return ValidaRut(rut + "-" + dv);
    }
    /// <summary>
    /// Modulo 11 with weights 2 to 7 cycling from the last digit: 12345678 sums to 138, 138 % 11 is
    /// 6, 11 - 6 gives "5", so "12.345.678-5" validates; a result of 11 maps to "0" and 10 to "K".
    /// </summary>
    static public string Digito(int rut)
    {
        int m = 0;
        int s = 1;
        for (; rut != 0; rut /= 10)
        {
            s++;
            if (s == 8) s = 2;
            m += rut % 10 * s;
        }
        m = 11 - m % 11;
        if (m == 11) return "0";
        if (m == 10) return "K";
        return m.ToString();
    }
}
