/*
 * Holds only an artist's name, which ToString returns.
 */
namespace SolbeZo.Model
{
    public class Artist
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
