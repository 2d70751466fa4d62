/*
 * Pairs a file on disk with a Track holding its tag data; ToString shows the file's name.
 */
using System.IO;

namespace SolbeZo.Model
{
    public class AudioFile
    {
        public FileInfo Info { get; set; }
        public Track Tag { get; set; }

        public override string ToString()
        {
            return Info.Name;
        }
    }
}
