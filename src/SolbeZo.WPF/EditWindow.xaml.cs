/*
 * Edits the tags of the AudioFile objects in Files, which must be set before the window loads.
 * Window_Loaded fills the fields: for one file it shows that file's own values, and for several it
 * builds a merged AudioFile in which a field keeps a value only if every file agrees. If the files
 * share no cover but some file has one, a faded placeholder cover is shown instead. Cover changes
 * are staged in imageRemoved and newImage, and they are written into every file's Tag together
 * with the text fields only when OK is pressed. Cancel closes with DialogResult false and writes
 * nothing.
 */
namespace SolbeZo.WPF
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using Microsoft.Win32;

    using SolbeZo.Core;
    using SolbeZo.Model;

    /// <summary>
    ///     Interaction logic for EditWindow.xaml
    /// </summary>
    public partial class EditWindow
    {
        /// <summary>
        /// Set by Remove and applied on OK to every file; newImage is applied after it, so an image
        /// chosen after Remove is still written.
        /// </summary>
        private bool imageRemoved = false;
        /// <summary>
        /// JPEG bytes of the image picked with Change; null means the files keep their current
        /// covers unless imageRemoved is set.
        /// </summary>
        private byte[] newImage = null;

        /// <summary>
        /// Files to edit, read on load and changed in place on OK; Files.Any() runs on load, so the
        /// list must be non-null by then.
        /// </summary>
        public IList<AudioFile> Files { get; set; }

        public EditWindow()
        {
            InitializeComponent();
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The Cancel button (and Esc, through IsCancel) runs this command, so the dialog ends
            // with false and no file's Tag is touched.
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With an empty list every field keeps its default and the window stays blank.
            if (!this.Files.Any())
            {
                return;
            }

            var audioFile = new AudioFile();
            var coverComparer = new ByteArrayEqualityComparer();

            // With several files the else branch builds a temporary AudioFile: artist and album
            // keep a name only when all files share it (otherwise empty), the song falls back to
            // "Many files selected", disc becomes null on disagreement, and covers are compared
            // with the byte comparer.
            if (this.Files.Count == 1)
            {
                audioFile = this.Files[0];
                this.fileTextBox.Text = audioFile.Info.FullName;
                this.trackTextBox.Text = audioFile.Tag.TrackNumber.ToString();
            }
            else
            {
                // set album name to blank if all albums dont match, otherwise fill it with the first
                audioFile = new AudioFile
                {
                    Info = this.Files[0].Info, 
                    Tag = new Track
                    {
                        Artist =
                            new Artist
                            {
                                Name = this.AllOrEmpty<AudioFile, string>(this.Files, f => f.Tag.Artist.Name) ?? string.Empty
                            }, 
                        Album =
                            new Album
                            {
                                Name = this.AllOrEmpty<AudioFile, string>(this.Files, f => f.Tag.Album.Name) ?? string.Empty, 
                                Cover = this.AllOrEmpty<AudioFile, byte[]>(this.Files, f => f.Tag.Album.Cover, coverComparer)
                            }, 
                        Name = this.AllOrEmpty<AudioFile, string>(this.Files, f => f.Tag.Name) ?? "Many files selected", 
                        DiscNumber =
                            this.AllOrEmpty<AudioFile, int?>(this.Files, f => f.Tag.DiscNumber)
                    }
                };

                // Song and track differ per file, so both boxes are disabled, and ButtonOK_Click
                // writes them only for a single file.
                this.fileTextBox.Text = "Many files selected";

                this.trackTextBox.IsEnabled = false;
                this.songTextBox.IsEnabled = false;
                this.songTextBox.Text = "Many files selected";
                this.trackTextBox.Text = string.Empty;
            }

            // if we have multiple files, dont have a default cover for that album, but at least one has a cover, construct a new one
            if (this.Files.Count > 1 && audioFile.Tag.Album.Cover == null)
            {
                // if some don't have a cover, but at least one does
                if (!this.Files.All(f => f.Tag.Album.Cover == null))
                {
                    // Example: three files, two with cover A and one with none; AllOrEmpty gave
                    // null because they differ, so a faded copy of A is shown. It lives only on
                    // the merged object and is never written to the files.
                    audioFile.Tag.Album.Cover = this.ConstructManyFileImage();
                }
            }

            this.albumTextBox.Text = audioFile.Tag.Album.Name;
            this.artistTextBox.Text = audioFile.Tag.Artist.Name;
            this.songTextBox.Text = audioFile.Tag.Name;
            // A null disc number prints as an empty string and 0 is mapped to empty, so both show
            // a blank box.
            this.discTextBox.Text = audioFile.Tag.DiscNumber.ToString() == "0"
                                           ? string.Empty
                                           : audioFile.Tag.DiscNumber.ToString();

            var converter = new BinaryImageConverter();
            this.coverImage.Source = (System.Windows.Media.ImageSource)converter.Convert(audioFile.Tag.Album.Cover, typeof(System.Windows.Media.ImageSource), "nocover.jpg", System.Globalization.CultureInfo.CurrentCulture);
            // Remove is enabled whenever some cover is shown, including the multi-file
            // placeholder.
            this.RemoveButton.IsEnabled = audioFile.Tag.Album.Cover != null;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // singleFile is true when exactly one file is edited; then song, track and empty text
            // are written, while with several files an empty album or artist box leaves each
            // file's own value unchanged.
            var singleFile = this.Files.Count == 1;

            foreach (var file in this.Files)
            {
                if (this.albumTextBox.Text != string.Empty || singleFile)
                {
                    file.Tag.Album.Name = this.albumTextBox.Text;
                }

                if (this.artistTextBox.Text != string.Empty || singleFile)
                {
                    file.Tag.Artist.Name = this.artistTextBox.Text;
                }

                if (singleFile)
                {
                    file.Tag.Name = this.songTextBox.Text;
                }

                int tempDiscNumber;
                // A number typed here is written to every file; an empty box clears the disc only
                // for a single file, and text that does not parse leaves it unchanged.
                if (int.TryParse(this.discTextBox.Text.Trim(), out tempDiscNumber))
                {
                    file.Tag.DiscNumber = tempDiscNumber;
                }
                else if (singleFile && string.IsNullOrEmpty(this.discTextBox.Text.Trim()))
                {
                    file.Tag.DiscNumber = null;
                }

                if (singleFile)
                {
                    int tempNumber;
                    // Same rule as the disc number: an empty box clears the track, and text that
                    // does not parse keeps the old value.
                    if (int.TryParse(this.trackTextBox.Text.Trim(), out tempNumber))
                    {
                        file.Tag.TrackNumber = tempNumber;
                    }
                    else if (string.IsNullOrEmpty(this.trackTextBox.Text.Trim()))
                    {
                        file.Tag.TrackNumber = null;
                    }
                }

                if (this.imageRemoved)
                {
                    file.Tag.Album.Cover = null;
                }

                if (this.newImage != null)
                {
                    file.Tag.Album.Cover = this.newImage;
                }
            }

            // True tells the caller that the AudioFile objects in Files were changed in place.
            this.DialogResult = true;
            this.Close();
        }

        private void ButtonChangeCover_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
                             {
                                 Filter = "Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg|All Files|*.*", 
                                 CheckFileExists = true, 
                                 CheckPathExists = true
                             };
            var result = dialog.ShowDialog();

            // ShowDialog returns bool?, and GetValueOrDefault is true only when the user confirmed
            // a file.
            if (result.GetValueOrDefault())
            {
                var fileInfo = new FileInfo(dialog.FileName);

                if (fileInfo.Exists)
                {
                    try
                    {
                        // Any format System.Drawing can read is re-encoded as JPEG by
                        // ImageToByteArray; if loading fails, newImage and the preview keep their
                        // earlier values.
                        using (var image = Image.FromFile(fileInfo.FullName))
                        {
                            this.newImage = ImageToByteArray(image);
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(
                            "Can't open the specified file, make sure it is a valid image.", 
                            "Error", 
                            MessageBoxButton.OK, 
                            MessageBoxImage.Exclamation);
                        return;
                    }

                    var converter = new BinaryImageConverter();
                    // Only the preview changes here; the files receive the image on OK.
                    this.coverImage.Source = (System.Windows.Media.ImageSource)converter.Convert(this.newImage, typeof(byte[]), "nocover.jpg", System.Globalization.CultureInfo.CurrentCulture);
                    this.RemoveButton.IsEnabled = true;
                }
                else
                {
                    MessageBox.Show("The specified file does not exist.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void ButtonRemoveCover_Click(object sender, RoutedEventArgs e)
        {
            // A flag is set and an image picked earlier is dropped; the files keep their covers
            // until OK, and the preview shows the converter's result for null.
            this.imageRemoved = true;
            this.newImage = null;
            var converter = new BinaryImageConverter();
            this.coverImage.Source = (System.Windows.Media.ImageSource)converter.Convert(null, typeof(byte[]), "nocover.jpg", System.Globalization.CultureInfo.CurrentCulture);
            this.RemoveButton.IsEnabled = false;
        }

        /// <summary>
        /// Called only when at least one file has a cover, so the sequence given to
        /// SelectMostPopular is never empty. The chosen cover is drawn at 5% opacity over white
        /// with a caption, and the result is returned as JPEG bytes.
        /// </summary>
        private byte[] ConstructManyFileImage()
        {
            var picDataOfMostLikelyAlbum =
                this.Files.Select(f => f.Tag.Album.Cover).Where(c => c != null).SelectMostPopular(c => c);
            using var image = Image.FromStream(new MemoryStream(picDataOfMostLikelyAlbum));
            var picWidth = image.Width;
            var picHeight = image.Height;

            // Make a bitmap out of it.
            using var bitmapImage = new Bitmap(image.Width, image.Height);
            using var graphics = Graphics.FromImage(bitmapImage);

            // Give the Bitmap a white background.
            graphics.FillRectangle(Brushes.White, new Rectangle(0, 0, picWidth, picHeight));

            // Fade the actual image
            var fadeMatrix = new ColorMatrix { Matrix33 = 0.05f };
            // Matrix33 scales alpha in an otherwise identity matrix, so each pixel keeps 5%
            // opacity: over white, a black channel value 0 becomes about 0·0.05 + 255·0.95 ≈ 242.
            using var imageAttributes = new ImageAttributes();
            imageAttributes.SetColorMatrix(fadeMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            // Draw the picture at (0, 0).
            graphics.DrawImage(
                image, 
                new Rectangle(0, 0, picWidth, picHeight), 
                0, 
                0, 
                picWidth, 
                picHeight, 
                GraphicsUnit.Pixel, 
                imageAttributes);

            // Draw the text in black.
            using var font = new Font("Courier", 14, System.Drawing.FontStyle.Bold);
            using var blackBrush = new SolidBrush(Color.Black);
            // The caption position is in pixels of the source image and does not scale with its
            // size.
            var point = new PointF(10f, 130f);
            graphics.DrawString("Many Files Selected", font, blackBrush, point);

            return ImageToByteArray(bitmapImage);
        }

        /// <summary>
        /// Returns the first element's selected value when every element's value Equals it,
        /// otherwise default(T), which is null for string, byte[] and int?. Example: names "A",
        /// "A", "B" give null, which the caller turns into an empty string.
        /// </summary>
        private T AllOrEmpty<Y, T>(IEnumerable<Y> list, Func<Y, T> selector)
        {
            if (!list.Any())
            {
                return default(T);
            }

            var first = selector.Invoke(list.First());
            if (!list.Select(selector).All(t => Equals(t, first)))
            {
                return default(T);
            }

            return first;
        }

        /// <summary>
        /// Same as the overload above but with caller-supplied equality; it is used for cover byte
        /// arrays, whose default Equals compares references rather than contents.
        /// </summary>
        private T AllOrEmpty<Y, T>(IEnumerable<Y> list, Func<Y, T> selector, IEqualityComparer<T> comparer)
        {
            if (!list.Any())
            {
                return default(T);
            }

            var first = selector.Invoke(list.First());
            if (!list.Select(selector).All(t => comparer.Equals(t, first)))
            {
                return default(T);
            }

            return first;
        }

        private byte[] ImageToByteArray(System.Drawing.Image img)
        {
            // Always encodes as JPEG, whatever the source format was.
            var ms = new MemoryStream();
            img.Save(ms, ImageFormat.Jpeg);
            return ms.ToArray();
        }
    }
}
