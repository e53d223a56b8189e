/*
 * One-way converter that shows an element only when a double value is not effectively zero;
 * ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MovieStudio.Classes.Valueconverter
{
    public class DoubleToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public Object Convert(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed double or null casts to double?. A null value has no Value, so the next line
            // throws for it.
            double? dv = (double?)value;

            // Magnitudes up to 0.001 count as zero: 0.0005 and -0.001 collapse, while 0.002 shows.
            bool show = Math.Abs(dv.Value) > 0.001;

            if (show)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }

        }
        public Object ConvertBack(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
