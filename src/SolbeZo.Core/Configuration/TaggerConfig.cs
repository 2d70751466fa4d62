/*
 * Holds a tagger's file and type name, plus a slot for its constructed ITagger.
 */
using SolbeZo.Taggers.Interface;

namespace SolbeZo.Core.Configuration
{
    public class TaggerConfig
    {
        public string File { get; set; }
        public string Type { get; set; }
        public ITagger ConstructedTagger { get; set; }
    }
}
