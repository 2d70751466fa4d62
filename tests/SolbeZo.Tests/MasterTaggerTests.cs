/*
 * Checks that the tagger plug-ins are loaded from the Taggers folder, that exactly one named
 * TagLib is found, and which extensions the master tagger then reports.
 */
using System;
using System.IO;
using System.Reflection;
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

            // The test asserts on the static MasterTagger.Taggers after creating an instance, so
            // construction is expected to fill that list.
            var tagger = new MasterTagger();

            ITagger plugin = Assert.Single(MasterTagger.Taggers);
            Assert.Equal("TagLib", plugin.Name);
            Assert.Equal("Taggers", new FileInfo(plugin.GetType().Assembly.Location).Directory.Name);
            Assert.Equal(new[] { ".mp3", ".ogg", ".flac", ".wav", ".wma" }, tagger.SupportedExtensions);

            // the plug-in's own dependencies are found beside the core, whatever the working directory
            string dependency = AssemblyName.GetAssemblyName(Path.Combine("Taggers", "TagLibSharp.dll")).FullName;
            string workingDirectory = Environment.CurrentDirectory;
            try
            {
                // With the working directory moved to the temp folder, the load can succeed only
                // by a lookup that does not depend on the working directory. The finally block
                // restores the directory for the other tests.
                Environment.CurrentDirectory = Path.GetTempPath();
                Assert.Equal(dependency, Assembly.Load(dependency).FullName);
            }
            finally
            {
                Environment.CurrentDirectory = workingDirectory;
            }
        }
    }
}
