/*
 * Tests how the Configuration object handles its file. Each test starts from
 * TestConfiguration.Reset, after which a file exists at TestConfiguration.FilePath. Tests that
 * change and save values call Reset again in finally, so later tests see the defaults. Together
 * they check the defaults written when no file exists, a save and reload round trip, and a
 * hand-broken file falling back to those defaults.
 */
using System.IO;
using System.Linq;
using SolbeZo.Core.Configuration;
using Xunit;

namespace SolbeZo.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void WithoutAFileTheDefaultIsWrittenValidAndLoaded()
        {
            Configuration config = TestConfiguration.Reset();

            Assert.True(File.Exists(TestConfiguration.FilePath));
            config.Validate();
            TaggerConfig tagger = Assert.Single(config.Taggers);
            Assert.Equal("SolbeZo.Taggers.TagLib.dll", tagger.File);
            Assert.Equal("SolbeZo.Taggers.TagLib.TagLibTagger", tagger.Type);
            Assert.Equal(800, config.Width);
            Assert.Equal(600, config.Height);
            Assert.Equal("%track% - %title%", config.NameTemplates.AudioFileTemplate.Template);
            Assert.Equal("%artist% - %album%", config.NameTemplates.CoverFileTemplate.Template);
            Assert.Equal("%artist% - %album%", config.NameTemplates.PlaylistFileTemplate.Template);
            Assert.Equal("Disc %disc%", config.NameTemplates.DiscFolderTemplate.Template);
        }

        [Fact]
        public void SavedValuesPassValidationAndAreReadBack()
        {
            Configuration config = TestConfiguration.Reset();
            try
            {
                config.Width = 1024;
                // Validate runs after Save, so validation must accept a negative Left and the
                // added column, command and trash extension entries.
                config.Left = -5;
                config.IsMaximized = true;
                config.MoveDiscsToFolders = true;
                config.Columns.Add(new ColumnConfig { Width = 120 });
                config.ExternalCommands.Add(new ExternalCommandConfig { Command = "touch %f.done" });
                config.TrashExtensions.Add(new TrashExtensionConfig { Extension = ".nfo" });
                config.NameTemplates.DiscFolderTemplate.Template = "CD%disc%";
                config.Save();
                config.Validate();

                // These are changed after saving, so the assertions below pass only if Reload
                // reads the saved 1024 and true back from the file.
                config.Width = 1;
                config.IsMaximized = false;
                config.Reload();

                Assert.Equal(1024, config.Width);
                Assert.Equal(-5, config.Left);
                Assert.True(config.IsMaximized);
                Assert.True(config.MoveDiscsToFolders);
                Assert.Equal(120, Assert.Single(config.Columns).Width);
                Assert.Equal("touch %f.done", Assert.Single(config.ExternalCommands).Command);
                Assert.Equal(".nfo", Assert.Single(config.TrashExtensions).Extension);
                Assert.Equal("CD%disc%", config.NameTemplates.DiscFolderTemplate.Template);
                // Saving the other sections must not drop the single default tagger.
                Assert.Single(config.Taggers);
            }
            finally
            {
                TestConfiguration.Reset();
            }
        }

        /// <summary>
        /// One case is malformed XML; the other is well-formed but gives renameFiles a value that
        /// is not a boolean. Both must end with the default width and tagger.
        /// </summary>
        [Theory]
        [InlineData("<config><general>")]
        [InlineData("<config xmlns=\"http://solbezo.sourceforge.net/0.2/config/\"><general><renameFiles>maybe</renameFiles></general></config>")]
        public void AFileBrokenByHandIsReplacedByTheDefault(string content)
        {
            TestConfiguration.Reset();
            File.WriteAllText(TestConfiguration.FilePath, content);

            Configuration.Instance.Reload();

            Assert.Equal(800, Configuration.Instance.Width);
            Assert.Single(Configuration.Instance.Taggers);
            Configuration.Instance.Validate();
        }
    }
}
