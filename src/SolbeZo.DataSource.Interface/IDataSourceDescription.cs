using System;

namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// A description of the data source plugin.
    /// </summary>
    public interface IDataSourceDescription
    {
        /// <summary>
        /// A clear descriptive name of the data source. 
        /// </summary>
        string Name { get; }
        /// <summary>
        /// A link to the data source homepage
        /// </summary>
        Uri Link { get; }
        /// <summary>
        /// Logo of the data source as a byte array of a pictures
        /// </summary>
        byte[] Logo { get; }
    }
}
