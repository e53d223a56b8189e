// Stand-in for the maker's Peru library: the local Windows file system, which holds file: URIs only.
using System;

namespace Peru.FileSystems
{
    public class FileSystemWin32
    {
        /// <summary>
        /// A file: URI is returned as is. No other scheme has a local counterpart here, so any
        /// other URI throws NotSupportedException.
        /// </summary>
        public Uri ToFileUri(Uri uri)
        {
            if (uri.Scheme != "file")
            {
                throw new NotSupportedException("No local file for " + uri);
            }
            return uri;
        }
    }
}
