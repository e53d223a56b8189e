// Stand-in for the engine's timeline item data (working): the item kinds, their effects and value types, with copy, compare and the XML form the project file stores.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;
using System.Xml.Linq;

namespace MovieStudio.Interop.ItemData
{
    /// <summary>
    /// A timeline item: where it sits (StartTime, seconds), how long it lasts (Duration, seconds),
    /// its source (URI) and a process-wide id that overlays reference. Every property is written
    /// to and read from an &lt;item&gt; element, which also serves Clone and Compare.
    /// </summary>
    public abstract class ItemData
    {
        private static readonly object s_idLock = new object();
        private static long s_nLastUniqueId;

        private double m_fStartTime;
        private double m_fDuration;
        private Peru.Uri m_uri;

        protected ItemData()
        {
            lock (s_idLock)
            {
                UniqueId = ++s_nLastUniqueId;
            }
        }

        /// <summary>Assigned on creation (1, 2, 3, ...); a loaded project keeps its stored ids.</summary>
        public long UniqueId { get; private set; }

        public double StartTime
        {
            get { return m_fStartTime; }
            set { m_fStartTime = value; OnPropertyChanged("StartTime"); }
        }

        public double Duration
        {
            get { return m_fDuration; }
            set { m_fDuration = value; OnPropertyChanged("Duration"); }
        }

        /// <summary>
        /// The media file; for theme items "&lt;theme xml&gt;#&lt;index&gt;" relative to the theme folder;
        /// for transitions the effect. Text items have none.
        /// </summary>
        public Peru.Uri URI
        {
            get { return m_uri; }
            set { m_uri = value; OnPropertyChanged("URI"); }
        }

        /// <summary>
        /// A copy with all properties and effects. true gives a new item with its own UniqueId
        /// (e.g. the two halves of a split); false gives a snapshot of this item, same UniqueId.
        /// </summary>
        public ItemData Clone(bool bDeep)
        {
            ItemData copy = (ItemData)Activator.CreateInstance(GetType());
            copy.ReadFrom(ToXml());
            if (!bDeep)
            {
                copy.UniqueId = UniqueId;
            }
            return copy;
        }

        /// <summary>0 when both are the same item with the same properties, otherwise 1.</summary>
        public int Compare(ItemData other)
        {
            return other != null && XNode.DeepEquals(ToXml(), other.ToXml()) ? 0 : 1;
        }

        /// <summary>The longest the item can be stretched to: the source length for clips, unlimited otherwise.</summary>
        public virtual double GetMaximumAllowedDuration()
        {
            return double.MaxValue;
        }

        protected virtual void OnPropertyChanged(string sName)
        {
        }

        /// <summary>The item as &lt;item type="VideoItemData" id="3" ...&gt;.</summary>
        internal XElement ToXml()
        {
            XElement e = new XElement("item", new XAttribute("type", GetType().Name), new XAttribute("id", UniqueId));
            WriteTo(e);
            return e;
        }

        /// <summary>Builds an item from its element, keeping the stored id; later new items get higher ids.</summary>
        internal static ItemData FromXml(XElement e)
        {
            ItemData item = Create((string)e.Attribute("type"));
            item.ReadFrom(e);
            item.UniqueId = (long)e.Attribute("id");
            lock (s_idLock)
            {
                s_nLastUniqueId = Math.Max(s_nLastUniqueId, item.UniqueId);
            }
            return item;
        }

        private static ItemData Create(string sType)
        {
            switch (sType)
            {
                case "VideoItemData": return new VideoItemData();
                case "AudioItemData": return new AudioItemData();
                case "PictureItemData": return new PictureItemData();
                case "TransitionItemData": return new TransitionItemData();
                case "TextItemData": return new TextItemData();
                case "ThemeItemDataBackground": return new ThemeItemDataBackground();
                case "ThemeItemDataBackgroundWithText": return new ThemeItemDataBackgroundWithText();
                case "ThemeItemDataSubtitle": return new ThemeItemDataSubtitle();
                case "ThemeItemDataSubtitleWithText": return new ThemeItemDataSubtitleWithText();
                case "ThemeItemDataMusic": return new ThemeItemDataMusic();
                default: throw new FormatException("unknown item type " + sType);
            }
        }

        internal virtual void WriteTo(XElement e)
        {
            e.SetAttributeValue("start", m_fStartTime);
            e.SetAttributeValue("duration", m_fDuration);
            if (m_uri != null)
            {
                e.SetAttributeValue("uri", m_uri.ToString());
            }
        }

        internal virtual void ReadFrom(XElement e)
        {
            m_fStartTime = (double)e.Attribute("start");
            m_fDuration = (double)e.Attribute("duration");
            string sUri = (string)e.Attribute("uri");
            m_uri = sUri == null ? null : new Peru.Uri(sUri);
        }
    }

    /// <summary>A video clip: source file, in-point in the source (VideoStartTime), a filter effect and audio effects.</summary>
    public class VideoItemData : ItemData
    {
        private readonly List<AudioEffect> m_aAudioEffects = new List<AudioEffect>();

        /// <summary>The whole clip: in-point 0, as long as the source.</summary>
        public void Init(Peru.Uri file, double fSourceDuration)
        {
            URI = file;
            VideoSourceDuration = fSourceDuration;
            VideoStartTime = 0;
            Duration = fSourceDuration;
        }

        public double VideoStartTime { get; set; }

        public double VideoSourceDuration { get; private set; }

        /// <summary>The filter effect, relative to the effect folder ("sepia/effect.xml"); null for none.</summary>
        public Peru.Uri VideoEffectUri { get; set; }

        public int AudioEffectCount
        {
            get { return m_aAudioEffects.Count; }
        }

        public AudioEffect GetAudioEffect(int nIndex)
        {
            return m_aAudioEffects[nIndex];
        }

        public void RemoveAudioEffect(int nIndex)
        {
            m_aAudioEffects.RemoveAt(nIndex);
        }

        public void AddAudioEffect(AudioEffect effect)
        {
            m_aAudioEffects.Add(effect);
        }

        public override double GetMaximumAllowedDuration()
        {
            return VideoSourceDuration;
        }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            e.SetAttributeValue("videostart", VideoStartTime);
            e.SetAttributeValue("sourceduration", VideoSourceDuration);
            if (VideoEffectUri != null)
            {
                e.SetAttributeValue("videoeffect", VideoEffectUri.ToString());
            }
            foreach (AudioEffect effect in m_aAudioEffects)
            {
                e.Add(effect.ToXml());
            }
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            VideoStartTime = (double)e.Attribute("videostart");
            VideoSourceDuration = (double)e.Attribute("sourceduration");
            string sEffect = (string)e.Attribute("videoeffect");
            VideoEffectUri = sEffect == null ? null : new Peru.Uri(sEffect);
            m_aAudioEffects.Clear();
            foreach (XElement effect in e.Elements())
            {
                m_aAudioEffects.Add(AudioEffect.FromXml(effect));
            }
        }
    }

    /// <summary>A music clip.</summary>
    public class AudioItemData : ItemData
    {
        private double m_fSourceDuration;

        public void Init(Peru.Uri file, double fDuration)
        {
            URI = file;
            m_fSourceDuration = fDuration;
            Duration = fDuration;
        }

        public override double GetMaximumAllowedDuration()
        {
            return m_fSourceDuration;
        }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            e.SetAttributeValue("sourceduration", m_fSourceDuration);
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            m_fSourceDuration = (double)e.Attribute("sourceduration");
        }
    }

    /// <summary>A still image; reports changes of StartTime, Duration and URI.</summary>
    public class PictureItemData : ItemData, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(string sName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(sName));
            }
        }
    }

    /// <summary>A transition between two clips; URI names the effect.</summary>
    public class TransitionItemData : ItemData
    {
    }

    /// <summary>An overlay tied to another item's UniqueId; -1 means none.</summary>
    public interface IReferenceItemData
    {
        long ReferenceId { get; set; }
    }

    public abstract class ReferenceItemData : ItemData, IReferenceItemData
    {
        protected ReferenceItemData()
        {
            ReferenceId = -1;
        }

        public long ReferenceId { get; set; }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            e.SetAttributeValue("reference", ReferenceId);
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            ReferenceId = (long)e.Attribute("reference");
        }
    }

    /// <summary>A free text overlay. TargetRect is relative to the frame (0..1), FontColor components are 0..1.</summary>
    public class TextItemData : ReferenceItemData
    {
        public enum FontEffect
        {
            none,
            fade,
            ev_shadow
        }

        public TextItemData()
        {
            Text = string.Empty;
            FontFamily = "Arial";
        }

        public string Text { get; set; }

        public string FontFamily { get; set; }

        public int FontSize { get; set; }

        /// <summary>Style flags as the text editor sets them.</summary>
        public int FontStyles { get; set; }

        public MovieStudioColor FontColor { get; set; }

        public MovieStudioAlign ContentAlign { get; set; }

        public MovieStudioRect TargetRect { get; set; }

        public FontEffect Effect { get; set; }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            e.SetAttributeValue("text", Text);
            e.SetAttributeValue("font", FontFamily);
            e.SetAttributeValue("size", FontSize);
            e.SetAttributeValue("styles", FontStyles);
            e.SetAttributeValue("effect", Effect.ToString());
            MovieStudioColor c = FontColor;
            e.Add(new XElement("color", new XAttribute("a", c.a), new XAttribute("r", c.r), new XAttribute("g", c.g), new XAttribute("b", c.b)));
            MovieStudioAlign align = ContentAlign;
            e.Add(new XElement("align", new XAttribute("v", align.vAlign), new XAttribute("h", align.hAlign)));
            MovieStudioRect rect = TargetRect;
            e.Add(new XElement("rect", new XAttribute("x", rect.x), new XAttribute("y", rect.y), new XAttribute("w", rect.w), new XAttribute("h", rect.h)));
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            Text = (string)e.Attribute("text");
            FontFamily = (string)e.Attribute("font");
            FontSize = (int)e.Attribute("size");
            FontStyles = (int)e.Attribute("styles");
            Effect = (FontEffect)Enum.Parse(typeof(FontEffect), (string)e.Attribute("effect"));
            XElement c = e.Element("color");
            FontColor = new MovieStudioColor((double)c.Attribute("a"), (double)c.Attribute("r"), (double)c.Attribute("g"), (double)c.Attribute("b"));
            XElement align = e.Element("align");
            ContentAlign = new MovieStudioAlign((double)align.Attribute("v"), (double)align.Attribute("h"));
            XElement rect = e.Element("rect");
            TargetRect = new MovieStudioRect((double)rect.Attribute("x"), (double)rect.Attribute("y"), (double)rect.Attribute("w"), (double)rect.Attribute("h"));
        }
    }

    /// <summary>An item taken from a theme; URI is "&lt;theme xml&gt;#&lt;item index&gt;".</summary>
    public abstract class ThemeItemData : ReferenceItemData
    {
    }

    public class ThemeItemDataBackground : ThemeItemData
    {
    }

    /// <summary>A theme background with an editable text in the theme's font.</summary>
    public class ThemeItemDataBackgroundWithText : ThemeItemDataBackground, IThemeText
    {
        public ThemeItemDataBackgroundWithText()
        {
            Text = string.Empty;
            FontName = string.Empty;
        }

        public string Text { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public Color FontColor { get; set; }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            ThemeText.Write(e, this);
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            ThemeText.Read(e, this);
        }
    }

    public class ThemeItemDataSubtitle : ThemeItemData
    {
    }

    /// <summary>A theme subtitle with an editable text in the theme's font.</summary>
    public class ThemeItemDataSubtitleWithText : ThemeItemDataSubtitle, IThemeText
    {
        public ThemeItemDataSubtitleWithText()
        {
            Text = string.Empty;
            FontName = string.Empty;
        }

        public string Text { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public Color FontColor { get; set; }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            ThemeText.Write(e, this);
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            ThemeText.Read(e, this);
        }
    }

    /// <summary>A theme's music; AudioSourceDuration is the length of its sound.</summary>
    public class ThemeItemDataMusic : ThemeItemData
    {
        public double AudioSourceDuration { get; set; }

        public override double GetMaximumAllowedDuration()
        {
            return AudioSourceDuration;
        }

        internal override void WriteTo(XElement e)
        {
            base.WriteTo(e);
            e.SetAttributeValue("sourceduration", AudioSourceDuration);
        }

        internal override void ReadFrom(XElement e)
        {
            base.ReadFrom(e);
            AudioSourceDuration = (double)e.Attribute("sourceduration");
        }
    }

    /// <summary>The editable text of the two themed text items, which have different bases.</summary>
    internal interface IThemeText
    {
        string Text { get; set; }
        string FontName { get; set; }
        int FontSize { get; set; }
        Color FontColor { get; set; }
    }

    /// <summary>Reads and writes the text attributes both themed-text items store; the colour as "#AARRGGBB".</summary>
    internal static class ThemeText
    {
        public static void Write(XElement e, IThemeText item)
        {
            e.SetAttributeValue("text", item.Text);
            e.SetAttributeValue("font", item.FontName);
            e.SetAttributeValue("size", item.FontSize);
            e.SetAttributeValue("color", item.FontColor.ToString(CultureInfo.InvariantCulture));
        }

        public static void Read(XElement e, IThemeText item)
        {
            item.Text = (string)e.Attribute("text");
            item.FontName = (string)e.Attribute("font");
            item.FontSize = (int)e.Attribute("size");
            item.FontColor = (Color)ColorConverter.ConvertFromString((string)e.Attribute("color"));
        }
    }

    /// <summary>Text alignment in the target box: 0 = top/left, 0.5 = centre, 1 = bottom/right.</summary>
    public struct MovieStudioAlign
    {
        public double vAlign;
        public double hAlign;

        public MovieStudioAlign(double fVAlign, double fHAlign)
        {
            vAlign = fVAlign;
            hAlign = fHAlign;
        }
    }

    /// <summary>A colour with components 0..1.</summary>
    public struct MovieStudioColor
    {
        public double a;
        public double r;
        public double g;
        public double b;

        public MovieStudioColor(double fA, double fR, double fG, double fB)
        {
            a = fA;
            r = fR;
            g = fG;
            b = fB;
        }
    }

    /// <summary>A box: relative (0..1) in a text item's TargetRect, pixels from Utils.GetTextBoundingBox.</summary>
    public struct MovieStudioRect
    {
        public double x;
        public double y;
        public double w;
        public double h;

        public MovieStudioRect(double fX, double fY, double fW, double fH)
        {
            x = fX;
            y = fY;
            w = fW;
            h = fH;
        }
    }

    /// <summary>An effect on a video item's sound.</summary>
    public abstract class AudioEffect
    {
        internal abstract XElement ToXml();

        internal static AudioEffect FromXml(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "fade":
                    return new AudioFadeEffect
                    {
                        StartTime = (double)e.Attribute("start"),
                        Duration = (double)e.Attribute("duration"),
                        FromVolume = (double)e.Attribute("from"),
                        ToVolume = (double)e.Attribute("to")
                    };
                case "normalize":
                    return new AudioNormalizeEffect { VolumeFactor = (double)e.Attribute("factor") };
                case "equalizer":
                    return new AudioEqualizerEffect
                    {
                        Preset = (AudioEqualizerEffect.PresetEnum)Enum.Parse(typeof(AudioEqualizerEffect.PresetEnum), (string)e.Attribute("preset"))
                    };
                default:
                    throw new FormatException("unknown audio effect " + e.Name);
            }
        }
    }

    /// <summary>Volume goes from FromVolume to ToVolume (1 = unchanged) over Duration seconds from StartTime, relative to the item.</summary>
    public class AudioFadeEffect : AudioEffect
    {
        public double StartTime { get; set; }

        public double Duration { get; set; }

        public double FromVolume { get; set; }

        public double ToVolume { get; set; }

        internal override XElement ToXml()
        {
            return new XElement("fade", new XAttribute("start", StartTime), new XAttribute("duration", Duration),
                                new XAttribute("from", FromVolume), new XAttribute("to", ToVolume));
        }
    }

    /// <summary>The volume factor the normalizer found for the item.</summary>
    public class AudioNormalizeEffect : AudioEffect
    {
        public double VolumeFactor { get; set; }

        internal override XElement ToXml()
        {
            return new XElement("normalize", new XAttribute("factor", VolumeFactor));
        }
    }

    public class AudioEqualizerEffect : AudioEffect
    {
        public enum PresetEnum
        {
            none,
            increasebass,
            decreasebass,
            increaseheights,
            decreaseheights,
            loudness,
            acousting,
            dance,
            electronic,
            singing,
            hall,
            hiphop,
            jazz,
            classic,
            latin,
            pop,
            rnb,
            rock,
            voice
        }

        public PresetEnum Preset { get; set; }

        internal override XElement ToXml()
        {
            return new XElement("equalizer", new XAttribute("preset", Preset.ToString()));
        }
    }

    /// <summary>The simple colour effects of a clip.</summary>
    public enum SimpleVideoEffect
    {
        None,
        GreyScale,
        Sepia,
        Inverse,
        OldMovie
    }
}
