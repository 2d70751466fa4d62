/*
 * Checks how name templates are filled from a track: each %token% is replaced by its value, and
 * characters that a file name cannot hold are dropped.
 */
using SolbeZo.Core;
using SolbeZo.Model;
using Xunit;

namespace SolbeZo.Tests
{
    public class NameTemplateManagerTests
    {
        [Fact]
        public void FillsEveryTokenAndDropsCharactersThatAFileNameCantHold()
        {
            var artist = new Artist { Name = "AC/DC" };
            var track = new Track { Name = "Back in Black", Artist = artist, Album = new Album { Name = "Back in Black", Artist = artist }, TrackNumber = 6, DiscNumber = 1 };
            var manager = new NameTemplateManager();

            // The slash in AC/DC is dropped. Track number 6 becomes 06, while disc 1 stays
            // unpadded.
            Assert.Equal("ACDC - Back in Black - 1-06 Back in Black", manager.FormatFileName("%artist% - %album% - %disc%-%track% %title%", track));
            Assert.Equal("Disc 2", manager.FormatDiscFolderName("Disc %disc%", 2));
        }

        [Fact]
        public void AMissingValueGivesEmptyText()
        {
            var track = new Track { Name = "Intro" };

            // The track has only a name, so the track, artist, album and disc tokens give empty
            // text, leaving " - Intro".
            Assert.Equal(" - Intro", new NameTemplateManager().FormatFileName("%track% - %title%%artist%%album%%disc%", track));
        }
    }
}
