using System;
using System.Linq;
using SolbeZo.Model;
using System.Collections.Generic;

namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// All plugins that enable data retrievals from on-line or off-line
    /// databases implements this interface. The implemented methods
    /// are executed in a thread from the thread-pool.
    /// </summary>
    public interface IDataSource
    {
        IFeatureSet Features { get; }
        /// <summary>
        /// Provides basic information about the datasource that can
        /// be used in user interfaces
        /// </summary>
        IDataSourceDescription Description { get; }
        /// <summary>
        /// The configuration properties that this database need to operate. Typical
        /// example is username, password, thread-pool size etc.
        /// </summary>
        IList<ConfiurationPropertyDescription> ConfigurationPropertyDescriptions { get; }
        /// <summary>
        /// Returns the property values that were given when initializing this instance.
        /// </summary>
        IDictionary<string, object> ConfigurationPropertyValues { get; }
        /// <summary>
        /// Configures this data source with properties. The configuration properties
        /// are described in instances of the class ConfiurationPropertyDescription
        /// that can be retrieved via the ConfigurationPropertyDescription method.
        /// Name of the keys should match these descriptions.
        /// </summary>
        /// <param name="properties">Confiuration properties.</param>
        /// <remarks>Type of the values should be the same as specified in the 
        /// ConfigurationPropertyDescription instances.</remarks>
        void Initialize(IDictionary<string, object> properties);
        /// <summary>
        /// Configures this data source with string-based properties. The configuration 
        /// properties are described in instances of the class ConfiurationPropertyDescription
        /// that can be retrieved via the ConfigurationPropertyDescription method.
        /// Name of the keys should match these descriptions.
        /// </summary>
        /// <param name="properties">Confiuration properties.</param>
        /// <remarks>Implementing data sources should use the ConfigurationPropertyDescription
        /// objects to parse the string properties into right types before sending them to
        /// the Initialize method, in order to provide a uniform behaviour between
        /// data sources.</remarks>
        void Initialize(IDictionary<string, string> properties);
        /// <summary>
        /// Search for albums with the keywords that are specified. 
        /// </summary>
        /// <param name="keywords">Keywords with which to search</param>
        /// <param name="count">The maximum number of items that should be retrived. If negative
        /// the data source should decide itself how many to return.</param>
        /// <param name="items">Items that should be loaded in the album
        /// </param>
        IList<Album> SearchForAlbums(string keywords, int count, LookupItems items);
        /// <summary>
        /// Retrieves the album by id. 
        /// </summary>
        Album LookupAlbum(string id, LookupItems items);
    }
}
