/*
 * WPF one-way converter that turns a number of seconds into coarse, localized remaining-time text.
 * It works in bands: under 0.01 s, under a minute, under three minutes, under an hour, and hours
 * plus minutes. Each text comes from Lang._ with an English fallback, and numbers go into the
 * %MINUTES% and %HOURS% placeholders.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Ash_Lang2.Interop;

namespace MovieStudio.Classes.Valueconverter
{
    class SecondsToDisplayTimeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing accepts only a boxed double; an int value throws InvalidCastException.
            double fSeconds = (double)value;

            // estimating....
            if (fSeconds < 0.01)
            {
                // Zero and negative values also land here.
                return Lang._(
                     @"MovieStudio.classes.Valueconveter.SecondsToDisplayTimeConverter.estimating",
                     "estimating..."
                     );
            }

            // less than minute
            if (fSeconds < 60)
            {
                return Lang._(
                     @"MovieStudio.classes.Valueconveter.SecondsToDisplayTimeConverter.lessThanAMinute",
                     "less than a minute"
                     );
            }

            // few minutes
            if (fSeconds < (60 * 3))
            {
                return Lang._(
                     @"MovieStudio.classes.Valueconveter.SecondsToDisplayTimeConverter.fewMinute",
                     "a few minutes"
                     );
            }

            // minutes
            if (fSeconds < 3600)
            {
                // Truncates toward zero: 599 s gives 9, so this band shows 3 to 59 minutes.
                int nMinutes = (int)(fSeconds / 60);

                return Lang._(
                     @"MovieStudio.classes.Valueconveter.SecondsToDisplayTimeConverter.minutes",
                     "%MINUTES% minutes"
                     ).Replace("%MINUTES%", nMinutes.ToString());
            }

            // hours
            {
                // Example: 5000 s gives 1 hour, and the remaining 1400 s give 23 minutes; 3600 s
                // gives 1 hour and 0 minutes.
                int nHours = (int)(fSeconds / 60 / 60);
                int nMinutes = (int)((fSeconds - (nHours * 60 * 60)) / 60);

                String sToReturn = string.Empty;

                // Only exactly one leftover minute picks the singular text.
                if (nMinutes == 1)
                {
                    sToReturn = Lang._(
                         @"MovieStudio.classes.Valueconveter.SecondsToDisplayTimeConverter.hoursminute",
                         "%HOURS% hours and a minute"
                         );
                }
                else
                {
                    sToReturn = Lang._(
                         @"MovieStudio.classes.Valueconveter.SecondsToDisplayTimeConverter.hoursminutes",
                         "%HOURS% hours and %MINUTES% minutes"
                         );
                }

                return sToReturn
                    .Replace("%HOURS%", nHours.ToString())
                    .Replace("%MINUTES%", nMinutes.ToString());
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
