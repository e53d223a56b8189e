/*
 * Converts a bound double to two thirds of its value for one-way WPF bindings; converting back
 * throws.
 */
using System;
using System.Windows.Data;

namespace MovieStudio.Classes.Valueconverter
{
    public class AccordeonSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double or the cast throws; for example, 300 gives 200.
            return (double)value / 3 * 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
