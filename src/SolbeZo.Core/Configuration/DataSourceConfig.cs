/*
 * Holds one data source entry from the configuration: its file, type name and name/value
 * properties, plus a slot for a constructed IDataSource that Reload never fills.
 */
using System.Collections.Generic;
using SolbeZo.DataSource.Interface;

namespace SolbeZo.Core.Configuration
{
    public class DataSourceConfig
    {
        public string File { get; set; }
        public string Type { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public IDataSource ConstructedDataSource { get; set; }
    }
}
