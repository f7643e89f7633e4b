/*
 * Static regex checks for text fields; each returns false for null or empty input before any
 * matching.
 */
using System;
using System.Text.RegularExpressions;

public static class EmailValidator
{
    private static readonly Regex emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                                                         RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrEmpty(email))
        {
            return false;
        }

        return emailRegex.IsMatch(email);
    }
}

public static class NumericValidator
{
    private static readonly Regex numericRegex = new Regex(@"^\d{9,}$",
                                                          RegexOptions.Compiled);

    /// <summary>
    /// Requires only digits and at least nine of them: "12345678" fails, "123456789" passes.
    /// </summary>
    public static bool IsNumeric(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return false;
        }

        return numericRegex.IsMatch(input);
    }

    public static bool IsNumericAndMinLength(string input, int minLength = 9)
    {
        if (string.IsNullOrEmpty(input))
        {
            return false;
        }

        // Builds the pattern per call; a negative minLength clamps to 0, so -3 gives ^\d{0,}$ and
        // any non-empty all-digit string passes.
        return Regex.IsMatch(input, @"^\d{" + Math.Max(minLength, 0) + ",}$");
    }
}
