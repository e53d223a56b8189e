// Stand-in for the maker's Peru library: opens folder listings and file entries on the local disk.
using System.IO;

namespace Peru
{
    public static class FileSystemManager
    {
        /// <summary>A cursor over the folder's entries, or null when the folder does not exist.</summary>
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri folder)
        {
            return CreateFolderContentsCursor(folder, null);
        }

        /// <summary>
        /// A cursor over the folder's entries that match sPattern (a wildcard such as "*.vcache";
        /// null lists everything), or null when the folder does not exist.
        /// </summary>
        public static FileObjectCursor CreateFolderContentsCursor(Uri folder, string sPattern)
        {
            string sPath = Pathes.UriToNativePath(folder);
            if (!Directory.Exists(sPath))
            {
                return null;
            }
            return new FileObjectCursor(sPath, sPattern ?? "*");
        }

        /// <summary>The file or folder at uri, or null when nothing is there.</summary>
        public static FileObject GetFileObject(Uri uri)
        {
            string sPath = Pathes.UriToNativePath(uri);
            if (!File.Exists(sPath) && !Directory.Exists(sPath))
            {
                return null;
            }
            return new FileObject(sPath);
        }
    }
}
