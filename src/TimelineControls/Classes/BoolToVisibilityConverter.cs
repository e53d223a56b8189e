/*
 * One-way binding converter from bool to Visible or Hidden. Hidden, unlike Collapsed, keeps the
 * element's layout space.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;



namespace MovieStudio.TimelineControls.Classes
{
    class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws InvalidCastException for a non-bool value and
            // NullReferenceException for null.
            bool bValue = (bool)value;
            return bValue ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
