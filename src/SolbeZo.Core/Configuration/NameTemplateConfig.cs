/*
 * Holds a single settable template string for configuration.
 */
namespace SolbeZo.Core.Configuration
{
    public class NameTemplateConfig
    {
        public string Template { get; set; }
    }
}
