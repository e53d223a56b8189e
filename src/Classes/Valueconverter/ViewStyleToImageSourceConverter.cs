/*
 * Turns a VideoDataViewStyle.ViewStyle value into the matching view-style icon from the
 * application's resources. It is meant for one-way bindings only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ash_Lang2.Interop;

namespace MovieStudio.Classes.Valueconverter
{
    public class ViewStyleToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the bound value is not a ViewStyle; a ViewStyle outside the four
            // handled cases falls through to the final null.
            var viewstyle = (VideoDataViewStyle.ViewStyle)value;
            switch (viewstyle)
            {
                case VideoDataViewStyle.ViewStyle.vs_detailed:
                    return utils.getImageSourceFromResourceFile("/Resources/icon_viewstyle_detailed_view.png", false);

                case VideoDataViewStyle.ViewStyle.vs_largeitem:
                    return utils.getImageSourceFromResourceFile("/Resources/icon_viewstyle_large_items.png", false);

                case VideoDataViewStyle.ViewStyle.vs_list:
                    return utils.getImageSourceFromResourceFile("/Resources/icon_viewstyle_list_view.png", false);

                case VideoDataViewStyle.ViewStyle.vs_smallitem:
                    return utils.getImageSourceFromResourceFile("/Resources/icon_viewstyle_small_items.png", false);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
