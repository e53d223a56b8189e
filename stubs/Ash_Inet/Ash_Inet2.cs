// Stand-in for the maker's online service (Ash_Inet): the low-level calls; service menus have no entries and a problem report is not sent.
using System;

namespace Ash_Inet
{
    /// <summary>
    /// Low-level calls of the online service: product language, problem reports and service menus.
    /// </summary>
    public static class Ash_Inet2
    {
        public enum AinetMenuType
        {
            AINET_MENU_SETTINGS,
            AINET_MENU_MYPELMEREL,
            AINET_MENU_HELP,
        }

        /// <summary>
        /// Menu item ids; src also casts plain ints (17, 20) to this type.
        /// </summary>
        public enum AinetMenuID
        {
            AINET_MENUID_SEPARATOR = 0,
            MP_STATUS = 1,
        }

        public enum AinetResult
        {
            AINETRESULT_REQUEST_APP_CLOSE = 1,
        }

        public static void ainet_SetProductLang(string langFullId)
        {
        }

        public static void ainet_ProblemReportClearFiles()
        {
        }

        public static void ainet_ProblemReportAddFile(string path)
        {
        }

        /// <summary>
        /// The report is not sent and no window is shown.
        /// </summary>
        public static void ainet_ProblemReportSend(IntPtr hwnd)
        {
        }

        /// <summary>
        /// Every service menu is empty.
        /// </summary>
        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return 0;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException("index", "the service menus have no entries");
        }

        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException("index", "the service menus have no entries");
        }

        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException("index", "the service menus have no entries");
        }

        /// <summary>
        /// Nothing here hands out strings, so there is nothing to free.
        /// </summary>
        public static void ainet_FreeWideString(IntPtr text)
        {
        }

        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int id)
        {
            throw new ArgumentOutOfRangeException("id", "the service menus have no entries");
        }
    }
}
