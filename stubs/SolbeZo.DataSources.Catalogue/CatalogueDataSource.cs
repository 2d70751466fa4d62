/*
 * Stand-in for the on-line album databases that data source plug-ins query, which can't be reached
 * here: it searches a small XML album catalogue (Catalogue.xml beside the plug-in by default).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SolbeZo.DataSource.Interface;
using SolbeZo.Model;

namespace SolbeZo.DataSources.Catalogue
{
    /// <summary>
    /// A data source over an XML album catalogue.
    /// </summary>
    public class CatalogueDataSource : IDataSource
    {
        private static readonly string CataloguePathProperty = "CataloguePath";

        private static readonly IList<ConfiurationPropertyDescription> _propertyDescriptions = new List<ConfiurationPropertyDescription>
        {
            new ConfiurationPropertyDescription(CataloguePathProperty, "Path of the album catalogue", typeof(string),
                Path.Combine(Path.GetDirectoryName(typeof(CatalogueDataSource).Assembly.Location), "Catalogue.xml"), null)
        };

        private string _cataloguePath;

        public IFeatureSet Features
        {
            get { return new FeatureSet { ProvidesCovers = true }; }
        }

        public IDataSourceDescription Description
        {
            get { return new DataSourceDescription { Name = "Album catalogue", Link = new Uri(Path.GetFullPath(_cataloguePath)) }; }
        }

        public IList<ConfiurationPropertyDescription> ConfigurationPropertyDescriptions
        {
            get { return _propertyDescriptions; }
        }

        public IDictionary<string, object> ConfigurationPropertyValues { get; private set; }

        public void Initialize(IDictionary<string, object> properties)
        {
            ConfigurationPropertyValues = new ConfigurationPropertyParser(_propertyDescriptions).Parse(properties);
            _cataloguePath = (string)ConfigurationPropertyValues[CataloguePathProperty.ToLower()];
        }

        public void Initialize(IDictionary<string, string> properties)
        {
            Initialize(new ConfigurationPropertyParser(_propertyDescriptions).Parse(properties));
        }

        public IList<Album> SearchForAlbums(string keywords, int count, LookupItems items)
        {
            string[] words = Regex.Split(keywords.ToLower(), @"[^\p{L}\p{Nd}]+").Where(w => w.Length > 0).ToArray();
            var albums = LoadCatalogue().Elements("album")
                .Where(a => words.All(w => ((string)a.Attribute("artist") + " " + (string)a.Attribute("name")).ToLower().Contains(w)));

            return (count < 0 ? albums : albums.Take(count)).Select(a => CreateAlbum(a, items)).ToList();
        }

        public Album LookupAlbum(string id, LookupItems items)
        {
            XElement album = LoadCatalogue().Elements("album").FirstOrDefault(a => (string)a.Attribute("id") == id);
            return album != null ? CreateAlbum(album, items) : null;
        }

        private XElement LoadCatalogue()
        {
            if (!File.Exists(_cataloguePath))
            {
                throw new DataSourceConfigurationException(string.Format("The album catalogue '{0}' does not exist", _cataloguePath));
            }
            return XDocument.Load(_cataloguePath).Root;
        }

        private Album CreateAlbum(XElement element, LookupItems items)
        {
            var artist = new Artist { Name = (string)element.Attribute("artist") };
            var album = new Album
            {
                ID = (string)element.Attribute("id"),
                Name = (string)element.Attribute("name"),
                Artist = artist,
                Genre = (string)element.Attribute("genre"),
                Year = (int?)element.Attribute("year"),
                DetailLink = (string)element.Attribute("link")
            };

            string cover = (string)element.Attribute("cover");
            if ((items & LookupItems.Covers) != 0 && cover != null)
            {
                album.Cover = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_cataloguePath)), cover));
            }

            if ((items & LookupItems.Tracks) != 0)
            {
                foreach (XElement discElement in element.Elements("disc"))
                {
                    var disc = new Disc { Album = album };
                    foreach (XElement trackElement in discElement.Elements("track"))
                    {
                        disc.Tracks.Add(new Track { Name = (string)trackElement.Attribute("name"), Artist = artist, Album = album });
                    }
                    album.Discs.Add(disc);
                }
            }

            return album;
        }
    }
}
