/*
 * Fills a timeline video item's data context with preview frames at evenly spaced timestamps.
 * doWork first walks the range against the preview cache's short-term store, handing hits straight
 * to the data context and collecting misses; then it opens one VideoSource and, for each miss in
 * ascending order, seeks, decodes the next picture, caches the bitmap and hands it over. Aborted
 * can be set from another thread to stop at the next check, and errors are logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

using System.Windows.Media.Imaging;
using MovieStudio.Interop.Video;
using MovieStudio.Classes;

namespace MovieStudio.TimelineControls.Classes
{
    class VideoItemDataWorker : ItemPreviewResolverWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private VideoItemDataDataContext m_data;
        private double m_fStartTimestamp;
        private double m_fEndTimestamp;
        private double m_fDeltaTimestamp;

        /// <summary>
        /// An end of zero or less means the source's full duration. Timestamps run from start, in
        /// steps of delta, while below end: start 0, end 10, delta 2.5 gives 0, 2.5, 5, 7.5. Delta
        /// must be positive for the loop to advance.
        /// </summary>
        public VideoItemDataWorker(VideoItemDataDataContext data, double startTimestamp, double endTimestamp, double deltaTimestamp)
        {
            this.m_data = data;
            this.m_fStartTimestamp = startTimestamp;
            this.m_fEndTimestamp = endTimestamp;
            this.m_fDeltaTimestamp = deltaTimestamp;
            this.Aborted = false;
        }

        public void doWork()
        {
            if (this.Aborted)
            {
                return;
            }

            log.Debug("Fetching video preview images for " + this.m_data.VideoItemData.URI.ToString());

            try
            {
                // Overwrites the field, so a later doWork call keeps the resolved duration.
                if (m_fEndTimestamp <= 0)
                {
                    m_fEndTimestamp = m_data.VideoItemData.VideoSourceDuration;
                }

                List<double> timestamps = new List<double>();

                // check wether all items are cached
                for (double d = m_fStartTimestamp; d < m_fEndTimestamp; d += m_fDeltaTimestamp)
                {
                    BitmapSource result = VideoPreviewItemCache.Instance.GetShortTermCachedItem(m_data.VideoItemData.URI, d);
                    
                    if (result == null)
                    {
                        timestamps.Add(d);
                    }
                    else
                    {
                        m_data.PutTimestampedImage(d, result);
                    }

                    if (this.Aborted)
                    {
                        break;
                    }
                }

                // The source is opened only if at least one timestamp was not cached and the work
                // was not aborted.
                if (!this.Aborted && timestamps.Count > 0)
                {
                    using (VideoSource videoSource = new VideoSource(m_data.VideoItemData.URI))
                    {
                        if (!videoSource.IsOpened)
                        {                                            
                            videoSource.Open();
                        }

                        foreach (double timestamp in timestamps)
                        {
                            // Once a seek reaches end of file, the remaining timestamps get no
                            // image.
                            videoSource.SkipToTime(timestamp);

                            if (videoSource.IsEOF)
                            {
                                break;
                            }

                            if (this.Aborted)
                            {
                                break;
                            }

                            // The picture is disposed after conversion; if Aborted is set during
                            // decoding, the bitmap is neither cached nor handed over.
                            using (VideoPicture picture = videoSource.getNextPicture(true))
                            {
                                if (picture != null)
                                {
                                    BitmapSource bmp = picture.CreateBitmapSource();

                                    if (!this.Aborted)
                                    {
                                        VideoPreviewItemCache.Instance.CacheShortTermItem(m_data.VideoItemData.URI, bmp, timestamp);
                                        m_data.PutTimestampedImage(timestamp, bmp);
                                    }
                                }
                            }
                        }

                        videoSource.Close();
                    }
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        #region properties

        /// <summary>
        /// Checked before starting, after each cache lookup, before each decode and before storing
        /// each frame.
        /// </summary>
        public Boolean Aborted
        {
            get;
            set;
        }

        #endregion
    }
}
