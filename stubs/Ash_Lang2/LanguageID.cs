// Stand-in for the maker's LangID2 library: a language id such as "en-us".
using System.Globalization;

namespace LangID2.Interop
{
    public class LanguageID
    {
        public LanguageID(string fullId)
        {
            FullID = (fullId ?? "").Trim().ToLowerInvariant();
        }

        /// <summary>Lower-case culture name, e.g. "en-us"; "" for the invariant culture.</summary>
        public string FullID { get; }

        /// <summary>The user interface language of the operating system.</summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.InstalledUICulture.Name); }
        }

        public override string ToString()
        {
            return FullID;
        }
    }
}
