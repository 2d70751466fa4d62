using System;
using System.IO;
using SolbeZo.Core.Configuration;

namespace SolbeZo.Tests
{
    /// <summary>
    /// The configuration file that the core reads, and a way back to its default.
    /// </summary>
    public static class TestConfiguration
    {
        public static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolbeZo", "config.xml"); }
        }

        public static Configuration Reset()
        {
            File.Delete(FilePath);
            Configuration.Instance.Reload();
            return Configuration.Instance;
        }
    }
}
