// Stand-in for the maker's Peru library: the handle of the native log manager, which this managed replacement does not have.
using System;

namespace Peru
{
    public static class LogManager
    {
        /// <summary>There is no native log manager here, so the handle is always IntPtr.Zero.</summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return IntPtr.Zero;
        }
    }
}
