/*
 * Converts a number to a Roman numeral by greedy recursion. Each call emits the largest symbol or
 * subtractive pair that fits the value and recurses on the remainder. Recursion stops once the
 * remainder drops below 1.
 */
using System;

/// <summary>
/// MathExtension methods.
/// </summary>
public static class ExtensionMethod
{
    /// <summary>
    /// Converts the number to roman number.
    /// </summary>
    /// <returns>The roman format.</returns>
    /// <param name="value">Value (between 0 and 3999).</param>
    public static string ToRomanFormat(this double value)
    {
        // Negative values and values above 3999 throw. Zero passes this check and returns an empty
        // string.
        if (value < 0 || value > 3999) {
            throw new ArgumentOutOfRangeException("insert value betwheen 1 and 3999");
        }
        // Ends the recursion, so any fractional part is dropped. For example, 1994 gives M, CM,
        // XC, IV, which is "MCMXCIV", and 4.5 gives "IV" followed by an empty string for the
        // remaining 0.5.
        if (value < 1){
            return string.Empty;
        }else{
            if (value >= 1000)
                return "M" + ToRomanFormat(value - 1000);
            if (value >= 900)
                return "CM" + ToRomanFormat(value - 900);
            if (value >= 500)
                return "D" + ToRomanFormat(value - 500);
            if (value >= 400)
                return "CD" + ToRomanFormat(value - 400);
            if (value >= 100)
                return "C" + ToRomanFormat(value - 100);   
            if (value >= 90)
                return "XC" + ToRomanFormat(value - 90);
            if (value >= 50)
                return "L" + ToRomanFormat(value - 50);   
            if (value >= 40)
                return "XL" + ToRomanFormat(value - 40);   
            if (value >= 10)
                return "X" + ToRomanFormat(value - 10);   
            if (value >= 9)
                return "IX" + ToRomanFormat(value - 9);   
            if (value >= 5)
                return "V" + ToRomanFormat(value - 5);
            if (value >= 4)
                return "IV" + ToRomanFormat(value - 4);
            if (value >= 1)
                return "I" + ToRomanFormat(value - 1);
            return string.Empty;
        }
    }
}
