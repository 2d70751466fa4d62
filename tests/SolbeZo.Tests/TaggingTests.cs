/*
 * Covers the master tagger: tags written to a WAV file are read back, missing or unsupported files
 * raise the tagger's own exceptions, and featured artists are split out of track titles. The two
 * tests that use the plug-ins reset the configuration first.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SolbeZo.Core;
using SolbeZo.Model;
using SolbeZo.Taggers.Interface;
using Xunit;

namespace SolbeZo.Tests
{
    public class TaggingTests
    {
        [Fact]
        public void TagsWrittenThroughTheMasterTaggerAreReadBack()
        {
            TestConfiguration.Reset();
            string folder = TestFiles.NewFolder();
            AudioFile file = TestFiles.AudioFile(Path.Combine(folder, "a.wav"), "Artist", "Album", "Song", 3, 2);
            file.Tag.FeaturingArtists.Add(new Artist { Name = "Guest" });
            file.Tag.Composers.Add(new Artist { Name = "Writer" });
            file.Tag.Album.Genre = "Rock";
            file.Tag.Album.Year = 1999;
            // The cover goes in as a 20x10 PNG, yet the checks below expect a 300x300 JPEG back,
            // so writing is expected to convert and resize it.
            file.Tag.Album.Cover = TestFiles.Cover(Color.Red, ImageFormat.Png);
            var tagger = new MasterTagger();

            tagger.TagTrack(file);
            // ReadTag returns an object whose Tag holds a Track parsed from the file on disk, not
            // the Track that file.Tag holds in memory.
            Track read = tagger.ReadTag(file.Info.FullName).Tag;

            Assert.Equal("Song", read.Name);
            Assert.Equal("Artist", read.Artist.Name);
            Assert.Equal(new[] { "Guest" }, read.FeaturingArtists.Select(a => a.Name));
            Assert.Equal(new[] { "Writer" }, read.Composers.Select(a => a.Name));
            Assert.Equal("Album", read.Album.Name);
            Assert.Equal("Rock", read.Album.Genre);
            Assert.Equal(1999, read.Album.Year);
            Assert.Equal(2, read.DiscNumber);
            Assert.Equal(3, read.TrackNumber);
            using (Image cover = Image.FromStream(new MemoryStream(read.Album.Cover)))
            {
                Assert.Equal(new Size(300, 300), cover.Size);
                Assert.Equal(ImageFormat.Jpeg.Guid, cover.RawFormat.Guid);
            }
        }

        [Fact]
        public void UnsupportedAndMissingFilesRaiseTheTaggersExceptions()
        {
            TestConfiguration.Reset();
            string folder = TestFiles.NewFolder();
            string text = Path.Combine(folder, "notes.txt");
            File.WriteAllText(text, "not audio");
            var tagger = new MasterTagger();

            // The text file goes straight to the plug-in, bypassing the master, and the plug-in is
            // expected to throw TaggerException.
            Assert.Throws<TaggerException>(() => MasterTagger.Taggers[0].ReadTag(text));
            // The qualified name is needed because the using on System.IO also brings in
            // System.IO.IOException. This is the tagger interface's own type.
            Assert.Throws<Taggers.Interface.IOException>(() => tagger.ReadTag(Path.Combine(folder, "missing.wav")));
            AudioFile missing = TestFiles.AudioFile(Path.Combine(folder, "gone.wav"), "Artist", "Album", "Song", 1);
            // The WAV file is deleted after its AudioFile was built, so TagTrack receives a
            // FileInfo whose file is gone.
            missing.Info.Delete();
            Assert.Throws<Taggers.Interface.IOException>(() => tagger.TagTrack(missing));
        }

        [Fact]
        public void ExtractFeaturingArtistsFromTheTitle()
        {
            var artist = new Artist { Name = "Artist" };
            var album = new Album { Artist = artist };
            // Three title shapes are tested: a feat. list in parentheses joined by &, a dash
            // followed by a comma list that starts with the track's own artist, and a bare feat.
            // marker with no names.
            var featured = new Track { Name = "Song (feat. A & B)", Artist = artist, Album = album };
            var listed = new Track { Name = "Song - Artist, A", Artist = artist, Album = album };
            var marker = new Track { Name = "Song feat.", Artist = artist, Album = album };
            var tagger = new MasterTagger();

            tagger.ExtractFeaturingArtists(featured);
            tagger.ExtractFeaturingArtists(listed);
            tagger.ExtractFeaturingArtists(marker);

            Assert.Equal("Song", featured.Name);
            Assert.Equal(new[] { "A", "B" }, featured.FeaturingArtists.Select(a => a.Name));
            Assert.Equal("Song", listed.Name);
            // Artist is left out because it is the track's own artist, leaving only A.
            Assert.Equal(new[] { "A" }, listed.FeaturingArtists.Select(a => a.Name));
            // The bare marker is removed from the title even though no name follows it.
            Assert.Equal("Song", marker.Name);
            Assert.Empty(marker.FeaturingArtists);
        }
    }
}
