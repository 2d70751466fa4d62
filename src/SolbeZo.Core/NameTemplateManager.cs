using System.IO;
using System.Linq;
using SolbeZo.Model;

namespace SolbeZo.Core
{
    /// <summary>
    /// Fills the name templates of the configuration. The tokens %artist%, %album%, %title%,
    /// %track% and %disc% are replaced by the values of a track; a missing value gives empty text.
    /// </summary>
    public class NameTemplateManager
    {
        /// <summary>
        /// Fills a file name template with the values of the specified track.
        /// </summary>
        /// <param name="template">The template, e.g. "%track% - %title%"</param>
        /// <param name="track">The track whose values fill the template</param>
        /// <returns>The file name, without the characters a file name can't hold</returns>
        public string FormatFileName(string template, Track track)
        {
            string name = template
                .Replace("%artist%", track.Artist != null ? track.Artist.Name : null)
                .Replace("%album%", track.Album != null ? track.Album.Name : null)
                .Replace("%title%", track.Name)
                .Replace("%track%", track.TrackNumber != null ? track.TrackNumber.Value.ToString("00") : null)
                .Replace("%disc%", track.DiscNumber != null ? track.DiscNumber.Value.ToString() : null);

            return RemoveInvalidCharacters(name);
        }

        /// <summary>
        /// Fills a disc folder name template with the specified disc number.
        /// </summary>
        /// <param name="template">The template, e.g. "Disc %disc%"</param>
        /// <param name="discNumber">The disc number</param>
        /// <returns>The folder name, without the characters a file name can't hold</returns>
        public string FormatDiscFolderName(string template, int discNumber)
        {
            return RemoveInvalidCharacters(template.Replace("%disc%", discNumber.ToString()));
        }

        private static string RemoveInvalidCharacters(string name)
        {
            char[] invalidCharacters = Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !invalidCharacters.Contains(c)).ToArray());
        }
    }
}
