/*
 * Tests passwords against one fixed strength rule.
 */
using System.Text.RegularExpressions;

namespace DaltaVik.CustomerUI.HtmlHelpers
{
    public static class PasswordStrengthHelper
    {
        /// <summary>
        /// Requires a lowercase letter, an uppercase letter, a digit and one of !@#$%^&amp;*, only
        /// these characters, and at least ten in all.
        /// </summary>
        public static string PasswordStrengthRegex = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[!@#$%^&*])[a-zA-Z0-9!@#$%^&*]{10,}$";

        public static bool IsPasswordAbideStrengthRule(string password)
        {
            return Regex.Match(password, PasswordStrengthRegex).Success;
        }
    }
}
