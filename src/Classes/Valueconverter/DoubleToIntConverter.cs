/*
 * Rounds a bound double to an int for WPF bindings, one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MovieStudio.Classes.Valueconverter
{
    public class DoubleToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Adds 0.5 and then truncates toward zero: 2.5 gives 3 and 2.4 gives 2, but −2.7 gives
            // −2. A value that is not a boxed double throws InvalidCastException.
            return ((int)((double)value+0.5));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
