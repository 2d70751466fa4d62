/*
 * Sends tagging and tag reading to plugin taggers chosen by file extension, and splits featured
 * artists out of track titles. The static constructor hooks assembly resolution to the Taggers
 * plugin folder. It then reloads the taggers whenever the configuration changes, and loads them
 * once at start. ReloadTaggers builds each configured tagger through LoadTagger and replaces the
 * shared static Taggers list as a whole. Each per-file call then uses the first tagger whose
 * extensions include the file's lower-cased extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeZo.Taggers.Interface;
using System.IO;
using SolbeZo.Core.Configuration;
using SolbeZo.Model;

namespace SolbeZo.Core {
    /// <summary>
    /// Master tagger for tagging file.
    /// Relies on all taggers added so that only one tagger is used.
    /// </summary>
    public class MasterTagger : ITagger {
        private static readonly string TaggerPath = "Taggers";
        public static List<ITagger> Taggers { get; private set; }

        static MasterTagger() {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Assembly lookups that fail are handed to PluginHandler together with the Taggers
            // folder name.
            currentDomain.AssemblyResolve += (s, e) => {
                return PluginHandler.AssemblyResolveEventHandler(TaggerPath, s, e);
            };

            Configuration.Configuration.Instance.ConfigurationChanged += (s, a) => {
                ReloadTaggers();
            };

            ReloadTaggers();
        }

        public string Name {
            get { return "Master Tagger"; }
        }

        public IList<string> SupportedExtensions {
            get {
                // This is the union of all taggers' extensions with duplicates removed, so two
                // taggers that both list ".mp3" yield one entry.
                return Taggers.SelectMany(t => t.SupportedExtensions).Distinct().ToList();
            }
        }

        public void TagTrack(AudioFile file) {
            var tagger = FindTagger(file.Info);
            tagger.TagTrack(file);
        }

        public AudioFile ReadTag(string file) {
            FileInfo info = new FileInfo(file);
            return ReadTag(info);
        }

        public AudioFile ReadTag(FileInfo fileInfo) {
            var tagger = FindTagger(fileInfo);
            return tagger.ReadTag(fileInfo.FullName);
        }

        /// <summary>
        /// With the album artist "Main", "Song - Main, Guest" becomes "Song" with the featured
        /// artist Guest. If the album artist is not in the dash-separated list, the title falls
        /// through to the keyword search.
        /// </summary>
        public void ExtractFeaturingArtists(Track track) {
            string name = track.Name;
            Album album = track.Album;

            // check if name contains " - "
            string[] nameParts = name.Split(new[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
            if (nameParts.Count() > 1) {
                string featuring = nameParts[nameParts.Count() - 1];
                string[] names = featuring.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var trimmedNames = names.Select(a => a.Trim()).Where(a => !string.IsNullOrEmpty(a));
                
                // check if names contain main artist of album
                if (trimmedNames.Contains(album.Artist.Name)) {
                    foreach (var n in trimmedNames.Except(new[] { album.Artist.Name })) {
                        track.FeaturingArtists.Add(new Artist() { Name = n });
                    }
                    track.Name = nameParts[0];
                    return;
                }
            }

            // Keywords are tried in this order against the lower-cased title, and the first one
            // found wins. "Song (feat. A & B)" yields "A & B)", which splits on commas and
            // ampersands into A and B once the trailing parenthesis is dropped. The title becomes
            // "Song" once its dangling "(" is removed.
            string[] patterns = { "feat.", "featuring", "ft." };
            foreach (var p in patterns) {
                int index = name.ToLower().IndexOf(p);
                if (index != -1) {
                    string featuring = name.Substring(index + p.Length).Trim();
                    string[] names = featuring.Split(",&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach (var n in names) {
                        string trimmed = n.Trim();
                        if (trimmed.EndsWith(")")) {
                            trimmed = trimmed.Substring(0, trimmed.Length - 1).Trim();
                        }
                        track.FeaturingArtists.Add(new Artist() { Name = trimmed });
                    }
                    track.Name = name.Substring(0, index).Trim();
                    if (track.Name.EndsWith("(")) {
                        track.Name = track.Name.Substring(0, track.Name.Length - 1).Trim();
                    }
                    break;
                }
            }
        }

        public static IList<PluginWrapper> GetAllTaggerPlugins() {
            var plugins = PluginHandler.ScanFolder(Path.Combine(PluginHandler.GetCurrentDirectory(), TaggerPath), typeof(ITagger));
            
            // Each discovered plugin is constructed straight away through LoadTagger.
            return plugins.Select(p => new PluginWrapper() {
                ConstructedPlugin = LoadTagger(p.FilePath, p.Type.FullName),
                FilePath = p.FilePath,
                Type = p.Type
            }).ToList();
        }

        private static void ReloadTaggers() {
            var taggers = new List<ITagger>();
            foreach (var t in Configuration.Configuration.Instance.Taggers) {
                // t.File is relative to the Taggers folder under the current directory. The
                // instance is kept both on the configuration entry and in the new list.
                var tagger = LoadTagger(Path.Combine(PluginHandler.GetCurrentDirectory(), Path.Combine(TaggerPath, t.File)), t.Type);
                t.ConstructedTagger = tagger;

                taggers.Add(tagger);
            }

            // The list is swapped in only after every tagger has loaded, so an exception from
            // LoadTagger leaves the previous list in place.
            Taggers = taggers;
        }

        private static ITagger LoadTagger(string path, string type) {
            var typeWrapper = PluginHandler.LoadPlugin(path, type);
            // Activator.CreateInstance(Type) needs a public parameterless constructor on the
            // plugin type.
            return (ITagger)Activator.CreateInstance(typeWrapper.Type);
        }

        private ITagger FindTagger(FileInfo fileInfo) {
            // FileInfo.Extension includes the leading dot, so the taggers' extensions are matched
            // in that form. When several taggers support the extension, configuration order
            // decides.
            var tagger = Taggers.FirstOrDefault(t => t.SupportedExtensions.Contains(fileInfo.Extension.ToLower()));
            return tagger;
        }
    }
}
