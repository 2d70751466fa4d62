/*
 * An about box whose constructor writes the executing assembly's version into the version label
 * and whose close button closes the window.
 */
using System;
using System.Reflection;
using System.Windows;

namespace SolbeZo.WPF
{
	/// <summary>
	/// Shows the program's name and version.
	/// </summary>
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			InitializeComponent();
			VersionLabel.Content = String.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version);
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
