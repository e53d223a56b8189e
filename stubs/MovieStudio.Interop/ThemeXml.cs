// Stand-in for the engine's theme model (working): finds the theme folders and reads their theme.xml files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;

namespace MovieStudio.Interop.ThemeXml
{
    /// <summary>The themes found under the scanned folders: every subfolder holding a theme.xml, in name order.</summary>
    public class ThemeManager : IEnumerable<ThemeXml>
    {
        private readonly List<ThemeXml> m_aThemes = new List<ThemeXml>();

        /// <summary>Adds the themes found under folder; a missing folder adds none.</summary>
        public void ScanPath(Peru.Uri folder)
        {
            string sFolder = Peru.Pathes.UriToNativePath(folder);
            if (!Directory.Exists(sFolder))
            {
                return;
            }
            string[] aDirs = Directory.GetDirectories(sFolder);
            Array.Sort(aDirs, StringComparer.OrdinalIgnoreCase);
            foreach (string sDir in aDirs)
            {
                string sXml = Path.Combine(sDir, "theme.xml");
                if (File.Exists(sXml))
                {
                    m_aThemes.Add(new ThemeXml(Peru.Pathes.NativePathToUri(sXml)));
                }
            }
        }

        public int ThemeCount
        {
            get { return m_aThemes.Count; }
        }

        public ThemeXml GetTheme(int nIndex)
        {
            return m_aThemes[nIndex];
        }

        public IEnumerator<ThemeXml> GetEnumerator()
        {
            return m_aThemes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// One theme.xml:
    /// &lt;theme textid="..." name="..."&gt; with &lt;item type="BACKGROUND|SUBTITLE|MUSIC"
    /// position="MAINTITLE|themepos_back" (optional) duration="seconds" name="..."&gt; children, each
    /// holding &lt;text font="Arial" size="48" color="#AARRGGBB"/&gt; and &lt;sound src="relative path"/&gt;
    /// layers. Item n is addressed as "&lt;theme.xml URI&gt;#n" and previewed by "n.png" beside it.
    /// </summary>
    public class ThemeXml : IEnumerable<ThemeItem>
    {
        private readonly string m_sUri;
        private readonly List<ThemeItem> m_aItems = new List<ThemeItem>();

        /// <summary>Reads the file; a fragment ("#2") in the URI is ignored. Throws if the file cannot be read.</summary>
        public ThemeXml(Peru.Uri themeXmlUri)
        {
            m_sUri = WithoutFragment(themeXmlUri);
            XElement root = XElement.Load(Peru.Pathes.UriToNativePath(themeXmlUri));
            TextID = (string)root.Attribute("textid");
            DefaultText = (string)root.Attribute("name");
            foreach (XElement item in root.Elements("item"))
            {
                m_aItems.Add(new ThemeItem(m_sUri + "#" + m_aItems.Count, item));
            }
        }

        /// <summary>The language id of the theme's name.</summary>
        public string TextID { get; private set; }

        /// <summary>The theme's name in the file.</summary>
        public string DefaultText { get; private set; }

        /// <summary>The name to show; the file holds one name, so this is DefaultText.</summary>
        public string LocalizedName
        {
            get { return DefaultText; }
        }

        /// <summary>The theme.xml file (a new instance on every call).</summary>
        public Peru.Uri ThemeURI
        {
            get { return new Peru.Uri(m_sUri); }
        }

        public int ThemeItemCount
        {
            get { return m_aItems.Count; }
        }

        public ThemeItem GetThemeItem(int nIndex)
        {
            return m_aItems[nIndex];
        }

        public IEnumerator<ThemeItem> GetEnumerator()
        {
            return m_aItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static string WithoutFragment(Peru.Uri uri)
        {
            string s = uri.ToString();
            int nHash = s.IndexOf('#');
            return nHash < 0 ? s : s.Substring(0, nHash);
        }
    }

    /// <summary>One item of a theme; enumerates its text layers, sound layers are listed apart.</summary>
    public class ThemeItem : IEnumerable<ThemeLayer>
    {
        public enum ThemeTypeEnum
        {
            BACKGROUND,
            SUBTITLE,
            MUSIC
        }

        /// <summary>Where a background prefers to be dropped: at the cursor, before the clip (main title) or after it.</summary>
        public enum ThemePositionEnum
        {
            themepos_default,
            MAINTITLE,
            themepos_back
        }

        private readonly string m_sUri;
        private readonly List<ThemeLayer> m_aLayers = new List<ThemeLayer>();
        private readonly List<ThemeSoundLayer> m_aSoundLayers = new List<ThemeSoundLayer>();

        internal ThemeItem(string sUri, XElement e)
        {
            m_sUri = sUri;
            ThemeType = (ThemeTypeEnum)Enum.Parse(typeof(ThemeTypeEnum), (string)e.Attribute("type"));
            string sPosition = (string)e.Attribute("position");
            ThemePosition = sPosition == null
                ? ThemePositionEnum.themepos_default
                : (ThemePositionEnum)Enum.Parse(typeof(ThemePositionEnum), sPosition);
            DefaultDuration = (double)e.Attribute("duration");
            LocalizedName = (string)e.Attribute("name");
            foreach (XElement text in e.Elements("text"))
            {
                m_aLayers.Add(new ThemeTextLayer((string)text.Attribute("font"), (int)text.Attribute("size"),
                                                 (Color)ColorConverter.ConvertFromString((string)text.Attribute("color"))));
            }
            foreach (XElement sound in e.Elements("sound"))
            {
                m_aSoundLayers.Add(new ThemeSoundLayer((string)sound.Attribute("src")));
            }
        }

        public ThemeTypeEnum ThemeType { get; private set; }

        public ThemePositionEnum ThemePosition { get; private set; }

        /// <summary>Seconds.</summary>
        public double DefaultDuration { get; private set; }

        public string LocalizedName { get; private set; }

        /// <summary>"&lt;theme.xml URI&gt;#&lt;index&gt;" (a new instance on every call, callers change it in place).</summary>
        public Peru.Uri ThemeItemURI
        {
            get { return new Peru.Uri(m_sUri); }
        }

        public int ThemeLayerCount
        {
            get { return m_aLayers.Count; }
        }

        public ThemeLayer GetThemeLayer(int nIndex)
        {
            return m_aLayers[nIndex];
        }

        public int SoundLayerCount
        {
            get { return m_aSoundLayers.Count; }
        }

        public ThemeSoundLayer GetThemeSoundLayer(int nIndex)
        {
            return m_aSoundLayers[nIndex];
        }

        public IEnumerator<ThemeLayer> GetEnumerator()
        {
            return m_aLayers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class ThemeLayer
    {
    }

    /// <summary>The font a themed text is drawn in.</summary>
    public class ThemeTextLayer : ThemeLayer
    {
        internal ThemeTextLayer(string sFontName, int nFontSize, Color fontColor)
        {
            FontName = sFontName;
            FontSize = nFontSize;
            FontColor = fontColor;
        }

        public string FontName { get; private set; }

        public int FontSize { get; private set; }

        public Color FontColor { get; private set; }
    }

    /// <summary>The sound of a music item.</summary>
    public class ThemeSoundLayer : ThemeLayer
    {
        private readonly string m_sAudioSourceUri;

        internal ThemeSoundLayer(string sAudioSourceUri)
        {
            m_sAudioSourceUri = sAudioSourceUri;
        }

        /// <summary>Relative to the item's ThemeItemURI (a new instance on every call).</summary>
        public Peru.Uri AudioSourceUri
        {
            get { return new Peru.Uri(m_sAudioSourceUri); }
        }
    }
}
