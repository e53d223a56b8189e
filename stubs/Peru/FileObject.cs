// Stand-in for the maker's Peru library: one file or folder on disk.
using System.IO;

namespace Peru
{
    public class FileObject
    {
        private readonly string m_sPath;

        internal FileObject(string sPath)
        {
            m_sPath = sPath;
        }

        /// <summary>Last write time in microseconds, on the epoch of TimeManager.TimeMicros.</summary>
        public long GetModifiedTimeMicros()
        {
            return TimeManager.ToMicros(File.GetLastWriteTimeUtc(m_sPath));
        }
    }
}
