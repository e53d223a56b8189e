/*
 * Encodes the project items into a temporary folder on a background thread, then burns that folder
 * to the selected drive, reporting progress and a final result. The constructor captures every
 * setting up front: the media size from disc capacity, PAL from the frame rate, and a fresh temp
 * folder. StartEncoder runs work on a new thread. AbortEncoder sets a volatile flag that both
 * encoder callbacks check, so they return false and stop the native work; it then joins the
 * thread. Encoding progress is scaled into 0 to 0.7 and burning into 0.7 to 1.0.
 * FinishedEncodingCallback receives true only when both encoding and burning succeed, and it fires
 * on the worker thread.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Adav;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Video;
using Adav2.Interop;
using MovieStudio.Adav.classes;
using System.Windows.Media.Imaging;
using MovieStudio.Output.Classes;
using Peru;

namespace MovieStudio.Classes
{
    class ProjectEncoderDVD : IProjectEncoder
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private Thread m_encoderThread;
        /// <summary>
        /// Volatile because AbortEncoder writes it on the calling thread while work and the encoder
        /// callbacks read it on the worker thread.
        /// </summary>
        private volatile bool m_bAbortEncoding;

        public event ProjectEncoder.FinishedEncodingCallbackEvent FinishedEncodingCallback;
        public event ProjectEncoder.EncodingProgress VideoEncoderCallback;

        private bool m_bIsPal;
        private bool m_bIs169;
        private bool m_bShouldBurn;
        private String m_sTitle;
        private List<ItemData> m_aItemData;
        private Drive m_selectedDrive;
        private VideoEncoder.DVDMediaSize m_mediaSize;
        private Peru.Uri m_TempTargetFolderURI;
        private ProjectEncoder.EncoderPhase m_Phase;
        private double m_fWriteSpeed;
        /// <summary>
        /// Time of the last burn progress report, used to throttle reports to about one per second.
        /// </summary>
        private long m_nLastUpdateMillis;

        public ProjectEncoderDVD(OutputPageData data, BurningData burningData)
        {
            m_aItemData = data.ItemDatas;

            m_selectedDrive = burningData.SelectedDrive.ADAVDrive;
            m_fWriteSpeed = burningData.SelectedWriteSpeed;
            m_sTitle = burningData.DiscTitle;
            // Always true here, so encoding progress is scaled to 70 percent and the rest is left
            // for burning.
            m_bShouldBurn = true;

            // Above 5368709120 bytes (5 GiB) gives DVDMedia8GB, above 2147483648 (2 GiB) gives
            // DVDMedia4_7GB, otherwise DVDMedia4GB. A 4700000000-byte disc therefore maps to
            // DVDMedia4_7GB.
            long nDiscSize = m_selectedDrive.Disc.CapacityBytes;
            if (nDiscSize > 5368709120L)
            {
                m_mediaSize = VideoEncoder.DVDMediaSize.DVDMedia8GB;
            }
            else if (nDiscSize > 2147483648L)
            {
                m_mediaSize = VideoEncoder.DVDMediaSize.DVDMedia4_7GB;
            }
            else
            {
                m_mediaSize = VideoEncoder.DVDMediaSize.DVDMedia4GB;
            }
            // Only a FrameRateNum of 1 with a FrameRateDen of 25 selects PAL; any other pair is
            // treated as not PAL.
            m_bIsPal = data.FrameRateNum == 1 && data.FrameRateDen == 25;
            m_bIs169 = data.Is169;

            Peru.Uri tempBaseURI = Interop.Moviestudio.Instance.TempBaseURI;
            // Each encoder gets its own uniquely named folder under the temp base. EncodeDVD
            // writes its output there, and BurnDVD later reads from it.
            m_TempTargetFolderURI = Peru.System.CreateFolderWithUniqueName(tempBaseURI, "ash_", "_dvd");
            m_Phase = ProjectEncoder.EncoderPhase.Encoding;
        }

        public void AbortEncoder()
        {
            // Does nothing if the encoder was never started or was already aborted.
            if (this.m_encoderThread == null)
            {
                return;
            }
            m_bAbortEncoding = true;
            // Blocks the caller until work returns. Clearing the field afterwards lets
            // StartEncoder run a new thread.
            m_encoderThread.Join();
            m_encoderThread = null;
        }

        public void StartEncoder()
        {
            // A second start is ignored while the field is set. The field is not cleared when work
            // ends normally, so restarting needs AbortEncoder first.
            if (this.m_encoderThread != null)
            {
                return;
            }

            m_bAbortEncoding = false;

            m_encoderThread = new Thread(work);
            m_encoderThread.Priority = ThreadPriority.Normal;
            m_encoderThread.Start();
        }

        private void m_encoderThread_DoWork(object sender, DoWorkEventArgs e)
        {
            work();
        }
        private void work()
        {
            // An abort requested before the thread runs returns at once, and
            // FinishedEncodingCallback is then never raised.
            if (m_bAbortEncoding == true)
            {
                return;
            }
            m_Phase = ProjectEncoder.EncoderPhase.Encoding;

            VideoEncoder encoder = new VideoEncoder();
            encoder.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);
            encoder.VideoEncoderBurnCallback += new VideoEncoder.VideoEncoderBurnCallbackEvent(encoder_VideoEncoderBurnCallback);
            // Encoding blocks this worker thread, and the progress callbacks arrive while it runs.
            Boolean ret = encoder.EncodeDVD(m_aItemData, Interop.Moviestudio.Instance.ProfileBaseURI, m_TempTargetFolderURI, m_bIsPal,
                                            m_bIs169, m_mediaSize);
            if (ret == true)
            {
                // Burning starts only after a successful encode. Failures from the disc check or
                // the burn are logged and turned into a false result instead of escaping the
                // thread.
                try
                {
                    m_Phase = ProjectEncoder.EncoderPhase.Burning;
                    // Resets the throttle so the first burn progress report comes a second after
                    // burning starts.
                    m_nLastUpdateMillis = Peru.TimeManager.TimeMillis;
                    AdavHandler.CheckWritableDisc(m_selectedDrive, (AdavHandler.GetBurnDVDTypes()));
                    encoder.BurnDVD(Adav2.Interop.ADAV.ADAVObject, m_selectedDrive.ADAVDriveObject, m_TempTargetFolderURI, m_sTitle, m_fWriteSpeed);
                }
                catch(Exception ex)
                {
                    log.Exception(ex);
                    ret = false;
                }
            }

            if (FinishedEncodingCallback != null)
            {
                // Raised on the worker thread, so any handler that touches the UI must marshal
                // back to it.
                FinishedEncodingCallback(ret);
            }

        }
        //disc burn
        private bool encoder_VideoEncoderBurnCallback(VideoEncoder encoder, double fProgress)
        {
            // False stops the burn once AbortEncoder has set the flag.
            if (m_bAbortEncoding)
            {
                return false;
            }
            // only update the gui every second to improve performance
            if (VideoEncoderCallback != null && (Peru.TimeManager.TimeMillis - m_nLastUpdateMillis > 1000))
            {
                m_nLastUpdateMillis = Peru.TimeManager.TimeMillis;
                return VideoEncoderCallback(this, null, 0.7 + (fProgress * 0.3));
            }
            return true;
        }

        //encoder
        private bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            // False stops the encoder once AbortEncoder has set the flag.
            if (m_bAbortEncoding)
            {
                return false;
            }
            if (VideoEncoderCallback != null)
            {
#pragma warning disable 612,618
                // The bitmap is created before Picture is disposed. Both steps happen only when
                // there is a subscriber; otherwise the picture is not disposed here.
                BitmapSource previewImageSource = progress.Picture.CreateBitmapSource();
#pragma warning restore 612, 618
                progress.Picture.Dispose();
                double fProgress = 0;
                // With burning, an encode progress of 0.5 is reported as 0.35; without burning it
                // would be 0.45.
                if (m_bShouldBurn == true)
                {
                    fProgress = progress.Progress * 0.70;
                }
                else
                {
                    fProgress = progress.Progress * 0.90;
                }
                return VideoEncoderCallback(this, previewImageSource, fProgress);
            }
            return true;
        }

        /* IProjectEncoder interface methods */
        #region ProjectEncoder Interface

        // Return the current encoder phase
        public ProjectEncoder.EncoderPhase Phase
        {
            // Set by work from Encoding to Burning on the worker thread and read from other
            // threads.
            get { return m_Phase; }
        }
        #endregion
    }
}
