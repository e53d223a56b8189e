// Stand-in for the maker's Peru library: walks the entries (files and folders) of one folder on disk.
using System;
using System.Collections.Generic;
using System.IO;

namespace Peru
{
    public class FileObjectCursor : IDisposable
    {
        private readonly IEnumerator<string> m_entries;

        internal FileObjectCursor(string sFolderPath, string sPattern)
        {
            m_entries = Directory.EnumerateFileSystemEntries(sFolderPath, sPattern).GetEnumerator();
        }

        /// <summary>Moves to the next entry; false when there is none left.</summary>
        public bool Next()
        {
            return m_entries.MoveNext();
        }

        public bool IsFile()
        {
            return (File.GetAttributes(m_entries.Current) & FileAttributes.Directory) == 0;
        }

        /// <summary>The entry's URI; folder URIs end in "/".</summary>
        public Uri GetURI()
        {
            return Pathes.NativePathToUri(m_entries.Current);
        }

        /// <summary>Last write time in microseconds, on the epoch of TimeManager.TimeMicros.</summary>
        public long GetModifiedTimeMicros()
        {
            return TimeManager.ToMicros(File.GetLastWriteTimeUtc(m_entries.Current));
        }

        public void Dispose()
        {
            m_entries.Dispose();
        }
    }
}
