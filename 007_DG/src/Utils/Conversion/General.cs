namespace DG.Utils.Conversion
{
    /// <summary>
    /// Loose conversions of text values.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// "true", "yes", "y", "on" and any non-zero number are true; everything else is false.
        /// </summary>
        public static bool ConvertToBool(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            string v = value.Trim().ToLowerInvariant();
            if (v == "true" || v == "yes" || v == "y" || v == "on")
            {
                return true;
            }
            return double.TryParse(v, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double d) && d != 0;
        }
    }
}
