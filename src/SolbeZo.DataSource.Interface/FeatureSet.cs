namespace SolbeZo.DataSource.Interface
{
    /// <summary>
    /// Default implementation of IFeatureSet
    /// </summary>
    public class FeatureSet : IFeatureSet
    {
        public bool ProvidesCovers { get; set; }
    }
}
