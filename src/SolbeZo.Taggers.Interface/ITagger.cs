using System.Collections.Generic;
using System.IO;
using SolbeZo.Model;

namespace SolbeZo.Taggers.Interface
{
    /// <summary>
    /// All plugins that read and write the tags of audio files implement this interface.
    /// </summary>
    public interface ITagger
    {
        /// <summary>
        /// The name of the tagger
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The extensions of the files that the tagger handles, in lower case with their dot
        /// </summary>
        IList<string> SupportedExtensions { get; }

        /// <summary>
        /// Writes the tag of the specified <see cref="AudioFile"/> into its file
        /// </summary>
        void TagTrack(AudioFile file);

        /// <summary>
        /// Reads the tag of the specified file
        /// </summary>
        AudioFile ReadTag(string file);

        /// <summary>
        /// Reads the tag of the specified file
        /// </summary>
        AudioFile ReadTag(FileInfo fileInfo);
    }
}
