using System.Windows;

namespace SolbeZo.WPF
{
	/// <summary>
	/// The application object; it opens MainWindow.
	/// </summary>
	public partial class App : Application
	{
	}
}
