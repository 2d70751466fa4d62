/*
 * Shows a read-only view of the Album set before loading: artist, name, year and cover on the
 * left, and a tree with one expanded node per disc holding that disc's tracks. The More details
 * label opens Album.DetailLink only when it is an absolute http or https address.
 */
namespace SolbeZo.WPF
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SolbeZo.Model;

    /// <summary>
    ///     Interaction logic for DetailWindow.xaml
    /// </summary>
    public partial class DetailWindow
    {
        public Album Album { get; set; }

        public DetailWindow()
        {
            InitializeComponent();
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no Album set, the labels, cover and tree stay empty.
            if (Album != null)
            {
                this.ArtistLabel.Content = Album.Artist.Name;
                this.AlbumLabel.Content = Album.Name;
                this.YearLabel.Content = Album.Year;

                var converter = new BinaryImageConverter();
                this.CoverImage.Source = (System.Windows.Media.ImageSource)converter.Convert(Album.Cover, typeof(System.Windows.Media.ImageSource), "nocover.jpg", System.Globalization.CultureInfo.CurrentCulture);

                // Disc and track labels come from list positions counted from 1, not from stored
                // numbers; the third track of the second disc shows as "3. name" under "Disc 2".
                for (var i = 0; i < Album.Discs.Count; i++)
                {
                    var discItem = new TreeViewItem { Header = $"Disc {i + 1}", IsExpanded = true };

                    for (var j = 0; j < Album.Discs[i].Tracks.Count; j++)
                    {
                        var trackItem = new TreeViewItem
                                            {
                                                Header = $"{j + 1}. {Album.Discs[i].Tracks[j].Name}", 
                                                IsExpanded = true
                                            };
                        discItem.Items.Add(trackItem);
                    }

                    this.TrackTree.Items.Add(discItem);
                }
            }
        }

        private void MoreDetailsLink_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Uri link;
            // Relative links, other schemes or text that does not parse make the click do nothing.
            if (Album != null
                && Uri.TryCreate(Album.DetailLink, UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(link.AbsoluteUri);
            }
        }
    }
}
