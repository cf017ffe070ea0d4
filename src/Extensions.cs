/*
 * Provides string extension helpers: regex validators, digit extraction, and conversion between
 * pipe-delimited strings and arrays or lists. The validators return false on null or empty input
 * instead of throwing. The split helpers strip spaces, drop empty values and remove duplicates,
 * while the join helpers do none of this, so a round trip may not restore the original text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Garrino.Mobile
{
    public static class Extensions
    {
        /// <summary>
        /// Needs a local part of letters, digits and the listed symbols, then domain labels of
        /// letters, digits and hyphens; no dot is required, so "a@b" matches.
        /// </summary>
        static readonly string EmailRegex = @"^[a-zA-Z0-9.!#$%&’*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\.[a-zA-Z0-9-]+)*$";
        /// <summary>
        /// Allows three letters (Ñ and &amp; included) or four letters, a two-digit year, a valid
        /// month and day, two word characters and a final A, a or digit, as in "ABCD800101XY1". Day
        /// 29 of month 02 passes only through the second branch, for years 00, 04 and so on up to
        /// 96.
        /// </summary>
        static readonly string RFCRegex = @"^(([ÑA-Zña-z&]{3}|[A-Za-z]{4})\d{2}((0[1-9]|1[012])(0[1-9]|1\d|2[0-8])|(0[13456789]|1[012])(29|30)|(0[13578]|1[02])31)(\w{2})([Aa0-9]{1}))$|^(([ÑA-Zña-z&]{3}|[A-Za-z]{4})([02468][048]|[13579][26])0229)(\w{2})([Aa0-9]{1})$";
        /// <summary>
        /// Needs one to three digits, then groups of three with an optional comma, then up to two
        /// decimals: "1,234.5" and "1234" match, "12,34" does not.
        /// </summary>
        static readonly string CurrencyRegex = @"^[0-9]{1,3}(?:,?[0-9]{3})*(\.[0-9]{1,2})?$";

        /// <summary>
        /// char.IsDigit also accepts non-ASCII decimal digits, so "55-12 34" becomes "551234". A
        /// null string throws from Where.
        /// </summary>
        public static string GetDigits(this string self)
            => new string(self.Where(char.IsDigit).ToArray());

        public static bool IsValidEmail(this string self)
            => !string.IsNullOrEmpty(self) && Regex.IsMatch(self, EmailRegex);

        public static bool IsValidaRFC(this string self)
        {
            if(string.IsNullOrEmpty(self))
            {
                return false;
            }

            return Regex.IsMatch(self, RFCRegex);
        }

        public static bool IsValidCurrency(this string self)
        {
            if (string.IsNullOrEmpty(self))
            {
                return false;
            }

            return Regex.IsMatch(self, CurrencyRegex);
        }

        public static bool IsValidInteger(this string self)
        {
            if (string.IsNullOrEmpty(self))
            {
                return false;
            }

            // A sign is rejected, so "-5" fails, and the length is not limited, so a passing value
            // may still overflow int.
            return Regex.IsMatch(self, @"^\d+$");
        }

        public static string[] DivideByPipeArray(this string self)
        {
            if (string.IsNullOrEmpty(self))
                return new string[0];

            // Every space is removed, inside values too. For " a | b||a ", the string "a|b||a"
            // splits to a, b, empty and a, and the result is {"a","b"}.
            return self.Replace(" ", string.Empty).Split('|').Where(p => !string.IsNullOrEmpty(p)).Distinct().ToArray();
            
        }

        public static List<string> DivideByPipeList(this string self)
        {
            if (string.IsNullOrEmpty(self))
                return new List<string>();

            // Follows the same steps as DivideByPipeArray but returns a List.
            return self.Replace(" ", string.Empty).Split('|').Where(p => !string.IsNullOrEmpty(p)).Distinct().ToList();
        }

        public static string GetStringDivedeByPipeFromArray(this string[] self)
        {
            if (self == null || self.Length == 0)
                return string.Empty;

            string combinada = string.Empty;
            // The separator depends on the text built so far, not on the index, so {"", "b"} gives
            // "b" while {"a","","b"} gives "a||b".
            for (int i = 0; i < self.Length; i++)
            {                
                if(string.IsNullOrEmpty(combinada))
                    combinada += self[i];
                else
                combinada += "|" + self[i];

            }

            return combinada;
        }

        public static string GetStringDivedeByPipeFromList(this List<string> self)
        {
            if (self == null || self.Count == 0)
                return string.Empty;

            string combinada = string.Empty;
            // Joins the same way as the array version, so a leading empty value adds no separator.
            self.ForEach(valor =>
            {
                if (string.IsNullOrEmpty(combinada))
                    combinada += valor;
                else
                combinada += "|" + valor;
            });

            return combinada;
        }

    }
}
