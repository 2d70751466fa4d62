/*
 * Checks how files are paired with an album's tracks: by loose title match, by the title inside
 * the file name when the tag has none, and alphabetically by file name as a fallback. It also
 * checks how search keywords are suggested.
 */
using System.Collections.Generic;
using System.IO;
using SolbeZo.Core;
using SolbeZo.Model;
using Xunit;

namespace SolbeZo.Tests
{
    public class TrackMatcherTests
    {
        /// <summary>
        /// All tracks go on one disc, so Discs[0].Tracks[i] is the i-th name passed in.
        /// </summary>
        private static Album CreateAlbum(params string[] names)
        {
            var album = new Album { Name = "Album" };
            var disc = new Disc { Album = album };
            foreach (string name in names)
            {
                disc.Tracks.Add(new Track { Name = name, Album = album });
            }
            album.Discs.Add(disc);
            return album;
        }

        /// <summary>
        /// No file is written at this path. The tag gets an empty Artist and Album, so code that
        /// reads them finds objects rather than null.
        /// </summary>
        private static AudioFile File(string name, string title)
        {
            return new AudioFile { Info = new FileInfo(Path.Combine(Path.GetTempPath(), name)), Tag = new Track { Name = title, Artist = new Artist(), Album = new Album() } };
        }

        [Fact]
        public void MatchPairsTitlesThatDifferALittleAndReportsTheRatio()
        {
            Album album = CreateAlbum("Harbour Morning", "Northern Lights", "Salt and Stone", "Rain");
            // typo misses an r, doubles a space and ends with !, yet it must still match Northern
            // Lights. dropped leaves out the word "and".
            AudioFile typo = File("x.wav", "Nothern  lights!");
            AudioFile dropped = File("y.wav", "Salt Stone");
            // With no title in the tag, the track is expected to come from the file name, with the
            // leading number and dash ignored.
            AudioFile fromName = File("03 - Harbour Morning.wav", null);
            AudioFile other = File("z.wav", "Pain");
            double ratio;

            IDictionary<AudioFile, Track> matches = new TrackMatcher().Match(new[] { typo, dropped, fromName, other }, album, out ratio);

            Assert.Same(album.Discs[0].Tracks[1], matches[typo]);
            Assert.Same(album.Discs[0].Tracks[2], matches[dropped]);
            Assert.Same(album.Discs[0].Tracks[0], matches[fromName]);
            Assert.False(matches.ContainsKey(other));
            // Three of the four files are matched, so the ratio is 3/4 = 0.75. Pain stays
            // unmatched even though it is one letter away from Rain.
            Assert.Equal(0.75, ratio);
        }

        [Fact]
        public void FilesWithoutTitlesArePairedAlphabetically()
        {
            Album album = CreateAlbum("One", "Two", "Three");
            AudioFile second = File("Track02.wav", null);
            AudioFile first = File("Track01.wav", null);
            var matcher = new TrackMatcher();
            double ratio;

            // Names like Track01 carry no title to compare, so Match pairs nothing and reports 0.
            // MatchAlphabetically then gives Track01 to One and Track02 to Two, whatever the input
            // order.
            Assert.Empty(matcher.Match(new[] { second, first }, album, out ratio));
            Assert.Equal(0, ratio);
            IDictionary<AudioFile, Track> matches = matcher.MatchAlphabetically(new[] { second, first }, album);

            Assert.Same(album.Discs[0].Tracks[0], matches[first]);
            Assert.Same(album.Discs[0].Tracks[1], matches[second]);
        }

        [Fact]
        public void SuggestsKeywordsFromTheTagsOrTheFolderName()
        {
            AudioFile tagged = File("a.wav", "Song");
            tagged.Tag.Artist.Name = "Mira Vale";
            tagged.Tag.Album.Name = "Glass Garden";
            var matcher = new TrackMatcher();

            // When one of the files has artist and album tags, those form the keywords and the
            // folder path is not used. With no such tags, the last folder name is used instead.
            Assert.Equal("Mira Vale Glass Garden", matcher.SuggestSearchKeywords("/music/x", new[] { tagged, File("b.wav", "Other") }));
            Assert.Equal("Some Album", matcher.SuggestSearchKeywords(Path.Combine(Path.GetTempPath(), "Some Album"), new[] { File("b.wav", "Other") }));
        }
    }
}
