// Stand-in for the maker's Peru library: conversion between native paths and file URIs, and path splitting.
using System.IO;

namespace Peru
{
    public static class Pathes
    {
        /// <summary>
        /// "C:\videos\clip.avi" gives "file:///C:/videos/clip.avi", "\\server\share\x" gives
        /// "file://server/share/x". Folders (existing, or written with a trailing separator) end in "/".
        /// </summary>
        public static Uri NativePathToUri(string nativePath)
        {
            string sFull = Path.GetFullPath(nativePath);
            bool bFolder = sFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                           sFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()) ||
                           Directory.Exists(sFull);

            string s = sFull.Replace('\\', '/').Replace("%", "%25").Replace("#", "%23");
            if (bFolder && !s.EndsWith("/"))
            {
                s += "/";
            }
            if (s.StartsWith("//"))
            {
                return new Uri("file:" + s);
            }
            if (!s.StartsWith("/"))
            {
                s = "/" + s;
            }
            return new Uri("file://" + s);
        }

        /// <summary>The native path of a file URI (fragment dropped, escapes decoded); a relative URI gives a relative path.</summary>
        public static string UriToNativePath(Uri uri)
        {
            string s = uri.PathPart;
            if (s.StartsWith("file:///", global::System.StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(7);
                // "/C:/x" is a drive path on Windows; "/tmp/x" stays rooted.
                if (s.Length >= 3 && s[2] == ':')
                {
                    s = s.Substring(1);
                }
            }
            else if (s.StartsWith("file://", global::System.StringComparison.OrdinalIgnoreCase))
            {
                s = "//" + s.Substring(7);
            }
            return global::System.Uri.UnescapeDataString(s).Replace('/', Path.DirectorySeparatorChar);
        }

        public static string GetFilename(Uri uri)
        {
            return uri.Filename;
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            string sName = uri.Filename;
            return sName.Substring(0, sName.Length - uri.FileExtension.Length);
        }

        /// <summary>The extension with its dot (".xml"), or an empty string.</summary>
        public static string GetFileExtension(Uri uri)
        {
            return uri.FileExtension;
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return uri.ParentFolderURI;
        }
    }
}
