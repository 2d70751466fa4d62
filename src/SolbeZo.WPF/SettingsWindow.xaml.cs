/*
 * Builds the dynamic parts of the settings dialog and writes the user's choices back to the shared
 * configuration. The constructor wraps every discovered data source and tagger plugin, marks those
 * already running in the managers as enabled and orders them by their running position.
 * Window_Loaded then binds these wrappers to the two list views, builds a tree node and options
 * panel for each running plugin, and fills the fixed controls from the configuration. Checking a
 * plugin builds its node and panel, unchecking removes the node, and the last enabled plugin of
 * each kind is locked so one always stays on. Option editors register closures on SettingsApplied,
 * which SaveButton_Click raises before it rebuilds the configured source and tagger lists from the
 * nodes still present, in list order, and saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.ObjectModel;
using SolbeZo.Core.Configuration;
using System.Text.RegularExpressions;
using SolbeZo.Core;
using System.ComponentModel;

namespace SolbeZo.WPF
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : Window
	{
		/// <summary>
		/// Raised first thing on save; each editable data source property adds a closure here that
		/// copies its control's current value into that source's configuration entry.
		/// </summary>
		private event Action SettingsApplied;

		/// <summary>
		/// Child nodes of the "Data sources" tree node, one per enabled source; on save a plugin
		/// counts as active only when its BoundTreeViewNode is in this collection.
		/// </summary>
		ObservableCollection<TreeViewItem> DataSourceNodes = new ObservableCollection<TreeViewItem>();
		/// <summary>
		/// One wrapper per discovered data source plugin, in the order shown in DataSourceList; a
		/// wrapper's index here sets the saved order of its configuration entry.
		/// </summary>
		ObservableCollection<DataSourcePlugin> AllDataSourcePlugins = new ObservableCollection<DataSourcePlugin>();
		/// <summary>
		/// Matches a dot followed by at least one non-dot character anywhere in the text, so ".mp3"
		/// and "x.log" pass while "mp3" and "." do not; used to filter trash extension lines on
		/// save.
		/// </summary>
		private static readonly Regex _extensionRegex = new Regex(@"\.([^\.]+)", RegexOptions.Compiled);
		ObservableCollection<TreeViewItem> TaggerNodes = new ObservableCollection<TreeViewItem>();
		ObservableCollection<TaggerPlugin> AllTaggerPlugins = new ObservableCollection<TaggerPlugin>();

		public SettingsWindow()
		{
			InitializeComponent();

			// Construct a list of all available data sources and taggers
			var dsComparer = new TypeComparer<DataSource.Interface.IDataSource>();
			// Both comparers treat two instances as equal when their runtime types share a full
			// name, which pairs a freshly constructed plugin with the instance of the same type
			// that the manager already runs.
			var taggerComparer = new TypeComparer<Taggers.Interface.ITagger>();
			try
			{
				// The inner projection pairs each freshly constructed plugin with the running
				// instance of its type, if any, keeps only the file name of its path, and records
				// its index among the running sources (-1 when not running). Ordering maps -1 to
				// int.MaxValue and OrderBy is stable, so with running [B, A] and plugins A, B, C
				// the list becomes B, A, C. The running instance is kept when present because
				// configuration entries are later found by reference to it.
				AllDataSourcePlugins.AddRange(
					from targetDataSourcePlugin in
						(from targetDataSourcePlugin in DataSourceManager.GetAllDataSourcePlugins().Select(
							p => new
							{
								OriginalDataSource = (DataSource.Interface.IDataSource)p.ConstructedPlugin,
								DataSource = DataSourceManager.DataSources.FirstOrDefault(d => dsComparer.Equals((DataSource.Interface.IDataSource)p.ConstructedPlugin, d)), //Search if the data source is already constructed
								FilePath = new FileInfo(p.FilePath).Name
							})
						 select new
						 {
							 targetDataSourcePlugin.OriginalDataSource,
							 targetDataSourcePlugin.DataSource,
							 targetDataSourcePlugin.FilePath,
							 Index = DataSourceManager.DataSources.IndexOf(targetDataSourcePlugin.DataSource)
						 })
					 orderby targetDataSourcePlugin.Index == -1 ? int.MaxValue : targetDataSourcePlugin.Index //Inactive data sources last
					 select new DataSourcePlugin()
					 {
						 DataSource = targetDataSourcePlugin.DataSource == null ? targetDataSourcePlugin.OriginalDataSource : targetDataSourcePlugin.DataSource,
						 IsEnabled = targetDataSourcePlugin.DataSource != null, //Data source is active
						 FilePath = targetDataSourcePlugin.FilePath,
						 CanBeDisabled = true
					 });
				// With exactly one enabled source its checkbox is disabled so the user cannot
				// switch every data source off; with several enabled, all stay changeable.
				if (AllDataSourcePlugins.Count(ds => ds.IsEnabled) == 1) //There is only 1 data source active
					AllDataSourcePlugins.First(ds => ds.IsEnabled).CanBeDisabled = false;

				// Same pairing, indexing and ordering as for data sources, against the taggers
				// running in MasterTagger.
				AllTaggerPlugins.AddRange(
						from targetTaggerPlugin in
							(from targetTaggerPlugin in MasterTagger.GetAllTaggerPlugins().Select(
								p => new
								{
									OriginalTagger = (Taggers.Interface.ITagger)p.ConstructedPlugin,
									Tagger = MasterTagger.Taggers.FirstOrDefault(t => taggerComparer.Equals((Taggers.Interface.ITagger)p.ConstructedPlugin, t)), //Search if the tagger is already constructed
									FilePath = new FileInfo(p.FilePath).Name
								})
							 select new
							 {
								 targetTaggerPlugin.OriginalTagger,
								 targetTaggerPlugin.Tagger,
								 targetTaggerPlugin.FilePath,
								 Index = MasterTagger.Taggers.IndexOf(targetTaggerPlugin.Tagger)
							 })
						 orderby targetTaggerPlugin.Index == -1 ? int.MaxValue : targetTaggerPlugin.Index //Inactive taggers last
						 select new TaggerPlugin()
						 {
							 Tagger = targetTaggerPlugin.Tagger == null ? targetTaggerPlugin.OriginalTagger : targetTaggerPlugin.Tagger,
							 IsEnabled = targetTaggerPlugin.Tagger != null, //Tagger is active
							 FilePath = targetTaggerPlugin.FilePath,
							 CanBeDisabled = true
						 });
				// Locks the only enabled tagger, as for data sources.
				if (AllTaggerPlugins.Count(tg => tg.IsEnabled) == 1) //There is only 1 tagger active
					AllTaggerPlugins.First(tg => tg.IsEnabled).CanBeDisabled = false;
			}
			catch (TypeInitializationException ex)
			{
				// TypeInitializationException wraps the exception thrown inside a static
				// initializer, so the inner message is shown; in both branches the process is
				// killed once the message box closes, so the dialog never opens with partial
				// plugin lists.
				MessageBox.Show(string.Format("Plugin loading failed with the following message:\n{0}\n\nThe application will terminate.", ex.InnerException.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Process.GetCurrentProcess().Kill();
			}
			catch (Exception ex)
			{
				MessageBox.Show(string.Format("Plugin loading failed with the following message:\n{0}\n\nThe application will terminate.", ex.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Process.GetCurrentProcess().Kill();
			}
		}

		/// <summary>
		/// Cancel sends ApplicationCommands.Close, which is always allowed; closing this way
		/// neither raises SettingsApplied nor calls Save.
		/// </summary>
		private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Item behind each checkbox in the two plugin lists; CanBeDisabled drives the checkbox's
		/// IsEnabled and BoundTreeViewNode links the wrapper to its tree node while enabled.
		/// </summary>
		private class Plugin : INotifyPropertyChanged
		{
			private bool _canBeDisabled = true;
			/// <summary>
			/// Set by the constructor and then through the checkbox's IsChecked binding, which is
			/// two-way by default; it raises no change notification.
			/// </summary>
			public bool IsEnabled { get; set; }

			public bool CanBeDisabled
			{
				get { return _canBeDisabled; }
				// Notifies so the bound checkbox greys out or re-enables as soon as the
				// last-enabled lock moves between wrappers.
				set { _canBeDisabled = value; OnPropertyChanged("CanBeDisabled"); }
			}
			/// <summary>
			/// Set by ConstructAndBind*Panel and cleared on uncheck; the uncheck handlers treat a
			/// non-null node as enabled, and SaveButton_Click requires the node to be in
			/// DataSourceNodes or TaggerNodes.
			/// </summary>
			public TreeViewItem BoundTreeViewNode
			{
				get;
				set;
			}
			/// <summary>
			/// Holds only the plugin file's name without its directory; configuration entries are
			/// matched to wrappers by comparing their File with it.
			/// </summary>
			public string FilePath
			{
				get;
				set;
			}

			public event PropertyChangedEventHandler PropertyChanged;
			protected void OnPropertyChanged(string name)
			{
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(name));
				}
			}
		}

		private class DataSourcePlugin : Plugin
		{
			public DataSource.Interface.IDataSource DataSource
			{
				get;
				set;
			}
		}

		private class TaggerPlugin : Plugin
		{
			public Taggers.Interface.ITagger Tagger
			{
				get;
				set;
			}
		}
		/// <summary>
		/// Equality by runtime type name rather than reference; both methods call GetType, so a
		/// null argument throws NullReferenceException.
		/// </summary>
		private class TypeComparer<T> : IEqualityComparer<T>
		{
			public bool Equals(T x, T y)
			{
				return x.GetType().FullName == y.GetType().FullName;
			}
			public int GetHashCode(T obj)
			{
				return obj.GetType().GetHashCode();
			}
		}

		/// <summary>
		/// Must run after the constructor has filled the wrapper collections, since building nodes
		/// looks up each running plugin's wrapper with First and throws when none matches.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			DataSourceList.ItemsSource = AllDataSourcePlugins;
			TaggerList.ItemsSource = AllTaggerPlugins;

			ConstructDataSourceNodes();
			ConstructTaggerNodes();

			// Enables drag reordering in both lists; on save, each wrapper's position in its
			// collection decides the order of the configured entries.
			new global::WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager<DataSourcePlugin>(DataSourceList);
			new global::WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager<TaggerPlugin>(TaggerList);

			RenameFilesCheckBox.IsChecked = Configuration.Instance.RenameFiles;
			MoveToSubfoldersCheckBox.IsChecked = Configuration.Instance.MoveDiscsToFolders;
			MatchAlphabeticallyCheckBox.IsChecked = Configuration.Instance.MatchAlphabeticallyAsFallback;
			CreatePlaylistCheckBox.IsChecked = Configuration.Instance.GeneratePlaylist;
			SaveCoverCheckBox.IsChecked = Configuration.Instance.SaveCover;
			SearchOnLoadCheckBox.IsChecked = Configuration.Instance.SearchOnLoad;

			AudioFileTemplateText.Text = Configuration.Instance.NameTemplates.AudioFileTemplate.Template;
			CoverTemplateText.Text = Configuration.Instance.NameTemplates.CoverFileTemplate.Template;
			DiscFolderTemplateText.Text = Configuration.Instance.NameTemplates.DiscFolderTemplate.Template;
			PlaylistTemplateText.Text = Configuration.Instance.NameTemplates.PlaylistFileTemplate.Template;
			// Joins stored extensions one per line with Environment.NewLine, the separator
			// SaveButton_Click splits on, e.g. ".log" and ".txt" become ".log\r\n.txt"; Aggregate
			// without a seed throws on an empty sequence, hence the Any check that yields an empty
			// box.
			TrashExtensionText.Text = Configuration.Instance.TrashExtensions.Any() ? Configuration.Instance.TrashExtensions.Select(tr => tr.Extension).Aggregate((tr1, tr2) => string.Format("{0}{1}{2}", tr1, Environment.NewLine, tr2)) : "";
			ExternalCommandText.Text = Configuration.Instance.ExternalCommands.Any() ? Configuration.Instance.ExternalCommands.Select(cmd => cmd.Command).Aggregate((c1, c2) => string.Format("{0}{1}{2}", c1, Environment.NewLine, c2)) : "";
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			// Handlers run before the configured lists are rebuilt, so every property closure
			// still finds its configuration entry when writing its value.
			if (SettingsApplied != null)
				SettingsApplied();

			// Unchecked wrappers have a null node, and only TreeViewItems are ever added to
			// DataSourceNodes, so they are excluded here.
			var activePlugins = AllDataSourcePlugins.Where(p => DataSourceNodes.Contains(p.BoundTreeViewNode));

			//Setup source list in configuration
			var dataSources = Configuration.Instance.DataSources.Where(dsConfig => activePlugins.Any(p => p.FilePath == dsConfig.File)).ToList();
			// dataSources keeps only entries whose File matches an active plugin, dropping
			// unchecked ones, and was copied with ToList so clearing DataSources next cannot empty
			// this lazy query. Entries are ordered by their wrapper's position, e.g. list order C,
			// A saves C's entry before A's.
			var orderedDsConfigs = from x in dataSources
								   let plugin = AllDataSourcePlugins.First(p => p.FilePath == x.File)
								   orderby AllDataSourcePlugins.IndexOf(plugin)
								   select x;
			Configuration.Instance.DataSources.Clear();
			Configuration.Instance.DataSources.AddRange(orderedDsConfigs);

			// Taggers are filtered, ordered and rebuilt the same way as data sources.
			var activeTaggerPlugins = AllTaggerPlugins.Where(p => TaggerNodes.Contains(p.BoundTreeViewNode));

			//Setup tagger list in configuration
			var taggers = Configuration.Instance.Taggers.Where(tgConfig => activeTaggerPlugins.Any(p => p.FilePath == tgConfig.File)).ToList();
			var orderedTgConfigs = from x in taggers
								   let plugin = AllTaggerPlugins.First(p => p.FilePath == x.File)
								   orderby AllTaggerPlugins.IndexOf(plugin)
								   select x;
			Configuration.Instance.Taggers.Clear();
			Configuration.Instance.Taggers.AddRange(orderedTgConfigs);

			//External command setup
			Configuration.Instance.ExternalCommands.Clear();
			// Each non-empty line becomes one command; only Environment.NewLine separates lines,
			// so a bare "\n" stays inside a command, and lines are not trimmed.
			Configuration.Instance.ExternalCommands.AddRange(ExternalCommandText.Text.Split(new [] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(str => new ExternalCommandConfig() { Command = str }));

			//Trash extensions setup
			Configuration.Instance.TrashExtensions.Clear();
			// A line is kept when its trimmed text matches the extension pattern, e.g. " .mp3"
			// passes and "mp3" is dropped; the stored value is the line as typed.
			Configuration.Instance.TrashExtensions.AddRange(TrashExtensionText.Text.Split(new [] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Where(str => _extensionRegex.IsMatch(str.Trim())).Select(str => new TrashExtensionConfig() { Extension = str }));

			//Configuration setup
			Configuration.Instance.RenameFiles = RenameFilesCheckBox.IsChecked.Value;
			// These checkboxes are not three-state and start from bool values, so IsChecked holds
			// true or false here.
			Configuration.Instance.MoveDiscsToFolders = MoveToSubfoldersCheckBox.IsChecked.Value;
			Configuration.Instance.MatchAlphabeticallyAsFallback = MatchAlphabeticallyCheckBox.IsChecked.Value;
			Configuration.Instance.SaveCover = SaveCoverCheckBox.IsChecked.Value;
			Configuration.Instance.SearchOnLoad = SearchOnLoadCheckBox.IsChecked.Value;
			Configuration.Instance.GeneratePlaylist = CreatePlaylistCheckBox.IsChecked.Value;

			//Name templates setup
			Configuration.Instance.NameTemplates.AudioFileTemplate.Template = AudioFileTemplateText.Text;
			Configuration.Instance.NameTemplates.CoverFileTemplate.Template = CoverTemplateText.Text;
			Configuration.Instance.NameTemplates.DiscFolderTemplate.Template = DiscFolderTemplateText.Text;
			Configuration.Instance.NameTemplates.PlaylistFileTemplate.Template = PlaylistTemplateText.Text;

			// Persists everything, including the property values written by the SettingsApplied
			// handlers.
			Configuration.Instance.Save();

			Close();
		}

		/// <summary>
		/// Builds the node, panel and configuration entry for the checked plugin; since another
		/// source is now enabled, any lock set when only one remained is released on every wrapper.
		/// </summary>
		private void DataSourceCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			var plugin = (DataSourcePlugin)((CheckBox)sender).DataContext;
			ConstructAndBindDataSourcePanel(plugin.DataSource);

			foreach (DataSourcePlugin ds in DataSourceList.Items)
				ds.CanBeDisabled = true;
		}

		/// <summary>
		/// Removing the node takes it out of the tree and, on save, drops this source's
		/// configuration entry.
		/// </summary>
		private void DataSourceCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			var plugin = (DataSourcePlugin)((CheckBox)sender).DataContext;
			DataSourceNodes.Remove(plugin.BoundTreeViewNode);
			plugin.BoundTreeViewNode = null; //Break reference

			// Enabled here means a non-null node; e.g. with three enabled, unchecking two leaves
			// one, whose checkbox is then disabled.
			var activePlugins = from DataSourcePlugin ds in DataSourceList.Items
								where ds.BoundTreeViewNode != null
								select ds;
			if (activePlugins.Count() == 1) //Disable "disabling" if we removed all but one source
				activePlugins.First().CanBeDisabled = false;
		}

		/// <summary>
		/// Same as DataSourceCheckBox_Checked, for taggers.
		/// </summary>
		private void TaggerCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			var plugin = (TaggerPlugin)((CheckBox)sender).DataContext;
			ConstructAndBindTaggerPanel(plugin.Tagger);

			foreach (TaggerPlugin tg in TaggerList.Items)
				tg.CanBeDisabled = true;
		}
		/// <summary>
		/// Same as DataSourceCheckBox_Unchecked, for taggers.
		/// </summary>
		private void TaggerCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			var plugin = (TaggerPlugin)((CheckBox)sender).DataContext;
			TaggerNodes.Remove(plugin.BoundTreeViewNode);
			plugin.BoundTreeViewNode = null; //Break reference

			var activePlugins = from TaggerPlugin tg in TaggerList.Items
								where tg.BoundTreeViewNode != null
								select tg;
			if (activePlugins.Count() == 1) //Disable "disabling" if we removed all but one tagger
				activePlugins.First().CanBeDisabled = false;
		}

		/// <summary>
		/// Builds nodes in the manager's running order, so the tree matches it; nodes added later
		/// by checking still appear because the ObservableCollection notifies the bound tree node.
		/// </summary>
		private void ConstructDataSourceNodes()
		{
			//Construct nodes for constructed data sources
			foreach (var dataSource in DataSourceManager.DataSources)
			{
				ConstructAndBindDataSourcePanel(dataSource);
			}

			DataSourceNode.ItemsSource = DataSourceNodes;
		}

		/// <summary>
		/// Builds tagger nodes in MasterTagger's running order, as for data sources.
		/// </summary>
		private void ConstructTaggerNodes()
		{
			//Construct nodes for constructed taggers
			foreach (var tagger in MasterTagger.Taggers)
			{
				ConstructAndBindTaggerPanel(tagger);
			}

			TaggerNode.ItemsSource = TaggerNodes;
		}

		/// <summary>
		/// Creates the tree node, makes sure this instance has a configuration entry, builds its
		/// options panel into ContentGrid and links the node to the wrapper. The entry is found by
		/// reference to the instance; if none exists, a new one is added with empty properties and
		/// the file name of the type-matching wrapper, and First throws InvalidOperationException
		/// when no wrapper matches.
		/// </summary>
		private void ConstructAndBindDataSourcePanel(DataSource.Interface.IDataSource dataSource)
		{
			var dsComparer = new TypeComparer<DataSource.Interface.IDataSource>();

			var treeViewNode = new TreeViewItem() { Header = dataSource.Description.Name, Tag = "Data Source" };
			DataSourceNodes.Add(treeViewNode);

			var dsConfig = Configuration.Instance.DataSources.FirstOrDefault(x => x.ConstructedDataSource == dataSource); //Ok because there can be only 1 plugin that implements it
			if (dsConfig == null)
			{
				dsConfig = new DataSourceConfig() { Type = dataSource.GetType().FullName, Properties = new Dictionary<string, string>(), ConstructedDataSource = dataSource, File = AllDataSourcePlugins.First(p => dsComparer.Equals(p.DataSource, dataSource)).FilePath };
				Configuration.Instance.DataSources.Add(dsConfig);
			}

			var contentPanel = ConstructDataSourcePanel(dataSource);
			ContentGrid.Children.Add(contentPanel);

			var binding = new Binding()
			{
				Source = treeViewNode,
				Converter = new BooleanToVisibilityConverter(),
				Path = new PropertyPath("IsSelected")
			};
			// All panels share the grid cell; binding Visibility to the node's IsSelected shows
			// only the selected node's panel, the scheme the fixed panels use.
			contentPanel.SetBinding(StackPanel.VisibilityProperty, binding);

			//Setup link to plugin object, for data source enabling and disabling
			AllDataSourcePlugins.First(ds => dsComparer.Equals(ds.DataSource, dataSource)).BoundTreeViewNode = treeViewNode;
		}

		/// <summary>
		/// Same steps as ConstructAndBindDataSourcePanel, but a new tagger entry carries no
		/// property dictionary.
		/// </summary>
		private void ConstructAndBindTaggerPanel(Taggers.Interface.ITagger tagger)
		{
			var taggerComparer = new TypeComparer<Taggers.Interface.ITagger>();

			var treeViewNode = new TreeViewItem() { Header = tagger.Name, Tag = "Tagger" };
			TaggerNodes.Add(treeViewNode);

			var tgConfig = Configuration.Instance.Taggers.FirstOrDefault(x => x.ConstructedTagger == tagger); //Ok because there can be only 1 plugin that implements it
			if (tgConfig == null)
			{
				tgConfig = new TaggerConfig() { Type = tagger.GetType().FullName, ConstructedTagger = tagger, File = AllTaggerPlugins.First(p => taggerComparer.Equals(p.Tagger, tagger)).FilePath };
				Configuration.Instance.Taggers.Add(tgConfig);
			}

			var contentPanel = ConstructTaggerPanel(tagger);
			ContentGrid.Children.Add(contentPanel);

			var binding = new Binding()
			{
				Source = treeViewNode,
				Converter = new BooleanToVisibilityConverter(),
				Path = new PropertyPath("IsSelected")
			};
			contentPanel.SetBinding(StackPanel.VisibilityProperty, binding);

			//Setup link to plugin object, for tagger enabling and disabling
			AllTaggerPlugins.First(tg => taggerComparer.Equals(tg.Tagger, tagger)).BoundTreeViewNode = treeViewNode;
		}

		/// <summary>
		/// Each property's current value is read from ConfigurationPropertyValues, keyed by the
		/// property name lowercased and trimmed, e.g. "Region " becomes "region"; a missing key
		/// throws KeyNotFoundException.
		/// </summary>
		private StackPanel ConstructDataSourcePanel(DataSource.Interface.IDataSource dataSource)
		{
			var stackPanel = new StackPanel() { Orientation = Orientation.Vertical };

			stackPanel.Children.Add(ConstructDataSourceDescription(dataSource));

			if (!dataSource.ConfigurationPropertyDescriptions.Any())
			{
				stackPanel.Children.Add(new Label() { Content = "This data source does not have any configurable properties.", Margin = new Thickness(5) });
				return stackPanel;
			}

			foreach (var property in dataSource.ConfigurationPropertyDescriptions)
			{
				var value = dataSource.ConfigurationPropertyValues[property.Name.ToLower().Trim()];

				var elements = ConstructDataSourcePropertyElements(dataSource, property, value);

				foreach (var element in elements)
				{
					stackPanel.Children.Add(element);
				}
			}

			return stackPanel;
		}

		/// <summary>
		/// Always shows the bundled image, the name and the supported extensions joined with "; "
		/// (e.g. "mp3; flac"), followed by the no-properties notice; Aggregate without a seed
		/// throws if SupportedExtensions is empty.
		/// </summary>
		private StackPanel ConstructTaggerPanel(Taggers.Interface.ITagger tagger)
		{
			var stackPanel = new StackPanel() { Orientation = Orientation.Vertical };

			var description = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };

			var imageBitmap = new BitmapImage();
			imageBitmap.BeginInit();
			// Pack URI to an image compiled as a resource into the SolbeZo.WPF assembly.
			imageBitmap.UriSource = new Uri(@"pack://application:,,,/SolbeZo.WPF;component/Resources/note.jpg");
			imageBitmap.EndInit();

			var image = new Image() { Width = 50, Height = 50, Margin = new Thickness(2), Source = imageBitmap };

			description.Children.Add(image);

			Panel textDescription = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(10, 5, 5, 5), VerticalAlignment = System.Windows.VerticalAlignment.Center };
			textDescription.Children.Add(new Label() { Content = tagger.Name, Padding = new Thickness(1), FontStyle = FontStyles.Italic });
			textDescription.Children.Add(new Label() { Content = new TextBlock() { Text = "Supported extensions: " + tagger.SupportedExtensions.Aggregate((s1, s2) => s1 + "; " + s2), TextWrapping = TextWrapping.Wrap }, Padding = new Thickness(1) });
			description.Children.Add(textDescription);

			var descriptionBorder = new Border()
			{
				Background = Brushes.White,
				BorderThickness = new Thickness(1),
				CornerRadius = new CornerRadius(10),
				Child = description,
				BorderBrush = Brushes.Black,
				Padding = new Thickness(3),
				Margin = new Thickness(5)
			};
			stackPanel.Children.Add(descriptionBorder);

			stackPanel.Children.Add(new Label() { Content = "This tagger does not have any configurable properties.", Margin = new Thickness(5) });

			return stackPanel;
		}

		/// <summary>
		/// Strings get a label and text box, booleans a checkbox; other types get only a notice and
		/// no save closure, so their stored value is left as it is. The closures capture the
		/// controls, so values are read at save time, not now. value.ToString throws on null, and
		/// the bool cast needs a boxed bool.
		/// </summary>
		private UIElement[] ConstructDataSourcePropertyElements(DataSource.Interface.IDataSource dataSource, DataSource.Interface.ConfiurationPropertyDescription property, object value)
		{
			var propertyElements = new List<UIElement>();

			if (property.Type == typeof(string))
			{
				var valueBox = new TextBox() { Text = value.ToString(), Margin = new Thickness(7, 0, 5, 7) };
				propertyElements.Add(new Label() { Content = property.Description, Margin = new Thickness(9, 1, 5, 1), Padding = new Thickness(0) });
				propertyElements.Add(valueBox);
				//Property stored in text box, subscribe to event to save it when the settings are saved successfully
				SettingsApplied += () =>
				{
					AssignDataSourceConfigPropertyValue(dataSource, property.Name, valueBox.Text);
				};
			}
			else if (property.Type == typeof(bool))
			{
				var valueBox = new CheckBox() { Content = property.Description, IsChecked = (bool)value, Margin = new Thickness(10, 1, 5, 7) };
				propertyElements.Add(valueBox);
				//Property stored and edited on checkbox, save it when the settings are saved
				SettingsApplied += () =>
				{
					// The indexer adds or replaces the key; bool?.ToString stores "True" or
					// "False".
					var dsConfig = Configuration.Instance.DataSources.FirstOrDefault(x => x.ConstructedDataSource == dataSource); //Ok because there can be only 1 plugin that implements it
					dsConfig.Properties[property.Name] = valueBox.IsChecked.ToString();
				};
			}
			else
			{
				//Unsupported type
				propertyElements.Add(new Label() { Content = string.Format("Properties of type '{0}' are currently unsupported", property.Type.Name), Margin = new Thickness(9, 1, 5, 1), Padding = new Thickness(0) });
			}

			return propertyElements.ToArray();
		}

		/// <summary>
		/// Adds or replaces the stored text under the property name as given. SettingsApplied runs
		/// before SaveButton_Click rebuilds DataSources, so the entry
		/// ConstructAndBindDataSourcePanel created is still found.
		/// </summary>
		private void AssignDataSourceConfigPropertyValue(DataSource.Interface.IDataSource dataSource, string property, string value)
		{
			var dsConfig = Configuration.Instance.DataSources.FirstOrDefault(x => x.ConstructedDataSource == dataSource); //Ok because there can be only 1 plugin that implements it
			if (!dsConfig.Properties.ContainsKey(property))
			{
				dsConfig.Properties.Add(property, value);
			}
			else
			{
				dsConfig.Properties[property] = value;
			}
		}

		/// <summary>
		/// Builds the bordered header with logo, italic name and link.
		/// </summary>
		private UIElement ConstructDataSourceDescription(DataSource.Interface.IDataSource dataSource)
		{
			var description = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };

			var image = new Image() { Width = 50, Height = 50, Margin = new Thickness(2) };
			var imgConverter = new BinaryImageConverter();
			ImageSource src = (ImageSource)imgConverter.Convert(dataSource.Description.Logo, typeof(byte[]), null, System.Globalization.CultureInfo.CurrentCulture);

			// Falls back to the bundled image when the converter yields no image from the logo
			// bytes.
			if (src == null)
			{
				var imageBitmap = new BitmapImage();
				imageBitmap.BeginInit();
				imageBitmap.UriSource = new Uri(@"pack://application:,,,/SolbeZo.WPF;component/Resources/note.jpg");
				imageBitmap.EndInit();
				src = imageBitmap;
			}
			image.Source = src;
			description.Children.Add(image);

			Panel textDescription = new StackPanel() { Orientation = Orientation.Vertical, Margin = new Thickness(10, 5, 5, 5), VerticalAlignment = System.Windows.VerticalAlignment.Center };
			textDescription.Children.Add(new Label() { Content = dataSource.Description.Name, Padding = new Thickness(1), FontStyle = FontStyles.Italic });
			textDescription.Children.Add(new Label() { Content = dataSource.Description.Link, Padding = new Thickness(1), Cursor = Cursors.Hand, Foreground = new SolidColorBrush(Color.FromRgb(34, 77, 176)) });
			textDescription.Children[textDescription.Children.Count - 1].MouseLeftButtonUp += (object s, MouseButtonEventArgs e) =>
				{
					// Process.Start on the link text hands it to the shell, which opens it with
					// the default handler.
					Process.Start(dataSource.Description.Link.ToString());
				};
			description.Children.Add(textDescription);

			var descriptionBorder = new Border()
			{
				Background = Brushes.White,
				BorderThickness = new Thickness(1),
				CornerRadius = new CornerRadius(10),
				Child = description,
				BorderBrush = Brushes.Black,
				Padding = new Thickness(3),
				Margin = new Thickness(5)
			};

			return descriptionBorder;
		}
	}
}
