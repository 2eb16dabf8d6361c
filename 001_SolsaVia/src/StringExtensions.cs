/*
 * String helpers for enum parsing, count-based plural templates and email validation. The email
 * check first converts an internationalised domain to ASCII, then matches the address against a
 * single pattern.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SolsaVia
{
    public static class StringExtensions
    {
        public static T ToEnum<T>(this string value)
            where T : struct
        {
            // The struct constraint also admits non-enum types, so the check happens at run time;
            // Enum.Parse then throws on an unknown name.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Specified type is not an enumeration.");
            }

            return (T)Enum.Parse(typeof(T), value);
        }

        [DebuggerNonUserCode]
        public static string Plural(this string value, int count)
        {
            return value.Plural(count, "0");
        }

        [DebuggerNonUserCode]
        public static string Plural(this string value, int count, string zeroText)
        {
            // Template syntax: "[s]" is plural-only text and "[y/ies]" picks singular or plural.
            // For example, "{0} entr[y/ies]" with 1 gives "1 entry", and "{0} hole[s]" with 2
            // gives "2 holes".
            string result = "";

            if (count == 1)
            {
                result = Regex.Replace(value, @"\[[^/]*?\]", m => "");                     // Removes Plural
                result = Regex.Replace(result, @"\[(.*?)[/].*?\]", m => m.Groups[1].Value); // Keeps Singular
            }
            else
            {
                result = Regex.Replace(value, @"\[([^/]*?)\]", m => m.Groups[1].Value);   // Keeps Plural
                result = Regex.Replace(result, @"\[.*?[/](.*?)\]", m => m.Groups[1].Value);  // Removes Singular                    
            }

            // "{0}" receives the count, or zeroText when the count is 0, so Plural(0, "No") on
            // "{0} hole[s]" gives "No holes".
            if (result.Contains("{0}"))
                return string.Format(result, count == 0 ? zeroText : count.ToString());
            else
                return result;
        }

        public static bool IsValidEmailAddress(this string emailAddress)
        {
            // an empty email is not valid
            if (string.IsNullOrEmpty(emailAddress))
                return false;

            // check if the email contains any non-ascii characters and if so convert the domain to punycode
            try
            {
                // Any exception raised while mapping the domain makes the address invalid.
                emailAddress = Regex.Replace(emailAddress, @"(@)(.+)$", DomainMapper, RegexOptions.None);
            }
            catch (Exception)
            {
                return false;
            }

            // mostly from http://stackoverflow.com/questions/16167983/best-regular-expression-for-email-validation-in-c-sharp
            try
            {
                // The local part is quoted or starts and ends alphanumeric with no doubled dots.
                // The domain is a bracketed IPv4 address or dotted labels ending in a 2–24
                // character top label.
                if (!Regex.IsMatch(emailAddress,
                @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))"
                + @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                RegexOptions.IgnoreCase))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            // Group 1 is the "@" and group 2 the domain; GetAscii turns non-ASCII labels into
            // punycode and throws ArgumentException on invalid names.
            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                return null;
            }
            return match.Groups[1].Value + domainName;
        }
    }
}
