using System;

namespace SolbeZo.Core
{
    /// <summary>
    /// A plugin type found in a plugin file, with an instance of it where one was constructed.
    /// </summary>
    public class PluginWrapper
    {
        /// <summary>
        /// Path to the plugin file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// The plugin type.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// The constructed plugin instance.
        /// </summary>
        public object ConstructedPlugin { get; set; }
    }
}
