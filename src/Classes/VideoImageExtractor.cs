/*
 * Wraps a VideoSource for frame-by-frame access and remembers in m_fTime the time of the last
 * picture it returned. SkipXFrames and getNextPicture update that time, while SkipToTime compares
 * against it without changing it. SkipXFrames picks between decoding forward and seeking first,
 * based on how far the requested jump is.
 */
using System;
using Peru;
using System.Windows.Media.Imaging;
using MovieStudio.Interop.Video;
using System.Windows;
using System.Drawing.Imaging;
using System.Windows.Interop;
using Uri = Peru.Uri;

namespace MovieStudio.Classes
{
    class VideoImageExtractor
    {
        VideoSource m_VideoSource;
        /// <summary>
        /// Frame time of the last picture returned; stays 0 until a picture is read.
        /// </summary>
        double m_fTime;

        public VideoImageExtractor(Uri uri)
        {
            m_VideoSource = new VideoSource(uri);
            m_fTime = 0;
        }

        public double Duration
        {
            get { return m_VideoSource.Duration; }
        }

        public void Close()
        {
            m_VideoSource.Close();
        }

        /// <summary>
        /// Negative times and times within 0.00001 of the last returned frame are ignored, and
        /// m_fTime is not updated here.
        /// </summary>
        public void SkipToTime(double fTime)
        {
            if (fTime < 0)
            {
                return;
            }

            if (Math.Abs(m_fTime - fTime) < 0.00001)
            {
                return;
            }

            m_VideoSource.SkipToTime(fTime);
        }

        public double PixelAspectWidthFactor
        {
            get
            {
                // Computes (PixelAspectNum * Height) / (PixelAspectDen * Width); for a 1:1 aspect
                // at 720x576 this gives 576/720 = 0.8.
                return (double)(m_VideoSource.PixelAspectNum * m_VideoSource.Height) / (double)(m_VideoSource.PixelAspectDen * m_VideoSource.Width);
            }
        }

        /// <summary>
        /// The returned bitmap is the first decoded picture no more than half a frame before the
        /// target, or null if the stream ends first; fFrameTime then keeps the previous time.
        /// </summary>
        public BitmapSource SkipXFrames(int nFrameCount, bool preview, out double fFrameTime)
        {
            double fOneFrameTime = ((double)m_VideoSource.FrameRateNum) / ((double)m_VideoSource.FrameRateDen);
            double fHalfFrameTime = fOneFrameTime / 2d;

            // Example: a per-frame value of 0.04 with m_fTime 1.0 and nFrameCount 5 gives fSkip
            // 0.2 and target 1.2, so pictures before 1.18 are discarded.
            double fSkip = nFrameCount * fOneFrameTime;
            double fCalcTime = m_fTime + fSkip;

            // Zero and negative counts, and jumps of 30 or more, take the seek branch below.
            if (fSkip > 0 && fSkip < 30)
            {
                // no seeking (seeking can be expensive)
                VideoPicture pic = m_VideoSource.getNextPicture(preview);
                while (pic != null && fCalcTime - pic.FrameTime > fHalfFrameTime)
                {
                    pic.Dispose(); pic = null;
                    pic = m_VideoSource.getNextPicture(preview);
                }

                BitmapSource bitmap = null;
                if (pic != null)
                {
                    m_fTime = pic.FrameTime;
                    bitmap = pic.CreateBitmapSource();
                    pic.Dispose();
                }

                fFrameTime = m_fTime;
                return bitmap;
            }
            else
            {
                // seeking is necessary
                SkipToTime(fCalcTime - fOneFrameTime * 2d);

                VideoPicture pic = m_VideoSource.getNextPicture(preview);
                while (pic != null && fCalcTime - pic.FrameTime > fHalfFrameTime)
                {
                    pic.Dispose(); pic = null;
                    pic = m_VideoSource.getNextPicture(preview);
                }

                BitmapSource bitmap = null;
                if (pic != null)
                {
                    m_fTime = pic.FrameTime;
                    bitmap = pic.CreateBitmapSource();
                    pic.Dispose();
                }

                fFrameTime = m_fTime;
                return bitmap;
            }
        }

        public bool IsOpened()
        {
            return m_VideoSource.IsOpened;
        }

        public void Open()
        {
            m_VideoSource.Open();
        }

        public int Height
        {
            get { return m_VideoSource.Height; }
        }

        public int Width
        {
            get { return m_VideoSource.Width; }
        }

        /// <summary>
        /// Returns the picture without disposing it, so the caller must dispose it; m_fTime only
        /// changes when a picture is returned.
        /// </summary>
        public VideoPicture getNextPicture(bool preview)
        {
            VideoPicture pic = m_VideoSource.getNextPicture(preview);
            if (pic == null) return null;
            m_fTime = pic.FrameTime;
            return pic;
        }
    }
}
