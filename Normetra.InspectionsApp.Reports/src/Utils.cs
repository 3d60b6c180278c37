/*
 * Strips one leading # and uppercases the rest, so "#a1b2c3" becomes "A1B2C3", the form Open XML
 * colour attributes take.
 */
namespace Normetra.InspectionsApp.Reports
{
    public static class Utils
    {
        public static string HexColorForOpenXml(string color)
        {
            if (color.StartsWith("#"))
                return color.Substring(1).ToUpperInvariant();
            else
                return color.ToUpperInvariant();
        }
    }
}
