/*
 * Maps a quality percentage to a pixelation amount for one-way bindings: 0 gives 0.8, 50 gives 0.4
 * and 100 gives 0, so higher quality means less pixelation.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MovieStudio.Classes.Valueconverter
{
    public class SelectedQualityToPixelationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (1 - (((double)value / 100.0) * 0.8 + 0.2));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
