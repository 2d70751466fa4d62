using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeZo.Model;

namespace SolbeZo.Core
{
    /// <summary>
    /// Writes the playlist of an album folder.
    /// </summary>
    public class PlaylistGenerator
    {
        private string _folder;

        public PlaylistGenerator(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Writes "&lt;name&gt;.m3u" into the folder, the name made from the playlist template, with the
        /// files' paths relative to the folder in disc then track order.
        /// </summary>
        /// <param name="files">The files of the album</param>
        public void GeneratePlaylist(IList<AudioFile> files)
        {
            NameTemplateManager manager = new NameTemplateManager();
            string template = Configuration.Configuration.Instance.NameTemplates.PlaylistFileTemplate.Template;
            string fileName = manager.FormatFileName(template, FileManager.CreateAlbumTrack(files));

            string folder = Path.GetFullPath(_folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            IEnumerable<string> lines = files
                .OrderBy(f => f.Tag.DiscNumber ?? 1)
                .ThenBy(f => f.Tag.TrackNumber ?? 0)
                .Select(f => f.Info.FullName.StartsWith(folder) ? f.Info.FullName.Substring(folder.Length) : f.Info.FullName);

            File.WriteAllLines(Path.Combine(_folder, fileName + ".m3u"), lines);
        }
    }
}
