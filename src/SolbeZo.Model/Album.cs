/*
 * Describes an album: artist, genre, year, comment, cover image bytes and an ordered list of
 * discs, from which Track derives disc and track numbers.
 */
using System.Collections.Generic;

namespace SolbeZo.Model
{
    public class Album
    {
        public Album()
        {
            Discs = new List<Disc>();
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public Artist Artist { get; set; }
        /// <summary>
        /// Created empty in the constructor and never replaced, so callers add discs in place.
        /// </summary>
        public IList<Disc> Discs { get; private set; }
        public string Genre { get; set; }
        public int? Year { get; set; }
        public string Comment { get; set; }
        public byte[] Cover { get; set; }

        public string DetailLink { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
