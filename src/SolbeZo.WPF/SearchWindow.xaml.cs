/*
 * Runs an album search dialog. A search starts when the window loads with preset keywords, on
 * Enter in the search box, or on the Search command. Each search queries every source through the
 * shared DataSourceManager behind a progress window, merges all results, ranks them by how well
 * they match Files, and binds the best ten to ResultView. Select closes the dialog so the caller
 * can read SelectedAlbum. Close cancels any running search first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SolbeZo.Core;
using SolbeZo.DataSource.Interface;
using SolbeZo.Model;

namespace SolbeZo.WPF
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for SearchWindow.xaml
    /// </summary>
    public partial class SearchWindow : Window
    {
        #region Fields

        public static readonly RoutedUICommand Search =
            new RoutedUICommand("Search", "Search", typeof (MainWindow));

        private readonly DataSourceManager _dsManager = new DataSourceManager();

        public IList<Album> Albums { get; set; }

        #endregion

        #region Constructors and Destructors

        public SearchWindow()
        {
            InitializeComponent();
            Albums = new List<Album> {new Album()};
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Null when no row is selected or when the selected row is the placeholder shown for an
        /// empty result.
        /// </summary>
        public Album SelectedAlbum
        {
            get { return ResultView.SelectedItem as Album; }
        }

        public string InitialKeywords { get; set; }
        /// <summary>
        /// Must be set before a search runs, because every result is scored against these files.
        /// </summary>
        public IList<AudioFile> Files { get; set; }

        #endregion

        #region Methods

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Stops a search that may still be running before the window goes away.
            _dsManager.CancelSearch();
            Close();
        }

        private void DoSearch()
        {
            var progressWindow = new ProgressWindow
                       {
                           LabelTemplate = "Searching ...",
                           Owner = this
                       };

            // Read here so the search action uses a plain string instead of touching the text box.
            string query = SearchBox.Text;
            bool cancelled = false;

            // Each result value is a collection of albums, so SelectMany merges all sources into
            // one list. A null result from DoAction is treated below as a cancelled search.
            Albums =
                progressWindow.DoAction(
                    () =>
                    _dsManager.SearchForAlbums(query, 10, LookupItems.All, SearchExceptionHandler)
                        .Select(kv => kv.Value)
                        .SelectMany(l => l)
                        .ToList());

            if (Albums != null
                && Albums.Any())
            {
                var matcher = new TrackMatcher();
                // Sorts best fit first and keeps ten, so 25 hits become the top 10. Equal scores
                // keep their source order.
                Albums = Albums.OrderByDescending(a => matcher.GetMatchFraction(Files, a))
                    .Take(10)
                    .ToList();
            }
            else if (Albums == null)
                cancelled = true;
            else
                Albums = new List<Album> {null};

            // A cancelled search keeps the previous results bound.
            if (!cancelled)
            {
                var b = new Binding
                        {
                            Source = Albums
                        };
                ResultView.SetBinding(
                    ItemsControl.ItemsSourceProperty,
                    b);
                // Every bound list has at least one item here, so Items[0] is always valid.
                ResultView.ScrollIntoView(ResultView.Items[0]);
            }
        }

        private void SearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                DoSearch();
        }

        private void SearchExceptionHandler(Exception ex, IDataSource source)
        {
            // May be called once for each failing source. InvokeIfRequired shows the message on
            // the window's dispatcher.
            this.InvokeIfRequired(() => MessageBox.Show(
                                            string.Format("The data source '{0}' failed with the following message:\n{1}", source.Description.Name, ex.Message),
                                            "Error",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Exclamation),
                                  System.Windows.Threading.DispatcherPriority.Normal);
        }

        private void Search_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DoSearch();
        }

        private void SelectAlbum_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Closes the modal dialog with a true result; the caller then reads SelectedAlbum.
            DialogResult = true;
        }

        private void ShowDetails_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var dlg = new DetailWindow
                      {
                          Owner = this,
                          Album = ResultView.SelectedItem as Album
                      };

            dlg.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the preset search at once. The text is then selected so typing replaces it.
            if (!string.IsNullOrEmpty(InitialKeywords))
            {
                SearchBox.Text = InitialKeywords;
                DoSearch();
            }

            SearchBox.SelectAll();
            SearchBox.Focus();
        }

        #endregion
    }
}
