/*
 * Holds one command string, read from a command element's value attribute.
 */
namespace SolbeZo.Core.Configuration
{
    public class ExternalCommandConfig
    {
        public string Command { get; set; }
    }
}
