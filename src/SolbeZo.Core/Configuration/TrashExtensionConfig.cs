/*
 * Holds a single settable file extension string for configuration.
 */
namespace SolbeZo.Core.Configuration
{
    public class TrashExtensionConfig
    {
        public string Extension { get; set; }
    }
}
