/*
 * Converts a ViewStyle to display text in one direction by passing it to utils.ViewStyleToString.
 * It can only be used in bindings that never write a value back.
 */
using System;
using System.Linq;
using System.Windows.Data;
using static MovieStudio.Classes.VideoDataViewStyle;

namespace MovieStudio.Classes.Valueconverter
{
    /// <summary>
    /// Converter to extract a string from a viewStyle
    /// </summary>
    public class ViewStyleToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The incoming value must be a ViewStyle, since any other type makes this cast throw.
            ViewStyle viewStyle = (ViewStyle)value;

            return utils.ViewStyleToString(viewStyle);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting text back to a ViewStyle is not supported, so a two-way binding fails
            // when it writes back.
            throw new NotImplementedException();
        }

        #endregion
    }

}
