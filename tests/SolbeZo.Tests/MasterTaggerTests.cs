using System.IO;
using SolbeZo.Core;
using SolbeZo.Taggers.Interface;
using Xunit;

namespace SolbeZo.Tests
{
    public class MasterTaggerTests
    {
        [Fact]
        public void LoadsTheTagLibTaggerFromTheTaggersFolder()
        {
            TestConfiguration.Reset();

            var tagger = new MasterTagger();

            ITagger plugin = Assert.Single(MasterTagger.Taggers);
            Assert.Equal("TagLib", plugin.Name);
            Assert.Equal("Taggers", new FileInfo(plugin.GetType().Assembly.Location).Directory.Name);
            Assert.Equal(new[] { ".mp3", ".ogg", ".flac", ".wav", ".wma" }, tagger.SupportedExtensions);
        }
    }
}
