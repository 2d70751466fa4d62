using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolbeZo.Model;

namespace SolbeZo.Core
{
    /// <summary>
    /// Pairs audio files with the tracks of an album.
    /// </summary>
    public class TrackMatcher
    {
        #region Constants

        /// <summary>
        /// The least similarity of two titles, after <see cref="Normalize"/>, that counts as a match.
        /// </summary>
        private static readonly double _minimumSimilarity = 0.8;

        private static readonly Regex _leadingTrackNumber = new Regex(@"^\s*\d+[\s._-]*");
        private static readonly Regex _nonWordCharacters = new Regex(@"[^\p{L}\p{N}]+");

        #endregion

        #region Methods

        /// <summary>
        /// The files' most common artist and album name, or the folder's name where the tags give
        /// neither.
        /// </summary>
        public string SuggestSearchKeywords(string folder, IList<AudioFile> files)
        {
            string artist = files.Select(f => f.Tag.Artist != null ? f.Tag.Artist.Name : null).Where(n => !string.IsNullOrEmpty(n)).SelectMostPopular(n => n);
            string album = files.Select(f => f.Tag.Album != null ? f.Tag.Album.Name : null).Where(n => !string.IsNullOrEmpty(n)).SelectMostPopular(n => n);
            string keywords = string.Join(" ", new[] { artist, album }.Where(k => !string.IsNullOrEmpty(k)));

            return keywords.Length > 0 ? keywords : new DirectoryInfo(folder).Name;
        }

        /// <summary>
        /// Pairs each file with the track of the album whose name is most like the file's title,
        /// the most alike pairs first, each file and each track once at most.
        /// </summary>
        /// <param name="files">The files to match</param>
        /// <param name="album">The album whose tracks are matched</param>
        /// <param name="matchRatio">The share of the files that were matched</param>
        /// <returns>The album's own tracks, by file</returns>
        public IDictionary<AudioFile, Track> Match(IList<AudioFile> files, Album album, out double matchRatio)
        {
            var tracks = album.Discs.SelectMany(d => d.Tracks).Select(t => new { Track = t, Name = Normalize(t.Name) }).ToList();
            var pairs = from file in files
                        let title = Normalize(GetTitle(file))
                        from track in tracks
                        let similarity = GetSimilarity(title, track.Name)
                        where similarity >= _minimumSimilarity
                        orderby similarity descending
                        select new { File = file, Track = track.Track };

            var matches = new Dictionary<AudioFile, Track>();
            foreach (var pair in pairs)
            {
                if (!matches.ContainsKey(pair.File) && !matches.ContainsValue(pair.Track))
                {
                    matches.Add(pair.File, pair.Track);
                }
            }

            matchRatio = files.Any() ? (double)matches.Count / files.Count : 0;
            return matches;
        }

        /// <summary>
        /// Pairs the files in file name order with the tracks in disc then track order.
        /// </summary>
        public IDictionary<AudioFile, Track> MatchAlphabetically(IList<AudioFile> files, Album album)
        {
            var tracks = album.Discs.SelectMany(d => d.Tracks).OrderBy(t => t.DiscNumber).ThenBy(t => t.TrackNumber);

            return files.OrderBy(f => f.Info.Name)
                        .Zip(tracks, (f, t) => new KeyValuePair<AudioFile, Track>(f, t))
                        .ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>
        /// The share of the files that <see cref="Match"/> pairs with the album's tracks.
        /// </summary>
        public double GetMatchFraction(IList<AudioFile> files, Album album)
        {
            double matchRatio;
            Match(files, album, out matchRatio);
            return matchRatio;
        }

        /// <summary>
        /// The tag's title or, where it has none, the file name without extension and leading
        /// track number.
        /// </summary>
        private static string GetTitle(AudioFile file)
        {
            if (file.Tag != null && !string.IsNullOrEmpty(file.Tag.Name))
            {
                return file.Tag.Name;
            }
            return _leadingTrackNumber.Replace(Path.GetFileNameWithoutExtension(file.Info.Name), "");
        }

        /// <summary>
        /// Lower case, with punctuation and runs of spaces made one space.
        /// </summary>
        private static string Normalize(string title)
        {
            return _nonWordCharacters.Replace((title ?? "").ToLowerInvariant(), " ").Trim();
        }

        /// <summary>
        /// The share of characters that need no edit (a typo costs little); where the words of one
        /// title all stand in the other (a dropped word), at least the least similarity that matches.
        /// </summary>
        private static double GetSimilarity(string a, string b)
        {
            if (a.Length == 0 || b.Length == 0)
            {
                return 0;
            }

            double similarity = 1 - (double)GetEditDistance(a, b) / Math.Max(a.Length, b.Length);
            string[] wordsA = a.Split(' ');
            string[] wordsB = b.Split(' ');
            if (!wordsA.Except(wordsB).Any() || !wordsB.Except(wordsA).Any())
            {
                return Math.Max(similarity, _minimumSimilarity);
            }

            return similarity;
        }

        /// <summary>
        /// The Levenshtein distance of two strings.
        /// </summary>
        private static int GetEditDistance(string a, string b)
        {
            int[] previous = Enumerable.Range(0, b.Length + 1).ToArray();
            for (int i = 1; i <= a.Length; i++)
            {
                int[] current = new int[b.Length + 1];
                current[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int substitution = previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
                    current[j] = Math.Min(substitution, Math.Min(previous[j], current[j - 1]) + 1);
                }
                previous = current;
            }
            return previous[b.Length];
        }

        #endregion
    }
}
