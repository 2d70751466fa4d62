/*
 * Settable holder for a data source's name, link and logo, which prints as its name.
 */
using System;

namespace SolbeZo.DataSource.Interface
{
    public class DataSourceDescription : IDataSourceDescription
    {
        public string Name { get; set; }
        public Uri Link { get; set; }
        public byte[] Logo { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
