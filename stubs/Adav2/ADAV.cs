// Stand-in for the maker's disc-burning device library (Adav2): the engine object; no device is driven.
namespace Adav2.Interop
{
    /// <summary>
    /// The burning engine. Init creates the one engine object (ADAVObject) that the video encoder
    /// is handed; Deinit drops it.
    /// </summary>
    public sealed class ADAV
    {
        private ADAV()
        {
        }

        /// <summary>
        /// The engine object, null before Init and after Deinit.
        /// </summary>
        public static ADAV ADAVObject { get; private set; }

        /// <summary>
        /// Takes the program's licence object as given; there is no engine to unlock.
        /// </summary>
        public static void Init(object license, bool extended)
        {
            ADAVObject = new ADAV();
        }

        public static void Deinit()
        {
            ADAVObject = null;
        }
    }
}
