// Stand-in for the engine's output profiles (working): reads the output formats and their profiles from profile.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using VideoAspect = MovieStudio.Interop.Video.VideoAspect;

namespace MovieStudio.Interop.Profile
{
    /// <summary>
    /// The formats of profile.xml: &lt;mediaformats&gt; holding &lt;mediaformat textid type subtype&gt;,
    /// each with &lt;profile textid type extension&gt; entries made of a &lt;video codec&gt; (an
    /// &lt;aspect ratio="16:9"&gt; and an &lt;aspect ratio="4:3"&gt; listing &lt;quality width height
    /// bitrate&gt;) and an &lt;audio codec samplerate channels bitrate&gt;. Bitrates are kbit/s, video
    /// ones at 25 frames per second.
    /// </summary>
    public class MediaFormats : IEnumerable<MediaFormat>
    {
        private readonly List<MediaFormat> m_aFormats = new List<MediaFormat>();

        public MediaFormats(Peru.Uri profileXml)
        {
            XElement root = XElement.Load(Peru.Pathes.UriToNativePath(profileXml));
            foreach (XElement format in root.Elements("mediaformat"))
            {
                m_aFormats.Add(new MediaFormat(format));
            }
        }

        public IEnumerator<MediaFormat> GetEnumerator()
        {
            return m_aFormats.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>An output format (container and codecs) with its resolution profiles.</summary>
    public class MediaFormat : IEnumerable<Profile>
    {
        public enum MediaFormatTypeEnum
        {
            AVI,
            MPEG_1,
            MPEG_2,
            WMV
        }

        /// <summary>File: a video file; DVD and Bluray: a disc that is burnt.</summary>
        public enum MediaFormatSubTypeEnum
        {
            File,
            DVD,
            Bluray
        }

        private readonly List<Profile> m_aProfiles = new List<Profile>();

        internal MediaFormat(XElement e)
        {
            TextId = (string)e.Attribute("textid");
            MediaFormatType = (MediaFormatTypeEnum)Enum.Parse(typeof(MediaFormatTypeEnum), (string)e.Attribute("type"));
            MediaFormatSubType = (MediaFormatSubTypeEnum)Enum.Parse(typeof(MediaFormatSubTypeEnum), (string)e.Attribute("subtype"));
            foreach (XElement profile in e.Elements("profile"))
            {
                m_aProfiles.Add(new Profile(profile));
            }
        }

        public string TextId { get; private set; }

        public MediaFormatTypeEnum MediaFormatType { get; private set; }

        public MediaFormatSubTypeEnum MediaFormatSubType { get; private set; }

        public int ProfileCount
        {
            get { return m_aProfiles.Count; }
        }

        public Profile GetProfile(int nIndex)
        {
            return m_aProfiles[nIndex];
        }

        public IEnumerator<Profile> GetEnumerator()
        {
            return m_aProfiles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>One resolution class of a format. Extension is the file extension without its dot.</summary>
    public class Profile
    {
        public enum ProfileTypeEnum
        {
            SD,
            HD,
            SuperHD
        }

        internal Profile(XElement e)
        {
            TextId = (string)e.Attribute("textid");
            ProfileType = (ProfileTypeEnum)Enum.Parse(typeof(ProfileTypeEnum), (string)e.Attribute("type"));
            Extension = (string)e.Attribute("extension");
            Video = new Video(e.Element("video"));
            Audio = new Audio(e.Element("audio"));
            IsEnabled = true;
        }

        public string TextId { get; private set; }

        public string Extension { get; private set; }

        public ProfileTypeEnum ProfileType { get; private set; }

        /// <summary>Set by the output pages when the profile suits the project.</summary>
        public bool IsEnabled { get; set; }

        public Video Video { get; private set; }

        public Audio Audio { get; private set; }
    }

    /// <summary>The video settings of a profile: codec and the resolutions for each aspect.</summary>
    public class Video
    {
        internal Video(XElement e)
        {
            Codec = (string)e.Attribute("codec");
            foreach (XElement aspect in e.Elements("aspect"))
            {
                if ((string)aspect.Attribute("ratio") == "16:9")
                {
                    Aspect169 = new VideoAspect(aspect);
                }
                else
                {
                    Aspect43 = new VideoAspect(aspect);
                }
            }
        }

        public string Codec { get; private set; }

        public VideoAspect Aspect169 { get; private set; }

        public VideoAspect Aspect43 { get; private set; }

        public override string ToString()
        {
            return Codec;
        }
    }

    /// <summary>The audio settings of a profile; Bitrate in kbit/s.</summary>
    public class Audio
    {
        internal Audio(XElement e)
        {
            Codec = (string)e.Attribute("codec");
            SampleRate = (int)e.Attribute("samplerate");
            Channels = (int)e.Attribute("channels");
            Bitrate = (double)e.Attribute("bitrate");
        }

        public string Codec { get; private set; }

        public int SampleRate { get; private set; }

        public int Channels { get; private set; }

        public double Bitrate { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} Hz {2} ch {3} kbit/s", Codec, SampleRate, Channels, Bitrate);
        }
    }
}
