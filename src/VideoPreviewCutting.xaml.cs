/*
 * Shows a video in one of two views: still frames decoded by a VideoImageExtractor into an image
 * container, or playback in a native preview hosted inside VideoContainer. EnableViews switches
 * between them by visibility. Init replaces the host, opens a new extractor and shows the frame at
 * time 0; frame stepping and seeking show stills, while Play and PlayVideoItemDatas switch to the
 * hosted playback. Deinit closes the extractor, and unloading the control disposes the host.
 */
using System;
using System.Windows.Controls;
using Peru;
using MovieStudio.Classes;
using MovieStudio.Interop.VideoPreview;
using MovieStudio.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using MovieStudio.Interop.Video;
using MovieStudio.Interop.ItemData;
using System.Collections.Generic;
using Uri = Peru.Uri;

namespace MovieStudio
{
    public partial class VideoPreviewCutting : UserControl
    {
        /// <summary>
        /// Null before Init, after Deinit and after Init with a null Uri; the stepping and seeking
        /// methods return early then.
        /// </summary>
        private VideoImageExtractor m_ImageExtractor = null;

        public VideoPreviewCutting()
        {
            InitializeComponent();

            this.Unloaded += new System.Windows.RoutedEventHandler(VideoPreviewCutting_Unloaded);
        }

        /// <summary>
        /// The hosted native preview is disposed when the control is unloaded.
        /// </summary>
        private void VideoPreviewCutting_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (VideoContainer != null && VideoContainer.Content != null)
            {
                VideoPreviewHwndhost hwndHost = VideoContainer.Content as VideoPreviewHwndhost;
                if (hwndHost != null)
                {
                    hwndHost.DisposeInstance();
                }
            }
        }

        public void Init(Uri VideoUri, Uri SkinPathUri, Uri EffectBaseUri)
        {
            // Deinit erst aufrufen, sonst wird Preview abgeschossen
            Deinit();

            // A null Uri leaves the extractor closed but keeps any existing host.
            if (VideoUri == null)
            {
                return;
            }

            // The host of an earlier Init is released before it is replaced.
            VideoPreviewHwndhost oldHost = VideoContainer.Content as VideoPreviewHwndhost;
            if (oldHost != null)
            {
                oldHost.DisposeInstance();
            }

            VideoContainer.Content = new VideoPreviewHwndhost(SkinPathUri, EffectBaseUri);
            VideoContainer.Visibility = System.Windows.Visibility.Visible;
            ImageContainerGrid.Visibility = System.Windows.Visibility.Hidden;

            // The extractor is opened lazily by SkipToTime, which also displays the first frame.
            m_ImageExtractor = new VideoImageExtractor(VideoUri);

            this.SkipToTime(0.0);

            double fPixelAspectRatio = m_ImageExtractor.PixelAspectWidthFactor;
            // Non-square pixels are stretched horizontally: a factor of 1.333 widens the image by
            // that much, while 1.05 is within 0.1 of 1 and uses no transform.
            if (Math.Abs(fPixelAspectRatio - 1.0) > 0.1)
            {
                ImageContainer.RenderTransform = new ScaleTransform(fPixelAspectRatio, 1.0);
            }
            else
            {
                ImageContainer.RenderTransform = System.Windows.Media.Transform.Identity;
            }
        }
        public void Deinit()
        {
            if (m_ImageExtractor != null)
            {
                m_ImageExtractor.Close();
            }
            m_ImageExtractor = null;
        }

        private VideoPreview Preview
        {
            get
            {
                // Null whenever VideoContainer holds no preview host, which the members below
                // check for.
                VideoPreviewHwndhost hwndHost = VideoContainer.Content as VideoPreviewHwndhost;
                if (hwndHost == null)
                {
                    return null;
                }
                return hwndHost.Preview;
            }
        }

        public double Volume
        {
            get { return Preview.Volume; }
            set { Preview.Volume = value; }
        }

        private void EnableViews(bool bShowVideo)
        {
            VideoContainer.Visibility = (bShowVideo) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            ImageContainerGrid.Visibility = (bShowVideo) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Switches to the still view even without an extractor, opens the extractor on first use
        /// and returns the time of the shown frame, or 0 when no frame comes back.
        /// </summary>
        public double SkipXFrames(int nFrameCount)
        {
            EnableViews(false);

            if (m_ImageExtractor == null)
            {
                return 0;
            }
            if (!m_ImageExtractor.IsOpened())
            {
                m_ImageExtractor.Open();
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

            double fTime = 0.0d;
            BitmapSource bitmapSource = m_ImageExtractor.SkipXFrames(nFrameCount, true, out fTime);
            if (bitmapSource != null)
            {
                this.ImageContainer.Source = bitmapSource;
                return fTime;
            }
            return 0.0d;
        }

        /// <summary>
        /// Returns the preview's GetTimeResult attribute (the play time in seconds), or 0 without a
        /// preview host.
        /// </summary>
        public double GetPlayTime()
        {
            if (this.Preview != null)
            {
                return Preview.QueryDoubleAttribute(VideoPreview.Attribute.GetTimeResult);
            }
            return 0;
        }

        public void SkipToTime(double fTime)
        {
            // Playback is stopped first so the still view is not replaced by a running video.
            Stop();
            EnableViews(false);

            if (m_ImageExtractor == null)
            {
                return;
            }

            if (!m_ImageExtractor.IsOpened())
            {
                m_ImageExtractor.Open();
            }

            // A time at or past the video's duration clears the image instead of decoding a frame.
            if (fTime < m_ImageExtractor.Duration)
            {
                m_ImageExtractor.SkipToTime(fTime);
                // The picture is disposed after its bitmap has been created.
                using (VideoPicture picture = m_ImageExtractor.getNextPicture(false))
                {
                    if (picture != null)
                    {
                        BitmapSource bitmapSource = picture.CreateBitmapSource();
                        this.ImageContainer.Source = bitmapSource;
                    }
                }
            }
            else
            {
                this.ImageContainer.Source = null;
            }
        }

        public void Stop()
        {
            if (this.Preview != null)
            {
                this.Preview.Stop();
            }
        }

        public void Pause()
        {
            if (this.Preview != null)
            {
                this.Preview.Pause();
            }
        }

        public bool IsStopped
        {
            get
            {
                // Without a host all three state properties return false, so none of them reports
                // a state.
                if (this.Preview == null)
                {
                    return false;
                }
                return this.Preview.QueryBoolAttribute(VideoPreview.Attribute.Stopped);
            }
        }
        public bool IsPaused
        {
            get
            {
                if (this.Preview == null)
                {
                    return false;
                }
                return this.Preview.QueryBoolAttribute(VideoPreview.Attribute.Paused);
            }
        }
        public bool IsPlaying
        {
            get
            {
                if (this.Preview == null)
                {
                    return false;
                }
                return this.Preview.QueryBoolAttribute(VideoPreview.Attribute.Playing);
            }
        }

        public void Play()
        {
            // The video view is shown even if no host exists to play.
            EnableViews(true);

            if (this.Preview != null)
            {
                this.Preview.Play();
            }
        }

        /**
         *     Schaltet das Vorschaufenster auf den Video-Modus
         */
        public void PlayVideoItemDatas(List<VideoItemData> items, double fTimeStamp)
        {
            EnableViews(true);

            if (this.Preview != null)
            {
                this.Preview.PlayItemDatas(items.ToArray());
                // A timestamp of 0 or less plays from the start without seeking.
                if (fTimeStamp > 0.0)
                {
                    this.Preview.SkipToTime(fTimeStamp);
                }
            }
        }
    }
}
