/*
 * Keeps the application settings in one shared instance that is created on first access and
 * mirrors an XML file in the user's application-data folder. Creating the instance runs Reload.
 * Reload validates the file against an embedded schema and deletes the file if it is malformed or
 * breaks the schema. It then loads the file (GetConfigPath writes the embedded default when none
 * exists) and fills the lists and values. Save rebuilds the same element tree from the current
 * values and overwrites the file. Both Reload and Save raise ConfigurationChanged at the end,
 * after every value is in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml;
using System.Reflection;
using System.Xml.Schema;

namespace SolbeZo.Core.Configuration
{
    /// <summary>
    /// Signature that handlers of ConfigurationChanged must have.
    /// </summary>
    public delegate void ConfigurationChangedEventHandler(object sender, ConfigurationChangedEventArgs args);

    /// <summary>
    /// Constructed only through Instance, so every caller shares the same lists and values.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Subfolder under the application-data folder; GetConfigPath creates it when it is
        /// missing.
        /// </summary>
        private static readonly string _configFolder = "SolbeZo";
        /// <summary>
        /// Configuration filename.
        /// </summary>
        private static readonly string _configFilename = "config.xml";

        /// <summary>
        /// XML namespace for serialized XML documents
        /// </summary>
        private static readonly XNamespace NS = "http://solbezo.sourceforge.net/0.2/config/";

        /// <summary>
        /// Configuration singleton.
        /// </summary>
        private static Configuration _instance = null;

        /// <summary>
        /// Private constructor to ensure singletoon.
        /// </summary>
        private Configuration()
        {
            // The lists are created once here; Reload clears and refills these same objects rather
            // than replacing them.
            Taggers = new List<TaggerConfig>();
            DataSources = new List<DataSourceConfig>();
            Columns = new List<ColumnConfig>();
            TrashExtensions = new List<TrashExtensionConfig>();
            ExternalCommands = new List<ExternalCommandConfig>();
            // Unlike the lists, Reload replaces this object, so a reference kept from before a
            // reload still shows the old templates.
            NameTemplates = new NameTemplateConfigs();
        }

        /// <summary>
        /// Fired when the configuration has been reloaded or changed.
        /// </summary>
        public event ConfigurationChangedEventHandler ConfigurationChanged;

        /// <summary>
        /// Configuration instance.
        /// First call will load configuration.
        /// </summary>
        public static Configuration Instance
        {   
            get
            {
                if (_instance == null)
                {
                    // The field is set before Reload runs. If Reload throws, later calls return
                    // this instance with its empty lists and do not try to load again.
                    _instance = new Configuration();
                    _instance.Reload();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Loaded taggers.
        /// </summary>
        public IList<TaggerConfig> Taggers { get; internal set; }

        /// <summary>
        /// Loaded data source plugins.
        /// </summary>
        public IList<DataSourceConfig> DataSources { get; internal set; }

        /// <summary>
        /// Loaded columns.
        /// </summary>
        public IList<ColumnConfig> Columns { get; internal set; }

        /// <summary>
        /// One entry per extension element, from its value attribute, under trashFileExtensions.
        /// </summary>
        public IList<TrashExtensionConfig> TrashExtensions { get; internal set; }

        /// <summary>
        /// One entry per command element, from its value attribute, under externalCommands.
        /// </summary>
        public IList<ExternalCommandConfig> ExternalCommands { get; internal set; }

        /// <summary>
        /// Set as a whole from the four template attributes under nameTemplates.
        /// </summary>
        public NameTemplateConfigs NameTemplates { get; internal set; }

        /// <summary>
        /// X coordinate of the form window.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Y coordinate of the form window.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Width of the form window.
        /// </summary>
        public int Width { get; set; }
        
        /// <summary>
        /// Height of the form window.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Was the form window maximized?
        /// </summary>
        public bool IsMaximized { get; set; }

        /// <summary>
        /// Check to generate playlists.
        /// </summary>
        public bool GeneratePlaylist { get; set; }

        /// <summary>
        /// Check to rename files.
        /// </summary>
        public bool RenameFiles { get; set; }

        /// <summary>
        /// Check to save cover.
        /// </summary>
        public bool SaveCover { get; set; }

        /// <summary>
        /// Check to search on load.
        /// </summary>
        public bool SearchOnLoad { get; set; }

        /// <summary>
        /// Check to move discs to folders.
        /// </summary>
        public bool MoveDiscsToFolders { get; set; }

        /// <summary>
        /// Read from and written to the matchAlphabeticallyAsFallback element under general.
        /// </summary>
        public bool MatchAlphabeticallyAsFallback { get; set; }

        /// <summary>
        /// Reload configuration from configuration file.
        /// </summary>
        /// <exception cref="InvalidConfigurationException">Thrown if configuration is invalid.</exception>
        public void Reload()
        {
            // A malformed or schema-breaking file is deleted, so the Load below recreates the
            // embedded default and the user's settings are lost. Other exceptions, such as I/O
            // errors, leave this method. Validate's using block has already closed the file before
            // the delete runs.
            try
            {
                Validate();
            }
            catch (XmlException)
            {
                // could be thrown if the file is not valid xml, which shouldn't happen
                File.Delete(GetConfigPath());
            }
            catch (InvalidConfigurationException)
            {
                // could be thrown if the file doesn't match the schema, which shouldn't happen
                File.Delete(GetConfigPath());
            }

            // If the file was just deleted, GetConfigPath writes the default again before this
            // load reads it.
            var doc = XDocument.Load(GetConfigPath());

            // The chain of Element calls runs now, and a missing element throws a
            // NullReferenceException here. The Select projections are deferred: a missing
            // attribute or a bad number surfaces only when AddRange enumerates them below, after
            // the lists have been cleared.
            var taggers = doc.Element(NS + "config")
                            .Element(NS + "plugins")
                            .Element(NS + "taggers")
                            .Elements(NS + "tagger")
                            .Select(e => new TaggerConfig
                                {
                                    File = e.Attribute("file").Value,
                                    Type = e.Attribute("type").Value,
                                });

            // The properties element is optional and gives an empty dictionary when it is absent.
            // ToDictionary throws ArgumentException when two property elements share a name.
            var dataSources = doc.Element(NS + "config")
                                .Element(NS + "plugins")
                                .Element(NS + "dataSources")
                                .Elements(NS + "dataSource")
                                .Select(e => new DataSourceConfig
                                    {
                                        File = e.Attribute("file").Value,
                                        Type = e.Attribute("type").Value,
                                        Properties = e.Element(NS + "properties") != null ? e.Element(NS + "properties").Elements(NS + "property").ToDictionary(p => p.Attribute("name").Value, p => p.Attribute("value").Value) : new Dictionary<string, string>(),
                                    });

            // int.Parse throws FormatException for a width such as "12px" or "".
            var columns = doc.Element(NS + "config")
                            .Element(NS + "ui")
                            .Element(NS + "columns")
                            .Elements(NS + "column")
                            .Select(c => new ColumnConfig
                                {
                                    Width = int.Parse(c.Attribute("width").Value)
                                });

            // Each extension is taken from the value attribute, not from the element's text.
            var trashFileExtensions = doc.Element(NS + "config")
                                        .Element(NS + "trashFileExtensions")
                                        .Elements(NS + "extension")
                                        .Select(e => new TrashExtensionConfig
                                            {
                                                Extension = e.Attribute("value").Value
                                            });

            var externalCommands = doc.Element(NS + "config")
                                        .Element(NS + "externalCommands")
                                        .Elements(NS + "command")
                                        .Select(e => new ExternalCommandConfig
                                        {
                                            Command = e.Attribute("value").Value
                                        });

            // Clearing and refilling the existing lists keeps references held by other code valid;
            // those holders see the new entries.
            Taggers.Clear();
            DataSources.Clear();
            Columns.Clear();
            TrashExtensions.Clear();
            ExternalCommands.Clear();
            Taggers.AddRange(taggers);
            DataSources.AddRange(dataSources);
            Columns.AddRange(columns);
            TrashExtensions.AddRange(trashFileExtensions);
            ExternalCommands.AddRange(externalCommands);

            // These elements must all be present and must parse. For example, a width of "800"
            // gives 800, while "800.5" throws FormatException.
            Width = int.Parse(doc.Element(NS + "config").Element(NS + "ui").Element(NS + "width").Value);
            Height = int.Parse(doc.Element(NS + "config").Element(NS + "ui").Element(NS + "height").Value);
            Left = int.Parse(doc.Element(NS + "config").Element(NS + "ui").Element(NS + "left").Value);
            Top = int.Parse(doc.Element(NS + "config").Element(NS + "ui").Element(NS + "top").Value);
            // bool.Parse accepts "true" or "false" in any case, with surrounding white space. It
            // rejects "1" and "0", although XML Schema booleans allow those.
            IsMaximized = bool.Parse(doc.Element(NS + "config").Element(NS + "ui").Element(NS + "maximized").Value);

            // Each template attribute must exist; a missing one throws NullReferenceException.
            NameTemplates = new NameTemplateConfigs
            {
                AudioFileTemplate = new NameTemplateConfig { Template = doc.Element(NS + "config").Element(NS + "nameTemplates").Element(NS + "audioFile").Attribute("template").Value },
                CoverFileTemplate = new NameTemplateConfig { Template = doc.Element(NS + "config").Element(NS + "nameTemplates").Element(NS + "coverFile").Attribute("template").Value },
                DiscFolderTemplate = new NameTemplateConfig { Template = doc.Element(NS + "config").Element(NS + "nameTemplates").Element(NS + "discFolder").Attribute("template").Value },
                PlaylistFileTemplate = new NameTemplateConfig { Template = doc.Element(NS + "config").Element(NS + "nameTemplates").Element(NS + "playlistFile").Attribute("template").Value }
            };

            // Same rules as the ui flags: each element must exist and hold "true" or "false".
            RenameFiles = bool.Parse(doc.Element(NS + "config").Element(NS + "general").Element(NS + "renameFiles").Value);
            SaveCover = bool.Parse(doc.Element(NS + "config").Element(NS + "general").Element(NS + "saveCover").Value);
            GeneratePlaylist = bool.Parse(doc.Element(NS + "config").Element(NS + "general").Element(NS + "generatePlaylist").Value);
            MatchAlphabeticallyAsFallback = bool.Parse(doc.Element(NS + "config").Element(NS + "general").Element(NS + "matchAlphabeticallyAsFallback").Value);
            SearchOnLoad = bool.Parse(doc.Element(NS + "config").Element(NS + "general").Element(NS + "searchOnLoad").Value);
            MoveDiscsToFolders = bool.Parse(doc.Element(NS + "config").Element(NS + "general").Element(NS + "moveDiscsToFolders").Value);

            // Raised only after every value is set, so handlers read a complete configuration.
            OnConfigurationChanged(new ConfigurationChangedEventArgs());
        }

        /// <summary>
        /// Serialize configuration into configuration file.
        /// </summary>
        public void Save()
        {
            // The document is built from scratch, so the file holds only what these properties
            // contain.
            var doc = new XDocument();

            // serialize document root element
            var config = new XElement(NS + "config");

            // add general elements
            config.Add(new XElement(NS + "general",
                            new XElement(NS + "renameFiles", RenameFiles.ToXmlString()),
                            new XElement(NS + "generatePlaylist", GeneratePlaylist.ToXmlString()),
                            new XElement(NS + "saveCover", SaveCover.ToXmlString()),
                            new XElement(NS + "searchOnLoad", SearchOnLoad.ToXmlString()),
                            new XElement(NS + "moveDiscsToFolders", MoveDiscsToFolders.ToXmlString()),
                            new XElement(NS + "matchAlphabeticallyAsFallback", MatchAlphabeticallyAsFallback.ToXmlString())
            ));

            // add plugin elements
            config.Add(new XElement(NS + "plugins",
                            new XElement(NS + "taggers",
                                Taggers.Select(t => new XElement(NS + "tagger",
                                    new XAttribute("file", t.File),
                                    new XAttribute("type", t.Type)
                                ))
                            ),
                            new XElement(NS + "dataSources",
                                DataSources.Select(d => new XElement(NS + "dataSource",
                                    new XAttribute("file", d.File),
                                    new XAttribute("type", d.Type),
                                    new XElement(NS + "properties",
                                        d.Properties.Select(p => new XElement(NS + "property",
                                            new XAttribute("name", p.Key),
                                            new XAttribute("value", p.Value)
                                        ))
                                    )
                                ))
                            )
                        ));

            // add ui elements
            config.Add(new XElement(NS + "ui",
                            new XElement(NS + "columns",
                                Columns.Select(c => new XElement(NS + "column",
                                    new XAttribute("width", c.Width)
                                ))
                            ),
                            new XElement(NS + "width", "" + Width),
                            new XElement(NS + "height", "" + Height),
                            new XElement(NS + "left", "" + Left),
                            new XElement(NS + "top", "" + Top),
                            new XElement(NS + "maximized", IsMaximized.ToXmlString())
                        ));

            // add external commands
            config.Add(new XElement(NS + "externalCommands",
                            ExternalCommands.Select(c => new XElement(NS + "command",
                            new XAttribute("value", c.Command)
                            ))
                        ));

            // add trash extensions
            config.Add(new XElement(NS + "trashFileExtensions",
                            TrashExtensions.Select(e => new XElement(NS + "extension",
                                new XAttribute("value", e.Extension)
                            ))
                        ));

            // add name templates
            config.Add(new XElement(NS + "nameTemplates",
                            new XElement(NS + "audioFile",
                                new XAttribute("template", NameTemplates.AudioFileTemplate.Template)
                            ),
                            new XElement(NS + "coverFile",
                                new XAttribute("template", NameTemplates.CoverFileTemplate.Template)
                            ),
                            new XElement(NS + "playlistFile",
                                new XAttribute("template", NameTemplates.PlaylistFileTemplate.Template)
                            ),
                            new XElement(NS + "discFolder",
                                new XAttribute("template", NameTemplates.DiscFolderTemplate.Template)
                            )
                        ));

            // The root is attached only after all its children are built. Any null File, Type,
            // Command, Extension or Template value makes its XAttribute throw
            // ArgumentNullException before the file is touched.
            doc.Add(config);

            // save document to file
            doc.Save(GetConfigPath());

            // The file is not validated again after writing; handlers see the in-memory values
            // that were just saved.
            OnConfigurationChanged(new ConfigurationChangedEventArgs());
        }

        /// <summary>
        /// Returns normally when the file matches the embedded schema. It throws
        /// InvalidConfigurationException at the first schema error and XmlException when the file
        /// is not well-formed XML. GetConfigPath writes the default first if no file exists.
        /// </summary>
        public void Validate()
        {
            string path = GetConfigPath();
            // The using block closes the file even when validation throws, which lets Reload
            // delete it afterwards.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                var xmlReader = XmlReader.Create(stream);

                var assembly = Assembly.GetExecutingAssembly();
                
                // The schema is read from a resource embedded in this assembly, looked up by its
                // manifest name.
                using (var schemaStream = assembly.GetManifestResourceStream("SolbeZo.Core.Configuration.ConfigurationSchema.xsd"))
                {
                    ValidateXmlDocument(xmlReader, schemaStream);
                }
            }
        }

        /// <summary>
        /// Validation happens while the wrapping reader is read, so the whole document must be read
        /// for every error to be seen.
        /// </summary>
        private void ValidateXmlDocument(XmlReader documentToValidate, Stream schemaStream)
        {
            // One handler serves both schema loading and document validation. It ignores warnings
            // and turns the first error into an exception, which ends reading there.
            ValidationEventHandler eventHandler = (s, a) =>
                {
                    if (a.Severity == XmlSeverityType.Error)
                    {
                        throw new InvalidConfigurationException("The configuration is invalid", a.Exception);
                    }
                };

            // Errors in the schema itself also come out as InvalidConfigurationException.
            var schema = XmlSchema.Read(schemaStream, eventHandler);

            var xmlSchemaSet = new XmlSchemaSet();
            xmlSchemaSet.Add(schema);

            var settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = xmlSchemaSet;
            // ReportValidationWarnings passes warnings to the handler, which drops them.
            // ProcessIdentityConstraints makes xs:key, xs:keyref and xs:unique rules in the schema
            // take effect.
            settings.ValidationFlags = XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.ProcessIdentityConstraints;
            // With a handler attached, the reader calls it instead of throwing
            // XmlSchemaValidationException, so the handler decides which issues end validation.
            settings.ValidationEventHandler += eventHandler;

            using (XmlReader reader = XmlReader.Create(documentToValidate, settings))
            {
                // Reading every node is what drives validation; nothing else needs to happen per
                // node.
                while (reader.Read())
                {
                }
            }
        }

        /// <summary>
        /// Get the path to the configuration file.
        /// </summary>
        /// <returns>Path to configuration file.</returns>
        private string GetConfigPath()
        {
            // The result is the user's application-data folder plus "SolbeZo" plus "config.xml".
            var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _configFolder);
            var configFile = Path.Combine(configPath, _configFilename);

            // This is not in the constructor, because constructor
            // can be only called by singleton initialization.
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }

            // Reload and Save call this several times per run, so these checks and the default
            // copy repeat until a file exists.
            if (!File.Exists(configFile))
            {
                // load default config file as resource and copy it to the config path
                var assembly = Assembly.GetExecutingAssembly();
                using (var input = assembly.GetManifestResourceStream("SolbeZo.Core.Configuration.DefaultConfig.xml"))
                {
                    using (var output = File.Create(configFile))
                    {
                        // The default is copied in 8192-byte chunks. Only the bytes read are
                        // written, so the last chunk may be short. For example, a 20000-byte file
                        // is written as 8192, 8192 and 3616 bytes.
                        var buffer = new byte[8192];
                        int number = 0;
                        while ((number = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, number);
                        }
                    }
                }
            }

            return configFile;
        }

        /// <summary>
        /// Raises the <see cref="ConfigurationChanged"/> event.
        /// </summary>
        /// <param name="args">Event arguments.</param>
        protected virtual void OnConfigurationChanged(ConfigurationChangedEventArgs args)
        {
            // The event is null while no handler is attached, so it must be checked before it is
            // invoked.
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(this, args);
            }
        }
    }
}
