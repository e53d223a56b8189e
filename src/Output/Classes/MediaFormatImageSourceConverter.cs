/*
 * Serves as a WPF value converter that resolves a stored relative image path against the parent
 * folder of App.ProfileUri. It returns a BitmapImage when that file exists and null otherwise.
 * ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace MovieStudio.Output.Classes
{
	/// <summary>
	///  Konvertiert die gespeicherte URI für ein Vorschaubild zum BitmapImage
	/// </summary>
	class MediaFormatImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A value that is not a string throws InvalidCastException. A null value passes the
			// cast.
			string sFilepath = (string)value;
			global::Peru.Uri moviestudiomediaprofilesUri = ((App)System.Windows.Application.Current).ProfileUri;

			global::Peru.Uri uri = new global::Peru.Uri(moviestudiomediaprofilesUri.ParentFolderURI, new global::Peru.Uri(sFilepath));
			if (Peru.System.FileExists(uri))
			{
				return new System.Windows.Media.Imaging.BitmapImage(new Uri(uri.ToString()));
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
