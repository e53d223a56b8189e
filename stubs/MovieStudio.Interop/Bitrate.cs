// Stand-in for the engine's bitrate calculation (working): bitrate, resolution and file size from duration, profile and quality.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace MovieStudio.Interop.Video
{
    using MovieStudio.Interop.Profile;

    /// <summary>
    /// Sizes and bitrates for one movie length and frame rate. The video bitrate runs from the
    /// aspect's lowest quality to its highest, scaled by frames per second / 25; the file size is
    /// (video + audio bitrate) x duration, in MB of 1,048,576 bytes.
    /// </summary>
    public class BitrateCalculator
    {
        private const double BytesPerMB = 1048576;

        private readonly double m_fDuration;
        private readonly double m_fFrameScale;

        /// <summary>fDuration in seconds; the frame rate is a time base: nFrameRateNum / nFrameRateDen seconds per frame.</summary>
        public BitrateCalculator(VideoAspect aspect, Audio audio, double fDuration, int nFrameRateNum, int nFrameRateDen)
        {
            m_fDuration = fDuration;
            m_fFrameScale = (double)nFrameRateDen / nFrameRateNum / 25.0;
            MinSize = SizeMB(aspect.MinBitrate * m_fFrameScale, audio.Bitrate);
            MaxSize = SizeMB(aspect.MaxBitrate * m_fFrameScale, audio.Bitrate);
        }

        /// <summary>The file size in MB at the lowest quality.</summary>
        public double MinSize { get; private set; }

        /// <summary>The file size in MB at the highest quality.</summary>
        public double MaxSize { get; private set; }

        /// <summary>
        /// The video bitrate that fills fSizeMB (kept within the aspect's range), the largest
        /// resolution that bitrate reaches, and the quality 0..1 it means within the range. A movie
        /// without length gets the highest quality.
        /// </summary>
        public BitrateCalculatorResult GetResultForSize(double fSizeMB, VideoAspect aspect, Audio audio)
        {
            double fMin = aspect.MinBitrate * m_fFrameScale;
            double fMax = aspect.MaxBitrate * m_fFrameScale;
            double fVideo = fMax;
            if (m_fDuration > 0)
            {
                fVideo = fSizeMB * BytesPerMB * 8 / 1000 / m_fDuration - audio.Bitrate;
                fVideo = Math.Max(fMin, Math.Min(fMax, fVideo));
            }
            double fQuality = fMax > fMin ? (fVideo - fMin) / (fMax - fMin) : 1.0;

            VideoQuality resolution = null;
            foreach (VideoQuality quality in aspect)
            {
                if (resolution == null || quality.Bitrate * m_fFrameScale <= fVideo)
                {
                    resolution = quality;
                }
            }
            return new BitrateCalculatorResult(fQuality, fVideo, audio.Bitrate, resolution.Width, resolution.Height);
        }

        private double SizeMB(double fVideoBitrate, double fAudioBitrate)
        {
            return (fVideoBitrate + fAudioBitrate) * 1000 / 8 * m_fDuration / BytesPerMB;
        }
    }

    /// <summary>What to encode with: bitrates in kbit/s, the resolution, and Quality 0..1.</summary>
    public class BitrateCalculatorResult
    {
        internal BitrateCalculatorResult(double fQuality, double fVideoBitrate, double fAudioBitrate, int nWidth, int nHeight)
        {
            Quality = fQuality;
            VideoBitrate = fVideoBitrate;
            AudioBitrate = fAudioBitrate;
            Width = nWidth;
            Height = nHeight;
        }

        public double Quality { get; private set; }

        public double VideoBitrate { get; private set; }

        public double AudioBitrate { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}x{1}, video {2:0} kbit/s, audio {3:0} kbit/s, quality {4:0.00}",
                                 Width, Height, VideoBitrate, AudioBitrate, Quality);
        }
    }

    /// <summary>The resolutions a profile offers for one aspect ratio, from lowest to highest bitrate.</summary>
    public class VideoAspect : IEnumerable<VideoQuality>
    {
        private readonly List<VideoQuality> m_aQualities = new List<VideoQuality>();

        internal VideoAspect(XElement e)
        {
            foreach (XElement quality in e.Elements("quality"))
            {
                m_aQualities.Add(new VideoQuality((int)quality.Attribute("width"), (int)quality.Attribute("height"),
                                                  (double)quality.Attribute("bitrate")));
            }
            m_aQualities.Sort((a, b) => a.Bitrate.CompareTo(b.Bitrate));
        }

        internal double MinBitrate
        {
            get { return m_aQualities[0].Bitrate; }
        }

        internal double MaxBitrate
        {
            get { return m_aQualities[m_aQualities.Count - 1].Bitrate; }
        }

        public IEnumerator<VideoQuality> GetEnumerator()
        {
            return m_aQualities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A resolution and the video bitrate (kbit/s at 25 frames per second) it is encoded with.</summary>
    public class VideoQuality
    {
        internal VideoQuality(int nWidth, int nHeight, double fBitrate)
        {
            Width = nWidth;
            Height = nHeight;
            Bitrate = fBitrate;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        internal double Bitrate { get; private set; }
    }
}
