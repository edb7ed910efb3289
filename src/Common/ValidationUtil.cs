/*
 * Input checks for email, phone and password. Email relies on MailAddress parsing, phone strips
 * everything but digits before an E.164-style pattern, and password needs a minimum length and
 * four character classes.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Common
{
    public static class ValidationUtil
    {
        public static bool IsEmailValid(string email)
        {
            try
            {
                // The MailAddress constructor throws on a null, empty or malformed address, and
                // any exception maps to false.
                new MailAddress(email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsPhoneValid(string phone)
        {
            if (phone.IsNullOrWhitespace())
            {
                return false;
            }

            // Drops every non-digit, a leading plus included; e.g. "+1 (555) 010-2000" becomes
            // "15550102000", which passes the 2-to-15-digit, non-zero-first pattern.
            phone = new string(phone.Where(c => char.IsDigit(c)).ToArray());
            return Regex.IsMatch(phone, @"^\+?[1-9]\d{1,14}$");
        }

        public static bool IsPhoneValid(string countryCode, string phone)
        {
            if (countryCode.IsNullOrWhitespace() || phone.IsNullOrWhitespace())
            {
                return false;
            }

            // The country code must be a plus and one to three digits with no leading zero, e.g.
            // +44.
            if(!Regex.IsMatch(countryCode, @"^\+[1-9][0-9]{0,2}$"))
            {
                return false;
            }

            // E.g. "+44" and "7700900123" join to "+447700900123", which the single-argument check
            // strips to digits.
            return IsPhoneValid(countryCode + phone);
        }

        public static bool IsPasswordValid(this string password)
        {
            if (password.IsNullOrWhitespace())
            {
                return false;
            }

            if (password.Length < 8)
            {
                return false;
            }

            // Contains Upper
            if (!Regex.IsMatch(password, @"[A-Z]"))
            {
                return false;
            }

            // Contains Lower
            if (!Regex.IsMatch(password, @"[a-z]"))
            {
                return false;
            }

            // Contains Numbers
            if (!Regex.IsMatch(password, @"[0-9]"))
            {
                return false;
            }

            // Contains Symbol
            if (!Regex.IsMatch(password, @"[!@#$%^&;*()_+\-={}\\\[\]|"":';?/>.<,]"))
            {
                return false;
            }

            // E.g. "Passw0rd!" passes: 9 characters with upper, lower, digit and symbol.
            return true;
        }
    }
}
