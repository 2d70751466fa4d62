using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SolbeZo.WPF
{
	/// <summary>
	/// Converts image bytes to an image. Null, empty or unreadable bytes give the image in
	/// Resources/ that the parameter names, or null without a parameter.
	/// </summary>
	public class BinaryImageConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			byte[] data = value as byte[];
			if (data != null && data.Length > 0)
			{
				try
				{
					BitmapImage image = new BitmapImage();
					image.BeginInit();
					image.CacheOption = BitmapCacheOption.OnLoad;
					image.StreamSource = new MemoryStream(data);
					image.EndInit();
					return image;
				}
				catch (Exception ex) when (ex is NotSupportedException || ex is FileFormatException)
				{
				}
			}
			if (parameter == null)
				return null;
			return new BitmapImage(new Uri(@"pack://application:,,,/SolbeZo.WPF;component/Resources/" + parameter));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
