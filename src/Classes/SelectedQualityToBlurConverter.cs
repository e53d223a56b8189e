/*
 * Turns a numeric quality value into a blur amount that falls as quality rises, for one-way WPF
 * bindings.
 */
using System; 
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Data;

namespace MovieStudio.Classes {
    namespace Valueconverter {
        public class SelectedQualityToBlurConverter : IValueConverter {

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            // The value must be a boxed double. An input of 0 gives 6, 18 gives 3, and 36 or more
            // is clamped to 0.
            return Math.Max(0, 6-((double)value/6));
        }

        public Object ConvertBack( Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    }}
