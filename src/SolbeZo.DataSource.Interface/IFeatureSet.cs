namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// Indicates functionality of the data source. Data source implementations
    /// should respect this object about their ability to provide the information
    /// that they state.
    /// </summary>
    public interface IFeatureSet
    {
        /// <summary>
        /// If this is true, the plugin can provide front and back covers, but not
        /// the images.
        /// </summary>
        bool ProvidesCovers { get; }
    }
}
