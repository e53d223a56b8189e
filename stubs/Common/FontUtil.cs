// Stand-in for the maker's Common library: the font families installed on the system.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Common
{
    public static class FontUtil
    {
        /// <summary>The installed font families, sorted by name.</summary>
        public static ICollection<FontFamily> GetAvailableFontFamilies()
        {
            return Fonts.SystemFontFamilies.OrderBy(family => family.Source).ToList();
        }
    }
}
