using System.Text.RegularExpressions;

namespace DaltaVik.CustomerUI.HtmlHelpers;

public static class AntiXSSHelper
{
    /// <summary>
    /// Empty input fails because at least one character is required. "\r" is not allowed, so
    /// Windows line breaks are rejected. Null input (an empty form field) fails as empty input does.
    /// </summary>
    public static bool XSSInputValidation(string input)
    {
        string pattern = "^[\\na-zA-Z0-9\\/\\ '#&(),.+_-][\\na-zA-Z0-9\\/\\ '#&(),.+_-]*$"; // whitelisting so bad characters can not be entered

        var Match = Regex.Match(input ?? "", pattern);
        if (!Match.Success)
        {
            return false;
        }

        return true;
    }
}
