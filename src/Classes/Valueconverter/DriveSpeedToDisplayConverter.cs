/*
 * Formats a double speed for binding with one truncated decimal and an "x": 2.45 gives (int)2.45 =
 * 2 and (int)24.5 % 10 = 4, so "2.4x". ConvertBack is not supported.
 */
using MovieStudio.Classes;
using System;
using System.Windows.Data;

namespace MovieStudio.Classes.Valueconverter
{
    public class DriveSpeedToDisplayConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Type valueType = value != null ? value.GetType() : null;
            // Only a boxed double passes; null, int or float values give an empty string.
            if (valueType != typeof(double))
            {
                return "";
            }
            try
            {
                double newValue = (double)value;
                return (int)(newValue) + "." + (int)(newValue * 10) % 10 + "x";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
