// Stand-in for the maker's Peru library: file and folder operations on file URIs, done with System.IO.
using System;
using System.IO;

namespace Peru
{
    public static class System
    {
        public enum UserFilesFolderTypes
        {
            USER_MYVIDEOFOLDER,
            USER_MYMUSICFOLDER
        }

        public static bool FileExists(Uri uri)
        {
            return File.Exists(Pathes.UriToNativePath(uri));
        }

        public static bool FolderExists(Uri uri)
        {
            return Directory.Exists(Pathes.UriToNativePath(uri));
        }

        public static void DeleteFile(Uri uri)
        {
            File.Delete(Pathes.UriToNativePath(uri));
        }

        /// <summary>Deletes the folder with everything in it; a missing folder is left alone.</summary>
        public static void DeleteNonEmptyFolder(Uri folder)
        {
            string sPath = Pathes.UriToNativePath(folder);
            if (Directory.Exists(sPath))
            {
                Directory.Delete(sPath, true);
            }
        }

        /// <summary>Creates the folder and any missing parents (the flag makes no difference here).</summary>
        public static void CreateFolder(Uri folder, bool bRecursive)
        {
            Directory.CreateDirectory(Pathes.UriToNativePath(folder));
        }

        /// <summary>Creates and returns a new folder "&lt;prefix&gt;&lt;n&gt;&lt;suffix&gt;/" under parentFolder, with the first free n.</summary>
        public static Uri CreateFolderWithUniqueName(Uri parentFolder, string sPrefix, string sSuffix)
        {
            for (int i = 0; ; i++)
            {
                Uri folder = new Uri(parentFolder, new Uri(sPrefix + i + sSuffix + "/"));
                string sPath = Pathes.UriToNativePath(folder);
                if (!Directory.Exists(sPath) && !File.Exists(sPath))
                {
                    Directory.CreateDirectory(sPath);
                    return folder;
                }
            }
        }

        public static long GetFileSize(Uri uri)
        {
            return new FileInfo(Pathes.UriToNativePath(uri)).Length;
        }

        /// <summary>The user's Videos or Music folder.</summary>
        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            Environment.SpecialFolder folder = type == UserFilesFolderTypes.USER_MYMUSICFOLDER
                ? Environment.SpecialFolder.MyMusic
                : Environment.SpecialFolder.MyVideos;
            return Pathes.NativePathToUri(Environment.GetFolderPath(folder) + Path.DirectorySeparatorChar);
        }
    }
}
