// Stand-in for the maker's Peru library: a file or URL URI kept as its string form ("file:///C:/dir/file.ext#fragment").
using System;

namespace Peru
{
    /// <summary>
    /// An absolute URI ("file:///C:/videos/clip.avi", folders end in "/") or a relative one
    /// ("theme/theme.xml#3"). Native paths are escaped only for '%' and '#' (see Pathes), so the
    /// string also works as a System.Uri.
    /// </summary>
    [Serializable]
    public class Uri
    {
        private string m_sUri;

        public Uri(string sUri)
        {
            m_sUri = sUri;
        }

        /// <summary>Resolves relativeUri against baseUri; an absolute relativeUri is taken as is.</summary>
        public Uri(Uri baseUri, Uri relativeUri)
        {
            m_sUri = relativeUri.IsRelative ? Resolve(baseUri.m_sUri, relativeUri.m_sUri) : relativeUri.m_sUri;
        }

        /// <summary>The scheme ("file", "http"), or an empty string for a relative URI.</summary>
        public string Scheme
        {
            get
            {
                int nColon = m_sUri.IndexOf(':');
                // One letter before the colon is a drive, not a scheme.
                if (nColon < 2 || !char.IsLetter(m_sUri[0]))
                {
                    return string.Empty;
                }
                for (int i = 1; i < nColon; i++)
                {
                    char c = m_sUri[i];
                    if (!char.IsLetterOrDigit(c) && c != '+' && c != '-' && c != '.')
                    {
                        return string.Empty;
                    }
                }
                return m_sUri.Substring(0, nColon).ToLowerInvariant();
            }
        }

        public bool IsRelative
        {
            get { return Scheme.Length == 0 && !m_sUri.StartsWith("/"); }
        }

        /// <summary>The text after '#', or an empty string.</summary>
        public string Fragment
        {
            get
            {
                int nHash = m_sUri.IndexOf('#');
                return nHash < 0 ? string.Empty : m_sUri.Substring(nHash + 1);
            }
        }

        /// <summary>The last path segment with its extension, unescaped; empty for a folder.</summary>
        public string Filename
        {
            get
            {
                string sPath = PathPart;
                return global::System.Uri.UnescapeDataString(sPath.Substring(sPath.LastIndexOf('/') + 1));
            }
        }

        /// <summary>The extension of Filename with its dot (".wav"), or an empty string.</summary>
        public string FileExtension
        {
            get
            {
                string sName = Filename;
                int nDot = sName.LastIndexOf('.');
                return nDot < 0 ? string.Empty : sName.Substring(nDot);
            }
        }

        public bool HasFileExtension
        {
            get { return FileExtension.Length > 0; }
        }

        /// <summary>The folder that holds this file or folder, ending in "/".</summary>
        public Uri ParentFolderURI
        {
            get
            {
                string sPath = PathPart;
                if (sPath.EndsWith("/"))
                {
                    sPath = sPath.Substring(0, sPath.Length - 1);
                }
                return new Uri(sPath.Substring(0, sPath.LastIndexOf('/') + 1));
            }
        }

        /// <summary>The URI without its fragment.</summary>
        internal string PathPart
        {
            get
            {
                int nHash = m_sUri.IndexOf('#');
                return nHash < 0 ? m_sUri : m_sUri.Substring(0, nHash);
            }
        }

        /// <summary>
        /// Makes this URI relative to the folder of baseUri, in place, when it lies below that
        /// folder; otherwise it stays unchanged.
        /// </summary>
        public void MakeRelative(Uri baseUri)
        {
            string sBase = baseUri.PathPart;
            sBase = sBase.Substring(0, sBase.LastIndexOf('/') + 1);
            if (sBase.Length > 0 && m_sUri.Length > sBase.Length &&
                m_sUri.StartsWith(sBase, StringComparison.OrdinalIgnoreCase))
            {
                m_sUri = m_sUri.Substring(sBase.Length);
            }
        }

        public override bool Equals(object obj)
        {
            Uri other = obj as Uri;
            if (other == null)
            {
                return false;
            }
            // File paths on Windows ignore case; other schemes compare exactly.
            StringComparison comparison = Scheme == "file" ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return string.Equals(m_sUri, other.m_sUri, comparison);
        }

        public override int GetHashCode()
        {
            return global::System.StringComparer.OrdinalIgnoreCase.GetHashCode(m_sUri);
        }

        public override string ToString()
        {
            return m_sUri;
        }

        /// <summary>Joins a relative reference to the folder of sBase and removes "." and ".." segments.</summary>
        private static string Resolve(string sBase, string sRelative)
        {
            int nHash = sBase.IndexOf('#');
            if (nHash >= 0)
            {
                sBase = sBase.Substring(0, nHash);
            }
            if (sRelative.StartsWith("#"))
            {
                return sBase + sRelative;
            }

            string sJoined = sBase.Substring(0, sBase.LastIndexOf('/') + 1) + sRelative;

            // The path starts after "scheme://authority"; the fragment is kept apart.
            int nPathStart = 0;
            int nSchemeEnd = sJoined.IndexOf("://", StringComparison.Ordinal);
            if (nSchemeEnd >= 0)
            {
                nPathStart = sJoined.IndexOf('/', nSchemeEnd + 3);
                if (nPathStart < 0)
                {
                    return sJoined;
                }
            }
            string sFragment = string.Empty;
            nHash = sJoined.IndexOf('#');
            if (nHash >= 0)
            {
                sFragment = sJoined.Substring(nHash);
                sJoined = sJoined.Substring(0, nHash);
            }

            string[] aSegments = sJoined.Substring(nPathStart).Split('/');
            var result = new global::System.Collections.Generic.List<string>();
            for (int i = 0; i < aSegments.Length; i++)
            {
                bool bLast = i == aSegments.Length - 1;
                if (aSegments[i] == ".")
                {
                    if (bLast)
                    {
                        result.Add(string.Empty);
                    }
                }
                else if (aSegments[i] == "..")
                {
                    string sPrevious = result.Count > 0 ? result[result.Count - 1] : "..";
                    if (sPrevious.Length > 0 && sPrevious != "..")
                    {
                        result.RemoveAt(result.Count - 1);
                    }
                    else
                    {
                        result.Add("..");
                    }
                    if (bLast)
                    {
                        result.Add(string.Empty);
                    }
                }
                else
                {
                    result.Add(aSegments[i]);
                }
            }
            return sJoined.Substring(0, nPathStart) + string.Join("/", result) + sFragment;
        }
    }
}
