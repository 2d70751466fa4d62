/*
 * Groups the audio file, cover, disc folder and playlist templates that Configuration reads from
 * and writes to the nameTemplates element.
 */
namespace SolbeZo.Core.Configuration
{
    public class NameTemplateConfigs
    {
        public NameTemplateConfig AudioFileTemplate { get; set; }
        public NameTemplateConfig CoverFileTemplate { get; set; }
        public NameTemplateConfig DiscFolderTemplate { get; set; }
        public NameTemplateConfig PlaylistFileTemplate { get; set; }
    }
}
