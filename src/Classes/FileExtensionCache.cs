/*
 * Keeps one lazily created, lock-guarded instance that caches, per Filetypes value, the lowercased
 * file extensions reported by the Moviestudio interop object.
 */
using System;
using System.Collections.Generic;
using MovieStudio.Interop;

namespace MovieStudio.Classes
{
    public class FileExtensionCache
    {
        private static FileExtensionCache m_instance;

        private static object m_instanceLock = new object();

        public static FileExtensionCache Instance
        {
            get
            {
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new FileExtensionCache();
                    }

                    return m_instance;
                }
            }
        }

        private Dictionary<MovieStudio.Interop.Filetypes, List<string>> m_mapFileExtensions = new Dictionary<Filetypes, List<string>>();

        private FileExtensionCache()
        {
        }

        public List<string> GetExtensions(Filetypes type)
        {
            if (m_mapFileExtensions.ContainsKey(type))
            {
                return m_mapFileExtensions[type];
            }

            // The interop list is copied into lowercase strings and disposed after the copy; a
            // null result is not cached, so the next call asks the interop layer again.
            using (FileExtensions exts = Interop.Moviestudio.Instance.GetFileExtensions(type))
            {
                if (exts != null)
                {
                    List<string> lsExts = new List<string>();
                    foreach (string ext in exts)
                    {
                        lsExts.Add(ext.ToLower());
                    }

                    m_mapFileExtensions[type] = lsExts;
                    // Callers receive the cached list itself, so any change they make is seen by
                    // every later call for that type.
                    return lsExts;
                }
            }

            return null;
        }
    }
}
