using System;
using System.Windows.Data;
using System.Windows;

namespace MovieStudio.TimelineControls.Classes
{
    /// <summary>
    /// One-way binding converter that hides an element when a double is within 0.001 of zero. For
    /// example, 0.0005 gives Hidden and -0.002 gives Visible.
    /// </summary>
    class DoubleToVisibilityValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; a boxed int throws InvalidCastException here.
            double v = (double)value;
            if (Math.Abs(v) < 0.001)
                return Visibility.Hidden;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
