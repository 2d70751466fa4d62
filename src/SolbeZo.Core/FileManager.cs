/*
 * Tidies a single album folder on disk. It renames audio files from configured name templates,
 * writes the album cover, and removes unwanted files and empty folders. Every template and option
 * is read from the shared configuration instance, and every path is resolved under the folder
 * passed to the constructor. DeleteTrashFiles finishes by calling DeleteEmptyFolders, so folders
 * emptied by the deletion are removed as well.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using SolbeZo.Core.Configuration;
using SolbeZo.Model;

namespace SolbeZo.Core
{
    public class FileManager
    {
        private string _folder;

        public FileManager(string folder)
        {
            _folder = folder;
        }

        public void RenameFile(AudioFile file)
        {
            if(file == null)
            {
                throw new ArgumentNullException("file");
            }

            // Files with no tag, artist name or track name are left untouched rather than renamed
            // to an incomplete name.
            if (file.Tag == null || file.Tag.Artist == null || string.IsNullOrEmpty(file.Tag.Artist.Name) || file.Tag.Name == null)
            {
                return;
            }

            NameTemplateManager manager = new NameTemplateManager();
            string template = SolbeZo.Core.Configuration.Configuration.Instance.NameTemplates.AudioFileTemplate.Template;
            StringBuilder builder = new StringBuilder(manager.FormatFileName(template, file.Tag));
            string folder = _folder;
            // Disc subfolders are used only when the option is on, the album has more than one
            // disc and the file knows its disc number; otherwise the file stays directly in the
            // album folder.
            if (Configuration.Configuration.Instance.MoveDiscsToFolders && file.Tag.Album.Discs.Count > 1 && file.Tag.DiscNumber != null)
            {
                template = SolbeZo.Core.Configuration.Configuration.Instance.NameTemplates.DiscFolderTemplate.Template;
                string discFolderName = manager.FormatDiscFolderName(template, file.Tag.DiscNumber.Value);
                folder = Path.Combine(_folder, discFolderName);
                DirectoryInfo folderInfo = new DirectoryInfo(folder);
                if(!folderInfo.Exists)
                {
                    folderInfo.Create();
                }
            }
            
            // The original extension (including its dot) is appended after templating, so the
            // template produces only the base name.
            builder.Append(file.Info.Extension);
            string newFilePath = Path.Combine(folder, builder.ToString());

            // File.Move throws if the target already exists; Info is updated only after a
            // successful move, so it keeps pointing at the real file.
            File.Move(file.Info.FullName, newFilePath);
            file.Info = new FileInfo(newFilePath);
        }

        public void SaveCover(IList<AudioFile> files)
        {
            NameTemplateManager manager = new NameTemplateManager();
            string template;
            Track track = CreateAlbumTrack(files);

            template = SolbeZo.Core.Configuration.Configuration.Instance.NameTemplates.CoverFileTemplate.Template;
            string fileName = manager.FormatFileName(template, track);
            // The byte comparer makes identical cover images from different files fall into one
            // group, so the cover shared by most files wins.
            byte[] coverData = files.SelectMostPopular((f) => f.Tag.Album.Cover, new ByteArrayEqualityComparer());
            // No file is written when the most common cover is null, for example when no file has
            // cover data.
            if(coverData != null)
            {
                File.WriteAllBytes(Path.Combine(_folder, fileName + ".jpg"), coverData);
            }
        }

        /// <summary>
        /// A track that stands for the whole album: the files' most common album and artist.
        /// </summary>
        internal static Track CreateAlbumTrack(IList<AudioFile> files)
        {
            return new Track
            {
                Album = new Album
                {
                    Name = files.SelectMostPopular((f) => f.Tag.Album.Name)
                },
                Artist = new Artist
                {
                    Name = files.SelectMostPopular((f) => f.Tag.Artist.Name)
                }
            };
        }

        public void DeleteTrashFiles()
        {
            // Configured extensions are lowercased and trimmed to match FileInfo.Extension, which
            // includes the leading dot, for example ".txt".
            var trashExtensions = Configuration.Configuration.Instance.TrashExtensions.Select((t) => t.Extension.ToLower().Trim());
            var files = Directory.GetFiles(_folder, "*", SearchOption.AllDirectories);
            foreach(var file in files)
            {
                var fileInfo = new FileInfo(file);
                if (trashExtensions.Contains(fileInfo.Extension.ToLower()))
                {
                    File.Delete(file);
                }
                
            }
            DeleteEmptyFolders();
        }

        public void DeleteEmptyFolders()
        {
            // Candidates are folders with no files directly inside them, sorted by path depth,
            // deepest first, so children are deleted before their parents.
            var pathsToDelete = Directory.GetDirectories(_folder, "*", SearchOption.AllDirectories)
                .Where((d) => !Directory.GetFiles(d, "*", SearchOption.TopDirectoryOnly).Any())
                .OrderByDescending((d) => d.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Count());

            foreach (string path in pathsToDelete)
            {
                // This is checked again across all subfolders, because a candidate may still hold
                // files deeper down; only folders with none at all are deleted.
                bool containsFiles = Directory.GetFiles(path, "*", SearchOption.AllDirectories).Any();
                if (!containsFiles)
                {
                    // The non-recursive delete succeeds only once any empty subfolders have
                    // already been removed earlier in the deepest-first order.
                    Directory.Delete(path);
                }
            }
        }
    }
}
