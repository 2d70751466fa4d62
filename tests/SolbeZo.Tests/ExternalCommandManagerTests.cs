/*
 * Checks that a command with a per-file placeholder runs once for each file, and that a command
 * with an all-files placeholder runs once with every path as arguments. The outputs may appear
 * after Execute returns, so the test polls for the files the commands create instead of checking
 * them at once.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using SolbeZo.Core;
using SolbeZo.Model;
using Xunit;

namespace SolbeZo.Tests
{
    public class ExternalCommandManagerTests
    {
        [Fact]
        public void RunsFileCommandsOncePerFileAndAlbumCommandsOnceWithAllFiles()
        {
            string folder = TestFiles.NewFolder();
            AudioFile[] files =
            {
                TestFiles.AudioFile(Path.Combine(folder, "1.wav"), "Artist", "Album", "One", 1),
                TestFiles.AudioFile(Path.Combine(folder, "2.wav"), "Artist", "Album", "Two", 2)
            };
            string album = Path.Combine(folder, "album.done");
            var manager = new ExternalCommandManager();

            Assert.True(ExternalCommandManager.IsAppliedToSingleFile("touch %f.done"));
            foreach (AudioFile file in files)
            {
                manager.Execute("touch %f.done", file);
            }
            // With sh -c, the first word after the script becomes $0 and the next becomes $1. So
            // when %a expands to the two file paths, the script echoes both paths into album.done.
            Assert.True(ExternalCommandManager.IsAppliedToAllFiles("\"/bin/sh\" -c \"echo $0 $1 > " + album + "\" %a"));
            manager.Execute("\"/bin/sh\" -c \"echo $0 $1 > " + album + "\" %a", files);

            Assert.True(WaitFor(files[0].Info.FullName + ".done"));
            Assert.True(WaitFor(files[1].Info.FullName + ".done"));
            Assert.True(WaitFor(album));
            Assert.Equal(files[0].Info.FullName + " " + files[1].Info.FullName, File.ReadAllText(album).Trim());
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 seconds, then reports whether the file exists, so a slow
        /// command fails the test instead of hanging it.
        /// </summary>
        private static bool WaitFor(string path)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!File.Exists(path) && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            return File.Exists(path);
        }
    }
}
