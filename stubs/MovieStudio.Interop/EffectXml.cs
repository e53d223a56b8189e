// Stand-in for the engine's effect model (working): finds the effect folders and reads their effect.xml files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace MovieStudio.Interop.EffectXml
{
    /// <summary>The filters and transitions found under the scanned folders: every subfolder holding an effect.xml, in name order.</summary>
    public class EffectManager
    {
        private readonly List<EffectXml> m_aFilters = new List<EffectXml>();
        private readonly List<EffectXml> m_aTransitions = new List<EffectXml>();

        public static EffectManager CreateInstance()
        {
            return new EffectManager();
        }

        /// <summary>Adds the effects found under folder; false if the folder does not exist.</summary>
        public bool ScanPath(Peru.Uri folder)
        {
            string sFolder = Peru.Pathes.UriToNativePath(folder);
            if (!Directory.Exists(sFolder))
            {
                return false;
            }
            string[] aDirs = Directory.GetDirectories(sFolder);
            Array.Sort(aDirs, StringComparer.OrdinalIgnoreCase);
            foreach (string sDir in aDirs)
            {
                if (File.Exists(Path.Combine(sDir, "effect.xml")))
                {
                    string sName = Path.GetFileName(sDir).Replace("%", "%25").Replace("#", "%23");
                    EffectXml effect = new EffectXml(folder, new Peru.Uri(sName + "/effect.xml"));
                    if (effect.GetEffectType == EffectXml.EffectType.et_Transition)
                    {
                        m_aTransitions.Add(effect);
                    }
                    else
                    {
                        m_aFilters.Add(effect);
                    }
                }
            }
            return true;
        }

        public int GetFilterCount()
        {
            return m_aFilters.Count;
        }

        public EffectXml GetFilter(int nIndex)
        {
            return m_aFilters[nIndex];
        }

        public int GetTransitionCount()
        {
            return m_aTransitions.Count;
        }

        public EffectXml GetTransition(int nIndex)
        {
            return m_aTransitions[nIndex];
        }
    }

    /// <summary>
    /// One effect.xml: &lt;effect type="et_Filter|et_Transition" textid="..." name="..."&gt; with
    /// &lt;icon size="96" src="relative path"/&gt; children.
    /// </summary>
    public class EffectXml
    {
        public enum EffectType
        {
            et_Filter,
            et_Transition
        }

        private readonly string m_sUri;
        private readonly string m_sRelativeUri;
        private readonly SortedList<int, string> m_aIcons = new SortedList<int, string>();
        private readonly string m_sTextId;
        private readonly string m_sDefaultText;

        internal EffectXml(Peru.Uri baseFolder, Peru.Uri relativeUri)
        {
            Peru.Uri uri = new Peru.Uri(baseFolder, relativeUri);
            m_sUri = uri.ToString();
            m_sRelativeUri = relativeUri.ToString();
            XElement root = XElement.Load(Peru.Pathes.UriToNativePath(uri));
            GetEffectType = (EffectType)Enum.Parse(typeof(EffectType), (string)root.Attribute("type"));
            m_sTextId = (string)root.Attribute("textid");
            m_sDefaultText = (string)root.Attribute("name");
            foreach (XElement icon in root.Elements("icon"))
            {
                m_aIcons[(int)icon.Attribute("size")] = (string)icon.Attribute("src");
            }
        }

        public EffectType GetEffectType { get; private set; }

        /// <summary>The effect.xml relative to the scanned folder, e.g. "sepia/effect.xml".</summary>
        public Peru.Uri GetEffectUriRelative()
        {
            return new Peru.Uri(m_sRelativeUri);
        }

        /// <summary>The smallest icon at least nSize pixels, else the largest; null if the effect has none.</summary>
        public Peru.Uri GetIconURIForSize(int nSize)
        {
            if (m_aIcons.Count == 0)
            {
                return null;
            }
            string sIcon = m_aIcons.Values[m_aIcons.Count - 1];
            for (int i = m_aIcons.Count - 1; i >= 0 && m_aIcons.Keys[i] >= nSize; i--)
            {
                sIcon = m_aIcons.Values[i];
            }
            return new Peru.Uri(new Peru.Uri(m_sUri), new Peru.Uri(sIcon));
        }

        public string GetTextID()
        {
            return m_sTextId;
        }

        public string GetDefaultText()
        {
            return m_sDefaultText;
        }
    }
}
