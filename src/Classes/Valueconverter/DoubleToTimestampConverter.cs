/*
 * Formats a double duration into a time string through utils.FormatTimeString for one-way WPF
 * bindings. When EmptyStringIfZero is set, values within 0.001 of zero show as an empty string.
 */
using System;
using System.Windows.Data;
using MovieStudio.Interop;

namespace MovieStudio.Classes.Valueconverter
{
    public class DoubleToTimestampConverter : IValueConverter
    {
        public DoubleToTimestampConverter()
        {
            EmptyStringIfZero = false;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a boxed double; an int or a null bound value throws here.
            double dDuration = (double)value;
            if(EmptyStringIfZero && Math.Abs(dDuration) < 0.001) {
                return String.Empty;
            }
            return utils.FormatTimeString(dDuration);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only display formatting is supported, so any binding that writes back gets
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public bool EmptyStringIfZero
        {
            get;
            set;
        }
    }
}
