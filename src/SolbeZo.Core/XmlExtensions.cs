/*
 * Writes booleans as the lower-case "true"/"false" text that XML expects.
 */
namespace SolbeZo.Core
{
    public static class XmlExtensions
    {
        public static string ToXmlString(this bool value)
        {
            return value ? "true" : "false";
        }
    }
}
