/*
 * Holds one UI column width, read from a column element's width attribute.
 */
namespace SolbeZo.Core.Configuration
{
    public class ColumnConfig
    {
        public int Width { get; set; }
    }
}
