/*
 * A single-album tagging window. Opening a folder reads the tags of every supported audio file
 * into Files, which is bound to FileList. An optional search then matches those files to the
 * tracks of a chosen album. Apply writes the tags, renames the files, runs external commands and
 * finishes up inside a ProgressWindow. CurrentFolder is set only after a load succeeds and is
 * cleared by CloseFolder, and most command CanExecute handlers check it. Because tags are changed
 * in place, RebindFileList swaps each item for a fresh AudioFile with the same Info and Tag, so
 * the list redraws while the selection is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using SolbeZo.Core;
using SolbeZo.Core.Configuration;
using SolbeZo.Model;
using DialogResult = System.Windows.Forms.DialogResult;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace SolbeZo.WPF
{
	public partial class MainWindow : Window
	{
		#region Fields

		/// <summary>
		/// Custom routed commands owned by MainWindow. The handlers below named after each command
		/// decide when it is available and carry it out.
		/// </summary>
		public static readonly RoutedUICommand      OpenFolder              = new RoutedUICommand("Open Folder", "OpenFolder", typeof(MainWindow));
		public static readonly RoutedUICommand      CloseFolder             = new RoutedUICommand("Close Folder", "CloseFolder", typeof(MainWindow));
		public static readonly RoutedUICommand      Apply                   = new RoutedUICommand("Apply", "Apply", typeof(MainWindow));
		public static readonly RoutedUICommand      Edit                    = new RoutedUICommand("Edit", "Edit", typeof(MainWindow));
		public static readonly RoutedUICommand      Search                  = new RoutedUICommand("Search", "Search", typeof(MainWindow));
		public static readonly RoutedUICommand      Delete                  = new RoutedUICommand("Delete", "Delete", typeof(MainWindow));
		public static readonly RoutedUICommand      MatchUnmatched          = new RoutedUICommand("MatchUnmatched", "MatchUnmatched", typeof(MainWindow));
		public static readonly RoutedUICommand      MoveTracks              = new RoutedUICommand("MoveTracks", "MoveTracks", typeof(MainWindow));
		public static readonly RoutedUICommand      ExtractFeaturing        = new RoutedUICommand("ExtractFeaturing", "ExtractFeaturing", typeof(MainWindow));

		/// <summary>
		/// Dependency properties let bindings observe the open folder. IsFolderOpen is only ever
		/// written by the CurrentFolder setter.
		/// </summary>
		public static DependencyProperty CurrentFolderProperty              = DependencyProperty.Register("CurrentFolder", typeof(String), typeof(MainWindow));
		public static DependencyProperty IsFolderOpenProperty               = DependencyProperty.Register("IsFolderOpen", typeof(bool), typeof(MainWindow));

		/// <summary>
		/// These are the header and adorner of the currently sorted column. Both stay null until
		/// the first header click, and ColumnSort_Click uses them together to remove the previous
		/// sort arrow.
		/// </summary>
		private GridViewColumnHeader    _currSortColumn;
		private SortAdorner             _currAdorner;
		/// <summary>
		/// A plain copy of CurrentFolder, so the Apply steps can pass the folder to FileManager and
		/// PlaylistGenerator without calling GetValue. WPF allows GetValue only on the window's own
		/// thread.
		/// </summary>
		private String                  _currentFolder;

		#endregion

		#region Properties

		public String CurrentFolder
		{
			get
			{
				return (String) GetValue(CurrentFolderProperty);
			}
			// Setting the folder also sets IsFolderOpen to whether the value is non-null and
			// mirrors it into _currentFolder, so all three stay in step. Null means no folder is
			// open.
			set
			{
				SetValue(CurrentFolderProperty, value);
				SetValue(IsFolderOpenProperty, value != null);
				_currentFolder = value;
			}
		}

		/// <summary>
		/// There is no setter; the value changes only through CurrentFolder.
		/// </summary>
		public bool IsFolderOpen
		{
			get
			{
				return (bool) GetValue(IsFolderOpenProperty);
			}
		}

		public ObservableCollection<AudioFile> Files
		{
			get;
			set;
		}

		/// <summary>
		/// Holds the album tracks that no file received in the last search. It is created once in
		/// the constructor and becomes the item source of the first context-menu entry.
		/// </summary>
		public ObservableCollection<Track> UnmatchedTracks
		{
			get;
			set;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Size and position are restored only when the window is not maximized, which matches what
		/// Window_Closing stores.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			WindowState = Configuration.Instance.IsMaximized ? WindowState.Maximized : WindowState.Normal;
			if (WindowState == WindowState.Normal)
			{
				Width = Configuration.Instance.Width;
				Height = Configuration.Instance.Height;
				Left = Configuration.Instance.Left;
				Top = Configuration.Instance.Top;
			}
			UnmatchedTracks = new ObservableCollection<Track>();
		}

		#endregion

		#region Event handling

		private void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Process.Start("http://audiotagger.example");
		}

		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void OpenFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Picks a folder, builds a tagger, lists the supported files, and warns on suspiciously
		/// large or deep folders. It then loads the tags under a progress dialog, binds the list
		/// and, if configured, starts a search right away.
		/// </summary>
		private void OpenFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			FolderBrowserDialog folderDialog = new FolderBrowserDialog
			{
				SelectedPath            = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
				Description             = "Select a folder with a single album:",
				ShowNewFolderButton     = false
			};
			DialogResult dialogResult = folderDialog.ShowDialog();
			if (dialogResult != System.Windows.Forms.DialogResult.OK)
				return;
			MasterTagger tagger = null;
			// Constructing MasterTagger throws TypeInitializationException when plugin loading
			// fails. The inner exception's message is shown and the process is killed, because
			// nothing can proceed without a tagger.
			try
			{
				tagger = new MasterTagger();
			}
			catch (TypeInitializationException ex)
			{
				MessageBox.Show(String.Format("Plugin loading failed with the following message:\n{0}\n\n" +
				                              "The application will terminate.",
				                              ex.InnerException.Message),
				                "Error",
				                MessageBoxButton.OK,
				                MessageBoxImage.Error);
				Process.GetCurrentProcess().Kill();
			}

			String[] files;
			try
			{
				// Searches all subfolders and keeps only files whose lowercased extension, dot
				// included as FileInfo.Extension returns it, is in SupportedExtensions.
				files = Directory.GetFiles(folderDialog.SelectedPath, "*", SearchOption.AllDirectories)
				                 .Where(f => tagger.SupportedExtensions.Contains(new FileInfo(f).Extension.ToLower()))
				                 .ToArray();
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("Enumerating files failed with the following message:\n{0}", ex.Message),
				                "Error",
				                MessageBoxButton.OK,
				                MessageBoxImage.Error);
				return;
			}
			if (!files.Any())
			{
				MessageBox.Show("No audio files were found in the selected folder.",
				                "Aborting",
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
				UpdateLayout();
				return;
			}

			// Depth is counted in path segments. For a selected folder "C:\Music\Album" (3 parts),
			// a deepest file "C:\Music\Album\CD1\01.mp3" (5 parts) gives 5 − 3 − 1 = 1, and files
			// directly in the folder give 0.
			int folderDepth = files.Select(f => f.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Count())
			                       .Max() -
			                  folderDialog.SelectedPath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Count() - 1;
			// More than 50 files triggers a warning, and the depth check runs only when the count
			// is 50 or less. In either case, answering No aborts before anything is loaded.
			if (files.Count() > 50)
			{
				MessageBoxResult result = MessageBox.Show("The selected folder appears to have very many files, are you sure it contains only a single album ?",
				                                          "Warning",
				                                          MessageBoxButton.YesNo,
				                                          MessageBoxImage.Question);
				if (result == MessageBoxResult.No)
					return;
			}
			else if (folderDepth > 2)
			{
				MessageBoxResult result = MessageBox.Show("The selected folder appears to have a rather deep folder structure, are you sure it contains only a single album ?",
				                                          "Warning",
				                                          MessageBoxButton.YesNo,
				                                          MessageBoxImage.Question);
				if (result == MessageBoxResult.No)
				{
					UpdateLayout();
					return;
				}
			}

			ProgressWindow loadingWindow = new ProgressWindow
			{
				LabelTemplate = "Loading files : {0} %",
				Owner         = this
			};
			// A null result from DoAction is treated as an unfinished load, and the window stays
			// unchanged.
			Files = loadingWindow.DoAction(reportProgress =>
			{
				ObservableCollection<AudioFile> result = new ObservableCollection<AudioFile>();
				int processedCount = 0;
				foreach (String file in files)
				{
					FileInfo info = new FileInfo(file);
					if (tagger.SupportedExtensions.Contains(info.Extension.ToLower()))
						result.Add(tagger.ReadTag(info));
					// Progress is reported as a percentage of files read. With 4 files, the second
					// one reports (2 / 4) × 100 = 50.
					reportProgress((int) ((float) ++processedCount / files.Count()*100));
				}
				if (result.Any())
				{
					// Every file gets the highest track number as TotalTracks (0 if none is
					// numbered) and the highest disc number as TotalDiscs, with a missing disc
					// counting as 1. Twelve tracks spread over discs 1 and 2 give 12 and 2.
					int maxTrackNumber = result.Max(f => f.Tag.TrackNumber ?? 0);
					int maxDiscNumber = result.Max(f => f.Tag.DiscNumber ?? 1);
					foreach (AudioFile file in result)
					{
						file.Tag.TotalTracks = maxTrackNumber;
						file.Tag.TotalDiscs = maxDiscNumber;
					}
				}
				return result;
			});
			if (Files == null)
				return;

			if (!Files.Any())
			{
				MessageBox.Show("No audio files were found in the selected folder.",
				                "Aborting",
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
				UpdateLayout();
				return;
			}

			// CurrentFolder is set only after the list is bound and scrolled to the top, so the
			// folder commands become available once the files are actually shown.
			Binding filesBinding = new Binding
			{
				Source = Files
			};
			FileList.SetBinding(ItemsControl.ItemsSourceProperty, filesBinding);
			FileList.ScrollIntoView(FileList.Items[0]);
			CurrentFolder = folderDialog.SelectedPath;

			if (Configuration.Instance.SearchOnLoad)
			{
				TrackMatcher matcher = new TrackMatcher();
				// The suggested keywords come from the folder path and the loaded files, and they
				// prefill the search dialog.
				String initialKeywords = matcher.SuggestSearchKeywords(CurrentFolder, Files);
				DoSearch(initialKeywords);
			}
		}

		private void CloseFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentFolder != null;
		}

		private void CloseFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Clearing ItemsSource and CurrentFolder disables the folder commands. Files keeps the
			// old collection until the next successful open.
			FileList.ItemsSource = null;
			CurrentFolder = null;
		}

		private void Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentFolder != null;
		}

		private void Apply_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The selection is captured as indexes because the Apply steps replace the items in
			// Files, so the old objects would no longer be found. Afterwards, the new items at the
			// same indexes are selected again.
			IList<AudioFile> selection = FileList.SelectedItems.Cast<AudioFile>().ToList();
			IList<int> selectionIndexes = selection.Select(i => Files.IndexOf(i)).ToList();
			ProgressWindow processingWindow = new ProgressWindow {Owner = this, AllowsClosing = false};
			processingWindow.DoAction(reportProgress =>
			{
				// Each file step counts 1 and each album-wide step counts 5. For example, 10 files
				// with renaming and one per-file command give 10 × 3 = 30. One album command, a
				// playlist and the always-run trash step give 3 × 5 = 15, for a total of 45.
				const int externalTaskWeight = 5;
				int totalFileTasksCount =
						Files.Count *
						(1 /* tagging */ +
						 (Configuration.Instance.RenameFiles ? 1 : 0) /* renaming */ +
						 Configuration.Instance.ExternalCommands.Count(c => ExternalCommandManager.IsAppliedToSingleFile(c.Command)) /* per-file commands */);
				int totalGlobalTasksCount =
						Configuration.Instance.ExternalCommands.Count(c => ExternalCommandManager.IsAppliedToAllFiles(c.Command)) + /* whole album commands */
						(Configuration.Instance.GeneratePlaylist ? 1 : 0) + /* playlist */
						(Configuration.Instance.SaveCover ? 1 : 0) + /* save cover */
						1; /* trash deletion, which also removes empty folders */
				int totalTaskCount = totalFileTasksCount + totalGlobalTasksCount * externalTaskWeight;
				int totalTasksProcessed = 0;
				Action<int> reportTasksProcessed = pr =>
				{
					totalTasksProcessed += pr;
					reportProgress((int) (((float) totalTasksProcessed / totalTaskCount) * 100));
				};
				// An ExecutionException, thrown when the user answers No in TagFiles or
				// RenameFiles, silently skips the remaining steps. Any other exception shows an
				// error and closes the folder through InvokeIfRequired.
				try
				{
					TagFiles(processingWindow, reportTasksProcessed);
					RenameFiles(processingWindow, reportTasksProcessed);
					PerformExternalCommands(processingWindow, reportTasksProcessed, externalTaskWeight);
					DeleteTrashFiles(processingWindow, reportTasksProcessed, externalTaskWeight);
					SaveCover(processingWindow, reportTasksProcessed, externalTaskWeight);
					GeneratePlaylist(processingWindow, reportTasksProcessed, externalTaskWeight);
				}
				catch (ExecutionException)
				{
					/* User canceled the operation */
				}
				catch (Exception)
				{
					MessageBox.Show("An internal error has occured, all your progress will be lost, we are sorry for the inconveniences ...", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					this.InvokeIfRequired(() => CloseFolder.Execute(null, this));
				}
			});
			FileList.SelectedItems.Clear();
			foreach (AudioFile file in selectionIndexes.Select(i => Files[i]))
			{
				FileList.SelectedItems.Add(file);
			}
		}

		private void Edit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentFolder != null && FileList.SelectedIndex != -1;
		}

		private void Edit_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The edit window receives the selected files, and the list is rebound only when the
			// dialog returns true.
			EditWindow editWindow = new EditWindow
			{
				Owner = this,
				Files = FileList.SelectedItems.Cast<AudioFile>().ToList(),
			};
			bool? dialogResult = editWindow.ShowDialog();
			if (dialogResult != null && dialogResult.Value)
			{
				RebindFileList();
			}
		}

		private void Search_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentFolder != null;
		}

		private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			DoSearch();
		}

		private void MatchUnmatched_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentFolder != null && FileList.SelectedItems.Count == 1;
		}

		/// <summary>
		/// The parameter is the Track chosen from the context submenu fed by UnmatchedTracks. The
		/// selected file is replaced by a new AudioFile that keeps its Info and takes that Track as
		/// its Tag. The track then leaves UnmatchedTracks, and the menu entry is disabled once none
		/// remain.
		/// </summary>
		private void MatchUnmatched_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Track selectedTrack = e.Parameter as Track;
			AudioFile selectedFile = FileList.SelectedItem as AudioFile;
			int fileIndex = Files.IndexOf(selectedFile);
			// Whether the file was selected is recorded before the replacement, so that the new
			// item can be selected again afterwards.
			bool fileSelected = FileList.SelectedItems.Contains(Files[fileIndex]);
			AudioFile newFile = new AudioFile
			{
				Info = selectedFile.Info,
				Tag  = selectedTrack
			};
			Files[fileIndex] = newFile;
			if (fileSelected)
				FileList.SelectedItems.Add(newFile);

			UnmatchedTracks.Remove(selectedTrack);
			ContextMenu fileContextMenu = (ContextMenu) FileList.Resources["ItemContextMenu"];
			MenuItem matchWithItem = fileContextMenu.Items[0] as MenuItem;
			matchWithItem.IsEnabled = UnmatchedTracks.Any();
			RebindFileList();
		}

		private void MoveTracks_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = IsFolderOpen && FileList.SelectedItems.Count != 0;
		}

		private void MoveTracks_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The parameter "up" lowers the track number but never below 1, and any other value
			// raises it. For example, 5 becomes 4 and 1 stays 1. Files without a track number are
			// skipped.
			bool up = e.Parameter.ToString() == "up";
			foreach (AudioFile file in FileList.SelectedItems.Cast<AudioFile>())
			{
				if (file.Tag.TrackNumber == null)
					continue;
				int trackNumber = file.Tag.TrackNumber.Value;
				file.Tag.TrackNumber = up ? (trackNumber <= 1 ? 1 : trackNumber - 1) : (trackNumber + 1);
			}
			RebindFileList();
		}

		private void ExtractFeaturing_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			String parameter = (e.Parameter != null) ? e.Parameter.ToString() : "";
			// The "all" parameter makes the command available even when nothing is selected.
			e.CanExecute = CurrentFolder != null && (parameter == "all" || FileList.SelectedIndex != -1);
		}

		private void ExtractFeaturing_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			String parameter = (e.Parameter != null) ? e.Parameter.ToString() : "";
			bool allSelected = parameter == "all";
			IEnumerable<AudioFile> items = allSelected ? Files : FileList.SelectedItems.Cast<AudioFile>();
			// ExtractFeaturingArtists changes each Tag in place, so the list is rebound afterwards
			// to show the result.
			MasterTagger tagger = new MasterTagger();
			foreach (AudioFile file in items)
			{
				tagger.ExtractFeaturingArtists(file.Tag);
			}
			RebindFileList();
		}

		private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CurrentFolder != null && FileList.SelectedIndex != -1;
		}

		private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The selection is copied first because removing items from Files changes
			// SelectedItems while it is being walked. Removing the last file closes the folder.
			foreach (AudioFile file in FileList.SelectedItems.Cast<AudioFile>().ToList())
			{
				Files.Remove(file);
			}
			if (!Files.Any())
				CloseFolder.Execute(null, this);
		}

		#endregion

		#region Misc

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Configured widths are matched to columns by position. Missing entries are padded
			// with width 100, and the configuration is saved only if any were added. Entries
			// beyond the column count are ignored.
			GridViewColumnCollection columns = ((GridView) FileList.View).Columns;
			IList<ColumnConfig> columnConfigs = Configuration.Instance.Columns;
			bool columnsAdded = columnConfigs.Count < columns.Count;
			for (int i = columnConfigs.Count; i < columns.Count; i++)
			{
				columnConfigs.Add(new ColumnConfig {Width = 100});
			}
			if (columnsAdded)
				Configuration.Instance.Save();
			for (int i = 0; i < columns.Count; i++)
			{
				columns[i].Width = columnConfigs[i].Width;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			IList<ColumnConfig> columnConfigs = Configuration.Instance.Columns;
			GridViewColumnCollection columns = ((GridView) FileList.View).Columns;
			// Each column width is stored by position, truncated to int. Geometry is stored only
			// when the window is not maximized, which matches the constructor's restore rule.
			for (int i = 0; i < columns.Count; i++)
			{
				columnConfigs[i].Width = (int) columns[i].Width;
			}
			Configuration.Instance.IsMaximized = WindowState == WindowState.Maximized;
			if (WindowState != WindowState.Maximized)
			{
				Configuration.Instance.Width = (int) Width;
				Configuration.Instance.Height = (int) Height;
				Configuration.Instance.Left = (int) Left;
				Configuration.Instance.Top = (int) Top;
			}
			Configuration.Instance.Save();
		}

		private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
		{
			AboutWindow aboutWindow = new AboutWindow
			{
				Owner = this
			};
			aboutWindow.ShowDialog();
		}

		protected void File_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double click goes through the Edit command, so the same availability rule as the
			// menu applies.
			if (Edit.CanExecute(null, this))
				Edit.Execute(null, this);
		}

		private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			SettingsWindow settingsWindow = new SettingsWindow
			{
				Owner = this
			};
			settingsWindow.ShowDialog();
		}

		/// <summary>
		/// The header's Tag holds the property path to sort by. Clicking the same column while it
		/// is ascending switches to descending. Any other click, whether on a new column or on the
		/// same column while descending, sorts ascending.
		/// </summary>
		private void ColumnSort_Click(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader selectedColumn = sender as GridViewColumnHeader;
			String sortColumn = selectedColumn.Tag as String;
			if (_currSortColumn != null)
			{
				// The previous arrow and sort descriptions are removed before the new ones are
				// added, so only one column shows a sort at a time.
				AdornerLayer.GetAdornerLayer(_currSortColumn).Remove(_currAdorner);
				FileList.Items.SortDescriptions.Clear();
			}
			ListSortDirection direction = ListSortDirection.Ascending;
			if (_currSortColumn != null && _currSortColumn == selectedColumn && _currAdorner.Direction == direction)
			{
				direction = ListSortDirection.Descending;
			}
			_currSortColumn = selectedColumn;
			_currAdorner = new SortAdorner(_currSortColumn, direction);
			AdornerLayer.GetAdornerLayer(_currSortColumn).Add(_currAdorner);
			// The track and disc columns both sort by disc and then by track in the same
			// direction, so tracks stay grouped by disc.
			if (sortColumn == "Tag.TrackNumber" || sortColumn == "Tag.DiscNumber")
			{
				FileList.Items.SortDescriptions.Add(new SortDescription("Tag.DiscNumber", direction));
				FileList.Items.SortDescriptions.Add(new SortDescription("Tag.TrackNumber", direction));
			}
			else
			{
				FileList.Items.SortDescriptions.Add(new SortDescription(sortColumn, direction));
			}
		}

		/// <summary>
		/// Opens the search dialog, with null keywords when started from the menu. On OK, the files
		/// are matched to the selected album's tracks, and each matched file is replaced by a new
		/// AudioFile carrying its track, with selection kept. The list is rebound even when the
		/// dialog is cancelled.
		/// </summary>
		private void DoSearch(String initialKeywords)
		{
			SearchWindow searchWindow = new SearchWindow
			{
				Owner             = this,
				InitialKeywords   = initialKeywords,
				Files             = Files
			};
			bool? dialogResult = searchWindow.ShowDialog();
			if (dialogResult != null && dialogResult.Value)
			{
				TrackMatcher matcher = new TrackMatcher();
				double matchRatio;
				IDictionary<AudioFile, Track> matches = matcher.Match(Files, searchWindow.SelectedAlbum, out matchRatio);
				// When the fallback is enabled and the match ratio is below 0.3, alphabetical
				// matching replaces the whole result.
				if (Configuration.Instance.MatchAlphabeticallyAsFallback && matchRatio < 0.3)
					matches = matcher.MatchAlphabetically(Files, searchWindow.SelectedAlbum);
				foreach (var pair in matches)
				{
					int indexOfFile = Files.IndexOf(pair.Key);
					bool wasSelected = false;
					if (FileList.SelectedItems.Contains(Files[indexOfFile]))
						wasSelected = true;
					Files[indexOfFile] = new AudioFile
					{
						Info = pair.Key.Info,
						Tag  = pair.Value
					};
					if (wasSelected)
						FileList.SelectedItems.Add(Files[indexOfFile]);
				}

				UnmatchedTracks.Clear();
				// Tracks are compared by reference against the matched values. Every album track
				// that no file received becomes available in the "match with" submenu.
				UnmatchedTracks.AddRange(searchWindow.SelectedAlbum.Discs.SelectMany(d => d.Tracks).Where(tr => !matches.Any(kv => kv.Value == tr)));
				ContextMenu fileContextMenu = (ContextMenu) FileList.Resources["ItemContextMenu"];
				MenuItem matchWithItem = fileContextMenu.Items[0] as MenuItem;
				matchWithItem.ItemsSource = UnmatchedTracks;
				matchWithItem.IsEnabled = UnmatchedTracks.Any();
			}
			RebindFileList();
		}

		private void DoSearch()
		{
			DoSearch(null);
		}

		/// <summary>
		/// Each failure asks whether to continue: No throws ExecutionException, which ends Apply,
		/// while Yes still counts the file as processed.
		/// </summary>
		private void TagFiles(ProgressWindow progressWindow, Action<int> processedFileCountNotifier)
		{
			progressWindow.LabelTemplate = "Tagging files : {0} %";
			MasterTagger tagger = new MasterTagger();
			for (int i = 0; i < Files.Count; i++)
			{
				AudioFile file = Files[i];
				try
				{
					tagger.TagTrack(file);
				}
				catch (Exception ex)
				{
					MessageBoxResult result = MessageBox.Show(String.Format("Tagging the file '{0}' failed with the following error:\n{1}\n\nWould you like to continue ?", file.Info.Name, ex.Message), "Error", MessageBoxButton.YesNo, MessageBoxImage.Warning);
					if (result == MessageBoxResult.No)
						throw new ExecutionException("Execution aborted", ex);
				}
				processedFileCountNotifier(1);
			}
		}

		private void RenameFiles(ProgressWindow progressWindow, Action<int> processedFileCountNotifier)
		{
			// Skipped entirely when renaming is off, which matches the task count computed in
			// Apply_Executed.
			if (!Configuration.Instance.RenameFiles)
				return;

			progressWindow.LabelTemplate = "Renaming files : {0} %";
			FileManager fileManager = new FileManager(_currentFolder);
			for (int i = 0; i < Files.Count; i++)
			{
				try
				{
					fileManager.RenameFile(Files[i]);
				}
				catch (Exception ex)
				{
					MessageBoxResult result = MessageBox.Show(String.Format("Renaming the file '{0}' failed with the following error:\n{1}\n\nWould you like to continue ?", Files[i].Info.Name, ex.Message), "Error", MessageBoxButton.YesNo, MessageBoxImage.Warning);
					if (result == MessageBoxResult.No)
						throw new ExecutionException("Execution aborted", ex);
				}
				// The item is replaced through InvokeIfRequired so that the list redraws the entry
				// after the file has been renamed.
				this.InvokeIfRequired(() => Files[i] = new AudioFile{ Info = Files[i].Info, Tag = Files[i].Tag });
				processedFileCountNotifier(1);
			}
		}

		/// <summary>
		/// Per-file commands run for each file in turn, counting 1 each. Album-wide commands
		/// receive the whole Files collection and count globalTaskWeight. There is no local catch,
		/// so a failure here reaches the generic handler in Apply_Executed.
		/// </summary>
		private void PerformExternalCommands(ProgressWindow progressWindow, Action<int> processedFileCountNotifier, int globalTaskWeight)
		{
			progressWindow.LabelTemplate = "Performing external commands : {0} %";
			IEnumerable<ExternalCommandConfig> singleFileCommands = Configuration.Instance.ExternalCommands.Where(cmd => ExternalCommandManager.IsAppliedToSingleFile(cmd.Command));
			IEnumerable<ExternalCommandConfig> globalCommands = Configuration.Instance.ExternalCommands.Where(cmd => ExternalCommandManager.IsAppliedToAllFiles(cmd.Command));
			ExternalCommandManager manager = new ExternalCommandManager();
			for (int i = 0; i < Files.Count; i++)
			{
				foreach (ExternalCommandConfig command in singleFileCommands)
				{
					manager.Execute(command.Command, Files[i]);
					processedFileCountNotifier(1);
				}
			}
			foreach (ExternalCommandConfig command in globalCommands)
			{
				manager.Execute(command.Command, Files);
				processedFileCountNotifier(globalTaskWeight);
			}
		}

		private void SaveCover(ProgressWindow progressWindow, Action<int> processedFileCountNotifier, int globalTaskWeight)
		{
			// Skipped when cover saving is off. A failure only shows a warning, and the weight is
			// counted either way, so progress still adds up.
			if (!Configuration.Instance.SaveCover)
				return;

			progressWindow.LabelTemplate = "Finishing up : {0} %";
			try
			{
				FileManager fileManager = new FileManager(_currentFolder);
				fileManager.SaveCover(Files);
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("Saving the cover failed with the following error:\n{0}", ex.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			processedFileCountNotifier(globalTaskWeight);
		}

		private void DeleteTrashFiles(ProgressWindow progressWindow, Action<int> processedFileCountNotifier, int globalTaskWeight)
		{
			// Runs on every Apply with no configuration check, which matches the unconditional
			// trash task in the total count.
			progressWindow.LabelTemplate = "Deleting trash : {0} %";
			try
			{
				FileManager fileManager = new FileManager(_currentFolder);
				fileManager.DeleteTrashFiles();
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("Deleting trash files failed with the following error:\n{0}", ex.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			processedFileCountNotifier(globalTaskWeight);
		}

		private void GeneratePlaylist(ProgressWindow progressWindow, Action<int> processedFileCountNotifier, int globalTaskWeight)
		{
			// Skipped when playlists are off. A failure only shows a warning, and the weight is
			// still counted.
			if (!Configuration.Instance.GeneratePlaylist)
				return;

			progressWindow.LabelTemplate = "Finishing up : {0} %";
			try
			{
				PlaylistGenerator manager = new PlaylistGenerator(_currentFolder);
				manager.GeneratePlaylist(Files);
			}
			catch (Exception ex)
			{
				MessageBox.Show(String.Format("Generating the playlist failed with the following error:\n{0}", ex.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			processedFileCountNotifier(globalTaskWeight);
		}

		private void RebindFileList()
		{
			// The body runs through InvokeIfRequired, so it can be called both from command
			// handlers and from inside a ProgressWindow action.
			this.InvokeIfRequired(() =>
			{
				IList selection = FileList.SelectedItems;
				for (int i = 0; i < Files.Count; i++)
				{
					// Selection is checked before the replacement, since the new object is not in
					// SelectedItems until it is added explicitly.
					bool wasSelected = selection.Contains(Files[i]);
					Files[i] = new AudioFile
					{
						Info = Files[i].Info,
						Tag = Files[i].Tag
					};
					if (wasSelected)
						FileList.SelectedItems.Add(Files[i]);
				}
			});
		}

		#endregion
	}
}
