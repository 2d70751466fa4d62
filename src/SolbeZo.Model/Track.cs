/*
 * Describes a song with its artist, composers, featured artists and album, plus track and disc
 * numbers. Each number comes from its backing field if set, otherwise it is derived from
 * Album.Discs by finding the first disc whose list holds this track. Setting a number back to null
 * restores derivation. Derivation only works once the track is added to a disc of its own Album.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeZo.Model
{
    public class Track
    {
        /// <summary>
        /// Explicit values from the setters; null means derive from the album's discs.
        /// </summary>
        private int? _trackNumber = null;
        private int? _totalTracks = null;
        private int? _discNumber = null;
        private int? _totalDiscs   = null;
        public Track()
        {
            FeaturingArtists = new List<Artist>();
            Composers = new List<Artist>();
        }

        public string Name { get; set; }
        public Artist Artist { get; set; }
        public IList<Artist> Composers { get; private set; }
        public Album Album { get; set; }
        public IList<Artist> FeaturingArtists { get; private set; }

        public int? TrackNumber {
            get {
                if (_trackNumber != null)
                    return _trackNumber;
                if (Album != null && Album.Discs != null)
            {
                    // Track does not override Equals, so Contains and IndexOf match this exact
                    // instance; being third in a disc's list gives 3.
                    var disc = Album.Discs.FirstOrDefault(d => d.Tracks != null && d.Tracks.Contains(this));
                    if (disc != null)
                        return disc.Tracks.IndexOf(this) + 1;
                }
                return null;
            }
            set
            {
                _trackNumber = value;
            }
        }
        public int? TotalTracks { 
            get {
                if (_totalTracks != null)
                    return _totalTracks;
                if (Album != null && Album.Discs != null)
                {
                    var disc = Album.Discs.FirstOrDefault(d => d.Tracks != null && d.Tracks.Contains(this));
                    if (disc != null)
                        return disc.Tracks.Count;
                }
                return null;
            }
            set
            {
                _totalTracks = value;
            }
        }
        public int? DiscNumber { get {
                if (_discNumber != null)
                    return _discNumber;
                if (Album != null && Album.Discs != null)
                {
                    var disc = Album.Discs.FirstOrDefault(d => d.Tracks != null && d.Tracks.Contains(this));
                    if( disc != null)
                        return Album.Discs.IndexOf(disc) + 1;
                }
                return null;
            }
            set { _discNumber = value; }
        }
        public int? TotalDiscs { 
            get {
                if (_totalDiscs != null)
                    return _totalDiscs;
                // Unlike the other getters, this needs no containing disc: an album with two discs
                // reports 2 even if this track is on neither.
                if (Album != null && Album.Discs != null)
                {
                    return Album.Discs.Count;
                }
                return null;
            }
            set
            { 
                _totalDiscs = value;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
