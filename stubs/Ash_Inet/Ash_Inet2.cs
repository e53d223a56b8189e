// Stand-in for the maker's online service (Ash_Inet): the low-level calls; the only service menu entry is the program's own problem report, and a report is not sent.
using System;
using System.Runtime.InteropServices;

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

        /// <summary>
        /// The one service menu entry, in the Help menu: the program handles this id itself by
        /// sending a problem report with all logs.
        /// </summary>
        internal const AinetMenuID ProblemReportID = (AinetMenuID)17;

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
        /// The Help menu holds the one entry (ProblemReportID); the other menus are empty.
        /// </summary>
        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return type == AinetMenuType.AINET_MENU_HELP ? 1 : 0;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index)
        {
            return ProblemReportID;
        }

        /// <summary>
        /// The entry's caption as a new wide string, which the caller frees with ainet_FreeWideString.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index)
        {
            return Marshal.StringToHGlobalUni(AshInetManager.MenuItemsGetText(ProblemReportID));
        }

        /// <summary>
        /// The entry has no icon: IntPtr.Zero.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Frees a string from ainet_GetMenuItemsText; IntPtr.Zero is left alone.
        /// </summary>
        public static void ainet_FreeWideString(IntPtr text)
        {
            Marshal.FreeHGlobal(text);
        }

        /// <summary>
        /// The service has nothing to do for an entry, so it never asks the program to close (0).
        /// </summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int id)
        {
            return 0;
        }
    }
}
