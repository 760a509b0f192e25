namespace DG.Common
{
    /// <summary>
    /// Debug output of the data layer.
    /// </summary>
    public static class Diagnostics
    {
        public static void WriteDebugLines(string[] lines)
        {
            foreach (string line in lines)
            {
                System.Diagnostics.Debug.WriteLine(line);
            }
        }
    }
}
