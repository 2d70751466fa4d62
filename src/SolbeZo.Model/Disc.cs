/*
 * Holds one disc's tracks in order; a track's position here gives its derived track number.
 */
using System.Collections.Generic;

namespace SolbeZo.Model
{
    public class Disc
    {
        public Disc()
        {
            Tracks = new List<Track>();
        }

        public Album Album { get; set; }
        public IList<Track> Tracks { get; private set; }

        public override string ToString()
        {
            return "Disc";
        }
    }
}
