// Stand-in for the maker's Peru library: writes text to the Windows debug output.
using System.Runtime.InteropServices;

namespace Peru
{
    public static class Debug
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "OutputDebugStringW")]
        private static extern void NativeOutputDebugString(string sText);

        public static void OutputDebugString(string sText)
        {
            NativeOutputDebugString(sText);
        }
    }
}
