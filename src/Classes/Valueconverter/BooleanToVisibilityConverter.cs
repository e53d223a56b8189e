/*
 * Converts a bool binding value to Visible or Collapsed, optionally inverted. It works one way
 * only, since ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace MovieStudio.Classes.Valueconverter
{
    public class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public bool Inverted
        {
            get;
            set;
        }
        public Object Convert(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws when the value is null or not a bool. With Inverted set, false gives
            // Visible and true gives Collapsed.
            bool bv = (bool)value;
            bool show;

            if (Inverted == true)
            {
                show = !bv;
            }
            else
            {
                show = bv;
            }


            if (show == true)
            {
                return Visibility.Visible;
            }
            else
            {
                // Collapsed rather than Hidden, so the element also gives up its layout space.
                return Visibility.Collapsed;
            }

        }
        public Object ConvertBack(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
