// Stand-in for the maker's online service (Ash_Inet): registration always answers "not full version", analytics and web targets reach no network, menu ids have plain English captions.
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
        /// Captions of the marketplace status (MP_STATUS), the buy button (20) and the problem report
        /// entry (17); any other id gives an empty text.
        /// </summary>
        public static string MenuItemsGetText(Ash_Inet2.AinetMenuID id)
        {
            switch (id)
            {
                case Ash_Inet2.AinetMenuID.MP_STATUS:
                    return "Marketplace";
                case Ash_Inet2.ProblemReportID:
                    return "Send problem report";
                case (Ash_Inet2.AinetMenuID)20:
                    return "Buy now";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Web targets: no page is opened.
        /// </summary>
        public static void OpenWebTargetInBrowser2(string target, string query)
        {
        }
    }
}
