/*
 * Reads and writes audio metadata with TagLib. TagTrack copies a Track model into a file's tags,
 * shrinks or stretches any album cover to a square JPEG, and saves. ReadTag opens a file and
 * builds a new Track, Album and Artist model from its tags. Both first check that the file exists
 * and that its extension is in SupportedExtensions. They then rethrow System.IO.IOException as the
 * interface's IOException and wrap any other failure in TaggerException. The string overload of
 * ReadTag wraps the path in a FileInfo and delegates.
 */
using System;
using SolbeZo.Model;
using SolbeZo.Taggers.Interface;
using TagLib;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using IOException = System.IO.IOException;
using File = TagLib.File;

namespace SolbeZo.Taggers.TagLib
{
    /// <summary>
    /// The TagLib-based tagger class
    /// </summary>
    public class TagLibTagger : ITagger
    {
        #region Constants

        /// <summary>
        /// Side length in pixels used for both width and height of the stored cover, so a 600x400
        /// image is stretched to 300x300 rather than cropped.
        /// </summary>
        private static readonly int _coverDimension = 300;

        #endregion

        #region Overriden methods

        /// <summary>
        /// The name of the tagger
        /// </summary>
        public string Name
        {
            get
            {
                return "TagLib";
            }
        }

        /// <summary>
        /// The supported extensions
        /// </summary>
        public IList<string> SupportedExtensions
        {

            get
            {
                // A new list is built on each access; entries keep the leading dot because they
                // are matched against FileInfo.Extension.
                return new List<string> { ".mp3", ".ogg", ".flac", ".wav", ".wma" };
            }
        }

        /// <summary>
        /// Tags the specified <see cref="AudioFile"/> with its <see cref="Track"/> tag
        /// </summary>
        /// <param name="file">The audio file to tag</param>
        public void TagTrack(AudioFile file)
        {
            FileInfo fileInfo = file.Info;
            if (!fileInfo.Exists)
                throw new Interface.IOException("The specified file does not exist");

            // Lowercasing lets ".MP3" match ".mp3"; a file with no extension yields an empty
            // string and is rejected.
            if (!SupportedExtensions.Contains(fileInfo.Extension.ToLower()))
                throw new TaggerException("The file type is not supported");

            // Any exception other than an IOException, including one from a missing album or
            // artist on the track, is reported as TaggerException.
            try
            {
                File taglibTag = File.Create(file.Info.FullName);

                // Set description
                Track track = file.Tag;
                taglibTag.Tag.Title = track.Name;

                // Set album name
                taglibTag.Tag.Album = track.Album.Name;

                // Set artists
                taglibTag.Tag.AlbumArtists = new List<string> { track.Artist.Name }.Concat(track.FeaturingArtists.Select(a => a.Name)).ToArray();
                // Both fields get the main artist first, then the featuring artists in order;
                // ReadTag relies on this by treating the first album artist as the main one and
                // skipping it.
                taglibTag.Tag.Performers = new List<string> { track.Artist.Name }.Concat(track.FeaturingArtists.Select(a => a.Name)).ToArray();

                // Set composers
                taglibTag.Tag.Composers = track.Composers.Select(c => c.Name).ToArray();

                // Set genre
                taglibTag.Tag.Genres = !string.IsNullOrEmpty(track.Album.Genre) ? new string[] { track.Album.Genre } : new string[0];

                // Set year
                taglibTag.Tag.Year = (uint)(track.Album.Year ?? 0);

                // Set disc
                taglibTag.Tag.Disc = (uint)(track.DiscNumber ?? 0);
                // Null numbers are written as 0, which ReadTag reads back as missing for track and
                // year.
                taglibTag.Tag.DiscCount = (uint)(track.TotalDiscs ?? 0);

                // Set track infos
                taglibTag.Tag.Track = (uint)(track.TrackNumber ?? 0);
                taglibTag.Tag.TrackCount = (uint)(track.TotalTracks ?? 0);

                // Set cover
                if (track.Album.Cover != null)
                {
                    using Image originalCover = Image.FromStream(new MemoryStream(track.Album.Cover));
                    using Bitmap resizedBitmap = new Bitmap(_coverDimension, _coverDimension);
                    // The whole original is drawn onto the 300x300 bitmap with bicubic
                    // interpolation, stretching it to fill the square.
                    Graphics resizer = Graphics.FromImage(resizedBitmap);
                    resizer.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    resizer.DrawImage(originalCover, 0, 0, _coverDimension, _coverDimension);
                    resizer.Dispose();

                    using MemoryStream memoryStream = new MemoryStream();

                    // The cover is always re-encoded as JPEG, whatever format the original bytes
                    // were in.
                    resizedBitmap.Save(memoryStream, ImageFormat.Jpeg);

                    Picture picture = new Picture(new ByteVector(memoryStream.ToArray()))
                    {
                        Type = PictureType.FrontCover
                    };

                    // Replaces every existing picture in the tag with this single front cover.
                    taglibTag.Tag.Pictures = new IPicture[] { picture };
                }

                // Nothing is written to disk until Save; all the assignments above only change the
                // in-memory tag.
                taglibTag.Save();
            }
            catch(IOException ex)
            {
                throw new Interface.IOException(ex.Message, ex);
            }
            catch(Exception ex)
            {
                throw new TaggerException("An internal error has occurred", ex);
            }
        }

        /// <summary>
        /// Read the specified file tag
        /// </summary>
        /// <param name="fileInfo">The file to read</param>
        /// <returns>The audio file containing the read tag</returns>
        public AudioFile ReadTag(FileInfo fileInfo)
        {
            // The track is created before the checks, but it is only returned after the tags are
            // read without error.
            Track track = new Track();

            if (!fileInfo.Exists)
                throw new Interface.IOException("The specified file does not exist");

            if (!SupportedExtensions.Contains(fileInfo.Extension.ToLower()))
                throw new TaggerException("The file type is not supported");

            try
            {
                File taglibTag = File.Create(fileInfo.FullName);

                // Set description
                track.Name = taglibTag.Tag.Title;

                // Set album name
                track.Artist = new Artist { Name = taglibTag.Tag.FirstAlbumArtist??taglibTag.Tag.FirstArtist };
                // The main artist is the first album artist, or the first performer when there is
                // no album artist; the album shares this same Artist instance.
                track.Album = new Album { Artist = track.Artist, Name = taglibTag.Tag.Album };

                // Set track infos
                track.TrackNumber = taglibTag.Tag.Track == 0 ? (int?)null : (int)taglibTag.Tag.Track;
                // A missing disc number (0) becomes 1, while a missing track number becomes null;
                // the disc and track totals are not read back.
                track.DiscNumber = (int?)(taglibTag.Tag.Disc==0?1:taglibTag.Tag.Disc);

                // Set cover
                IPicture cover = taglibTag.Tag.Pictures.FirstOrDefault(p => p.Type == PictureType.FrontCover);
                // Only the first front cover is used; if there is none, Album.Cover is left unset.
                if(cover != null)
                {
                    track.Album.Cover = cover.Data.ToArray();
                }

                // Set genre
                track.Album.Genre = taglibTag.Tag.Genres.Any() ? taglibTag.Tag.Genres[0] : null;

                // Set year
                track.Album.Year = taglibTag.Tag.Year == 0 ? (int?)null : (int)taglibTag.Tag.Year;

                // Set composers
                foreach (Artist composer in taglibTag.Tag.Composers.Select(c => new Artist { Name = c }))
                {
                    // Each composer string becomes a separate new Artist, so the same name in
                    // another track yields a distinct object.
                    track.Composers.Add(composer);
                }

                // Set artists
                foreach (Artist artist in taglibTag.Tag.AlbumArtists.Skip(1).Select(a => new Artist { Name = a }))
                {
                    // Skip(1) drops the first album artist, already used as the main artist;
                    // performers are not read here, so featuring artists come only from the album
                    // artists.
                    track.FeaturingArtists.Add(artist);
                }
            }
            catch (IOException ex)
            {
                throw new Interface.IOException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new TaggerException("An internal error has occurred", ex);
            }

            return new AudioFile { Info = fileInfo, Tag = track };
        }

        /// <summary>
        /// Read the specified file tag
        /// </summary>
        /// <param name="file">The file to read</param>
        /// <returns>The audio file containing the read tag</returns>
        public AudioFile ReadTag(string file)
        {
            FileInfo fileInfo = new FileInfo(file);
            // Wrapping the path lets the FileInfo overload do the existence and extension checks.
            return ReadTag(fileInfo);
        }
        #endregion
    }
}
