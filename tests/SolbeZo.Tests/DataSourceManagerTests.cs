/*
 * Tests DataSourceManager against the catalogue data source, the only plug-in found after
 * TestConfiguration.Reset. They cover keyword search, plug-in discovery with the default catalogue
 * path, checks on property descriptions, and saved properties reaching the source. Failures are
 * gathered through the handler the search takes, so a test can assert that none arrived or that
 * exactly one came from a given source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeZo.Core;
using SolbeZo.Core.Configuration;
using SolbeZo.DataSource.Interface;
using SolbeZo.Model;
using Xunit;

namespace SolbeZo.Tests
{
    public class DataSourceManagerTests
    {
        [Fact]
        public void SearchFindsTheAlbumsThatEveryKeywordFits()
        {
            TestConfiguration.Reset();
            var manager = new DataSourceManager();
            var failures = new List<Exception>();

            // The query mixes case and includes a dash, yet it must find exactly one album.
            // Values.Single() relies on there being one data source.
            IList<Album> albums = manager.SearchForAlbums("The Quiet Hours - NORTHERN Lights", 10, LookupItems.All, (ex, source) => failures.Add(ex)).Values.Single();
            IList<Album> none = manager.SearchForAlbums("zebra", 10, LookupItems.All, (ex, source) => failures.Add(ex)).Values.Single();

            Album album = Assert.Single(albums);
            Assert.Equal("Northern Lights", album.Name);
            Assert.Equal(2, album.Discs.Count);
            Assert.NotNull(album.Cover);
            // Discs[1].Tracks[1] is the second track on the second disc, so both of its numbers
            // are expected to be 2.
            Assert.Equal(2, album.Discs[1].Tracks[1].TrackNumber);
            Assert.Equal(2, album.Discs[1].Tracks[1].DiscNumber);
            Assert.Empty(none);
            Assert.Empty(failures);
        }

        [Fact]
        public void GetAllDataSourcePluginsFindsTheCatalogueWithItsDefaultPath()
        {
            TestConfiguration.Reset();

            PluginWrapper plugin = Assert.Single(DataSourceManager.GetAllDataSourcePlugins());

            var dataSource = (IDataSource)plugin.ConstructedPlugin;
            Assert.Equal("Album catalogue", dataSource.Description.Name);
            // Backslashes are turned into slashes so the suffix check holds with either separator.
            // The value is looked up under the lower-cased key.
            Assert.EndsWith("DataSources/Catalogue.xml", ((string)dataSource.ConfigurationPropertyValues["cataloguepath"]).Replace('\\', '/'));
        }

        [Fact]
        public void PropertyDescriptionsTakeValuesOfTheDeclaredTypeOrOfTypesDerivedFromIt()
        {
            // The declared type is object, so the int 10 and the string "ten" are both allowed
            // values, and "ten" is accepted as the default.
            var description = new ConfiurationPropertyDescription("Limit", "Most albums", typeof(object), "ten", new List<object> { 10, "ten" });

            Assert.Equal(new object[] { 10, "ten" }, description.Values);
            // Parsing an empty dictionary gives the default, found under the lower-cased key
            // "limit".
            Assert.Equal("ten", new ConfigurationPropertyParser(new[] { description }).Parse(new Dictionary<string, object>())["limit"]);
            // A plain object is not a string, so it can't be the default of a string property.
            Assert.Throws<ArgumentException>(() => new ConfiurationPropertyDescription("Name", "Text", typeof(string), new object(), null));
        }

        [Fact]
        public void SavedPropertiesReachTheDataSourcesAndAMissingCatalogueReachesTheHandler()
        {
            Configuration config = TestConfiguration.Reset();
            try
            {
                // The key is set with its declared casing, but once saved and passed to the source
                // it is read back as "cataloguepath".
                config.DataSources[0].Properties["CataloguePath"] = "missing.xml";
                config.Save();
                config.Validate();
                var failures = new List<Tuple<Exception, IDataSource>>();

                // A count of -1 sets no limit. The missing file makes the source throw, so the
                // result holds no entry for it and the handler receives the exception with that
                // source.
                IDictionary<IDataSource, IList<Album>> result = new DataSourceManager().SearchForAlbums("quiet", -1, LookupItems.BasicInfo, (ex, source) => failures.Add(Tuple.Create(ex, source)));

                // DataSources is static, so this is the same source the search used, as
                // Assert.Same confirms below.
                IDataSource dataSource = Assert.Single(DataSourceManager.DataSources);
                Assert.Equal("missing.xml", dataSource.ConfigurationPropertyValues["cataloguepath"]);
                Assert.Empty(result);
                Assert.IsType<DataSourceConfigurationException>(Assert.Single(failures).Item1);
                Assert.Same(dataSource, failures[0].Item2);
            }
            finally
            {
                TestConfiguration.Reset();
            }
        }
    }
}
