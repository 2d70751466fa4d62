/*
 * Exercises the folder-level operations: renaming files from their tags, deleting configured trash
 * files and saving an album cover. Tests that change the configuration reset it again in a finally
 * block, so later tests start from the default configuration.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SolbeZo.Core;
using SolbeZo.Core.Configuration;
using SolbeZo.Model;
using Xunit;

namespace SolbeZo.Tests
{
    public class FileManagerTests
    {
        [Fact]
        public void RenamesByTheTemplateIntoDiscFoldersAndKeepsNamesWithoutTags()
        {
            // Reset deletes the stored configuration and reloads it. The expected names below
            // therefore come from the default naming settings plus the one switch set here.
            Configuration config = TestConfiguration.Reset();
            try
            {
                config.MoveDiscsToFolders = true;
                string folder = TestFiles.NewFolder();
                AudioFile single = TestFiles.AudioFile(Path.Combine(folder, "x.wav"), "Artist", "Single", "Alone", 1);
                // second has no disc number but is listed on the second of two discs. The expected
                // Disc 2 folder shows that the folder follows the track's position in Album.Discs.
                AudioFile second = TestFiles.AudioFile(Path.Combine(folder, "y.wav"), "Artist", "Double", "Later", null);
                var disc1 = new Disc { Album = second.Tag.Album };
                var disc2 = new Disc { Album = second.Tag.Album };
                disc2.Tracks.Add(second.Tag);
                second.Tag.Album.Discs.Add(disc1);
                second.Tag.Album.Discs.Add(disc2);
                // untagged has no artist and no title, and it is expected to keep its name z.wav
                // rather than get a name with empty parts.
                AudioFile untagged = TestFiles.AudioFile(Path.Combine(folder, "z.wav"), null, "Single", null, 2);
                var manager = new FileManager(folder);

                manager.RenameFile(single);
                manager.RenameFile(second);
                manager.RenameFile(untagged);

                // Track number 1 is padded to 01. single's album lists no discs, and the file
                // stays in the top folder.
                Assert.Equal(Path.Combine(folder, "01 - Alone.wav"), single.Info.FullName);
                Assert.True(single.Info.Exists);
                Assert.Equal(Path.Combine(folder, "Disc 2", "01 - Later.wav"), second.Info.FullName);
                Assert.True(second.Info.Exists);
                Assert.Equal(Path.Combine(folder, "z.wav"), untagged.Info.FullName);
            }
            finally
            {
                TestConfiguration.Reset();
            }
        }

        [Fact]
        public void DeletesTrashFilesInSubfoldersAndRemovesEmptyFolders()
        {
            Configuration config = TestConfiguration.Reset();
            try
            {
                // The extension is given in upper case while the files use .nfo, so the match is
                // expected to ignore case.
                config.TrashExtensions.Add(new TrashExtensionConfig { Extension = ".NFO" });
                string folder = TestFiles.NewFolder();
                File.WriteAllText(Path.Combine(folder, "info.nfo"), "");
                Directory.CreateDirectory(Path.Combine(folder, "Scans", "Inner"));
                File.WriteAllText(Path.Combine(folder, "Scans", "Inner", "more.nfo"), "");
                Directory.CreateDirectory(Path.Combine(folder, "Kept"));
                File.WriteAllText(Path.Combine(folder, "Kept", "notes.txt"), "");

                // Scans holds only a trash file two levels down, so once that file goes, Inner and
                // Scans are both empty and expected to be removed. Kept still holds a non-trash
                // file and must survive.
                new FileManager(folder).DeleteTrashFiles();

                Assert.False(File.Exists(Path.Combine(folder, "info.nfo")));
                Assert.False(Directory.Exists(Path.Combine(folder, "Scans")));
                Assert.True(File.Exists(Path.Combine(folder, "Kept", "notes.txt")));
            }
            finally
            {
                TestConfiguration.Reset();
            }
        }

        [Fact]
        public void SavesTheMostCommonCoverAndNoneWithoutCovers()
        {
            TestConfiguration.Reset();
            string folder = TestFiles.NewFolder();
            byte[] red = TestFiles.Cover(Color.Red, ImageFormat.Jpeg);
            AudioFile[] files =
            {
                TestFiles.AudioFile(Path.Combine(folder, "1.wav"), "Artist", "Album", "One", 1),
                TestFiles.AudioFile(Path.Combine(folder, "2.wav"), "Artist", "Album", "Two", 2),
                TestFiles.AudioFile(Path.Combine(folder, "3.wav"), "Artist", "Album", "Three", 3)
            };
            var manager = new FileManager(folder);

            // None of the files carries a cover yet, so no image file is expected.
            manager.SaveCover(files);
            Assert.False(File.Exists(Path.Combine(folder, "Artist - Album.jpg")));

            // Two of the three files carry equal red bytes in separate arrays. The most common
            // cover is therefore expected to be picked by content, not by reference, and saved
            // under an artist - album name.
            files[0].Tag.Album.Cover = TestFiles.Cover(Color.Blue, ImageFormat.Jpeg);
            files[1].Tag.Album.Cover = red;
            files[2].Tag.Album.Cover = (byte[])red.Clone();
            manager.SaveCover(files);
            Assert.Equal(red, File.ReadAllBytes(Path.Combine(folder, "Artist - Album.jpg")));
        }
    }
}
