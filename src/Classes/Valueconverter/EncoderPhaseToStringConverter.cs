/*
 * WPF one-way converter that casts a bound EncoderPhase value and returns the text from
 * utils.EncoderPhaseToString; a value of any other type makes the cast throw, and ConvertBack is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MovieStudio.Classes.Valueconverter
{
    class EncoderPhaseToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ProjectEncoder.EncoderPhase phase = (ProjectEncoder.EncoderPhase)value;
            return utils.EncoderPhaseToString(phase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
