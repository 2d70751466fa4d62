/*
 * Checks that an album playlist lists its files by disc and then track number, with paths relative
 * to the album folder, in a file named from artist and album.
 */
using System.IO;
using SolbeZo.Core;
using SolbeZo.Model;
using Xunit;

namespace SolbeZo.Tests
{
    public class PlaylistGeneratorTests
    {
        [Fact]
        public void ListsTheFilesInDiscAndTrackOrder()
        {
            TestConfiguration.Reset();
            string folder = TestFiles.NewFolder();
            AudioFile[] files =
            {
                TestFiles.AudioFile(Path.Combine(folder, "Disc 2", "b.wav"), "Artist", "Album", "Four", 1, 2),
                TestFiles.AudioFile(Path.Combine(folder, "c.wav"), "Artist", "Album", "Two", 2, 1),
                TestFiles.AudioFile(Path.Combine(folder, "a.wav"), "Artist", "Album", "One", 1, 1)
            };

            // The input order is b, c, a. The expected order is a (disc 1, track 1), then c (disc
            // 1, track 2), then Disc 2/b (disc 2, track 1).
            new PlaylistGenerator(folder).GeneratePlaylist(files);

            Assert.Equal(new[] { "a.wav", "c.wav", Path.Combine("Disc 2", "b.wav") }, File.ReadAllLines(Path.Combine(folder, "Artist - Album.m3u")));
        }
    }
}
