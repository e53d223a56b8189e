// Stand-in for the maker's online service (Ash_Inet): registration always answers "not full version", analytics and web targets reach no network.
namespace Ash_Inet
{
    /// <summary>
    /// Front end of the online service: registration state, analytics, service menu texts and web pages.
    /// </summary>
    public static class AshInetManager
    {
        /// <summary>
        /// Licence server stand-in: always false. No key, setting or date changes this.
        /// </summary>
        public static bool RegistrationManagerIsFullVersion()
        {
            return false;
        }

        /// <summary>
        /// Analytics: nothing is recorded or sent.
        /// </summary>
        public static void AnalyticsManagerStartFeature(string featureId)
        {
        }

        /// <summary>
        /// Analytics: nothing is recorded or sent.
        /// </summary>
        public static void AnalyticsManagerEndFeature(string featureId)
        {
        }

        /// <summary>
        /// The service defines no menu texts, so every id gives an empty text.
        /// </summary>
        public static string MenuItemsGetText(Ash_Inet2.AinetMenuID id)
        {
            return string.Empty;
        }

        /// <summary>
        /// Web targets: no page is opened.
        /// </summary>
        public static void OpenWebTargetInBrowser2(string target, string query)
        {
        }
    }
}
