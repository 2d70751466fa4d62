/*
 * Builds the shared fixtures: a fresh temp folder for each call, a minimal silent WAV at a given
 * path, an AudioFile that pairs that WAV with a Track, and a small solid-colour image in a chosen
 * format.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SolbeZo.Model;

namespace SolbeZo.Tests
{
    /// <summary>
    /// Temporary folders with short silent WAV files, and tracks and covers to tag them with.
    /// </summary>
    public static class TestFiles
    {
        public static string NewFolder()
        {
            // A GUID in N format gives 32 hex digits with no dashes, so each folder is unique and
            // tests cannot see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "solbezo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static FileInfo WriteWav(string path)
        {
            // 1600 zero bytes of 16-bit mono audio at 8000 samples per second make 800 samples, a
            // tenth of a second of silence.
            const int dataSize = 1600;
            // Creating the parent folder first lets callers pass paths inside subfolders such as
            // Disc 2.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // BinaryWriter writes these ASCII characters as one byte each and the ints
                // little-endian, as the WAV layout expects.
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts the bytes after this field: 4 for WAVE, 24 for the fmt
                // chunk and 8 for the data chunk header, which makes 36, plus the samples.
                writer.Write(36 + dataSize);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                // Format 1 is PCM, followed by the channel count of one.
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                // The byte rate of 16000 is 8000 samples times 2 bytes, and the block align of 2
                // is one 16-bit mono sample.
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(dataSize);
                writer.Write(new byte[dataSize]);
            }
            return new FileInfo(path);
        }

        public static AudioFile AudioFile(string path, string artist, string album, string title, int? trackNumber, int? discNumber = null)
        {
            // The same Artist object serves as both the track's artist and the album's artist.
            var albumArtist = new Artist { Name = artist };
            var track = new Track
            {
                Name = title,
                Artist = albumArtist,
                Album = new Album { Name = album, Artist = albumArtist },
                TrackNumber = trackNumber,
                DiscNumber = discNumber
            };
            return new AudioFile { Info = WriteWav(path), Tag = track };
        }

        public static byte[] Cover(Color color, ImageFormat format)
        {
            using (var bitmap = new Bitmap(20, 10))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(color);
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}
