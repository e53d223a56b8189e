/*
 * Encodes the project's items into a Blu-ray folder on a background thread and then burns that
 * folder to the selected drive, reporting progress and the final result through two events. The
 * constructor fixes every encode setting up front: disc size from the disc's capacity, PAL from
 * the frame rate, 1080 from the profile type, plus a fresh temp folder. StartEncoder runs work on
 * one thread. AbortEncoder sets a volatile flag that both encoder callbacks check, so returning
 * false stops the encoder or burner, and then joins the thread. Encoding progress fills 0 to 0.7
 * and burning fills 0.7 to 1.0.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using Common.Logging.Interfaces;
using MovieStudio.Interop.Video;
using Peru;
using Adav2.Interop;
using MovieStudio.Adav;
using MovieStudio.Interop;
using Common.Logging.Classes;
using MovieStudio.Interop.ItemData;
using MovieStudio.Output.Classes;
using MovieStudio.Adav.classes;

namespace MovieStudio.Classes
{
    class ProjectEncoderBluray : IProjectEncoder
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public event ProjectEncoder.FinishedEncodingCallbackEvent FinishedEncodingCallback;
        public event ProjectEncoder.EncodingProgress VideoEncoderCallback;

        VideoEncoder.BlurayMediaSize m_mediaSize;
        System.Collections.Generic.List<ItemData> m_aItemData;
        Drive m_selectedDrive;
        bool m_bIsPal;
        bool m_bIs1080;
        Peru.Uri m_TempTargetFolderURI;
        volatile bool m_bAbortEncoding;
        Thread m_encoderThread;
        ProjectEncoder.EncoderPhase m_Phase;
        bool m_bShouldBurn;
        string m_sTitle;
        double m_fWriteSpeed;
        long m_nLastUpdateMillis;

        public ProjectEncoderBluray(OutputPageData data, BurningData burningData)
        {
            m_aItemData = data.ItemDatas;
            m_selectedDrive = burningData.SelectedDrive.ADAVDrive;

            m_bShouldBurn = true;
            m_fWriteSpeed = burningData.SelectedWriteSpeed;
            m_sTitle = burningData.DiscTitle;

            long capacityBytes = m_selectedDrive.Disc.CapacityBytes;
            // A disc only counts as BD50 when it holds more than 35 × 1024³ bytes; a single-layer
            // disc reporting about 25 GB (roughly 23.3 GiB) falls through to BD25.
            if (capacityBytes > 37580963840) // 35 GiB
            {
                // Dual Layer
                m_mediaSize = VideoEncoder.BlurayMediaSize.BD50;
            }
            else
            {
                // Single Layer
                m_mediaSize = VideoEncoder.BlurayMediaSize.BD25;
            }

            // Only the exact pair 1 and 25 sets PAL; any other numerator and denominator pair,
            // even one with the same ratio, leaves it false.
            m_bIsPal = (data.FrameRateNum == 1 && data.FrameRateDen == 25);
            m_bIs1080 = (data.SelectedMediaFormatProfile.ProfileType == Interop.Profile.Profile.ProfileTypeEnum.HD);
           
            Peru.Uri tempBaseURI = Moviestudio.Instance.TempBaseURI;
            // The unique folder is created here, once per encoder instance, and is both the encode
            // target and the burn source.
            m_TempTargetFolderURI = Peru.System.CreateFolderWithUniqueName(tempBaseURI, "ash_", "_bluray");
        }

        public void AbortEncoder()
        {
            // Nothing to stop if the encoder was never started or was already aborted.
            if (m_encoderThread == null)
            {
                return;
            }

            m_bAbortEncoding = true;
            // Join blocks the caller until work has returned, including any
            // FinishedEncodingCallback it raises.
            m_encoderThread.Join();
            m_encoderThread = null;
        }

        public void StartEncoder()
        {
            // A second start is ignored while a thread is recorded; AbortEncoder clears it, which
            // allows a restart.
            if (m_encoderThread != null)
            {
                return;
            }

            m_bAbortEncoding = false;

            m_encoderThread = new Thread(work);
            m_encoderThread.Priority = ThreadPriority.Normal;
            m_encoderThread.Start();
        }

        private void work()
        {
            // Covers an abort that lands before the thread begins; returning here skips
            // FinishedEncodingCallback entirely.
            if (m_bAbortEncoding)
            {
                return;
            }

            m_Phase = ProjectEncoder.EncoderPhase.Encoding;

            VideoEncoder encoder = new VideoEncoder();

            encoder.VideoEncoderCallback += encoder_VideoEncoderCallback;
            encoder.VideoEncoderBurnCallback += encoder_VideoEncoderBurnCallback;
            bool success = encoder.EncodeBluray(m_aItemData,
                Moviestudio.Instance.ProfileBaseURI, m_TempTargetFolderURI,
                m_bIsPal, m_bIs1080, m_mediaSize);

            if (success)
            {
                try
                {
                    m_Phase = ProjectEncoder.EncoderPhase.Burning;

                    // Resets the throttle clock so the first burn progress report comes at least
                    // one second after burning starts.
                    m_nLastUpdateMillis = TimeManager.TimeMillis;

                    // Any exception from this check or from BurnBluray is logged and turned into a
                    // failed result rather than escaping the thread.
                    AdavHandler.CheckWritableDisc(m_selectedDrive, AdavHandler.GetBurnBlurayTypes());

                    encoder.BurnBluray(ADAV.ADAVObject, m_selectedDrive.ADAVDriveObject,
                        m_TempTargetFolderURI, m_sTitle, m_fWriteSpeed);
                }
                catch (Exception e)
                {
                    log.Exception(e);
                    success = false;
                }
            }

            // Raised on the worker thread, so subscribers must marshal to the UI themselves.
            if (FinishedEncodingCallback != null)
                FinishedEncodingCallback(success);
        }

        private bool encoder_VideoEncoderBurnCallback(VideoEncoder encoder, double fProgress)
        {
            // False stops the burn once AbortEncoder has set the flag.
            if (m_bAbortEncoding)
            {
                return false;
            }

            if (VideoEncoderCallback != null)
            {
                // Burn reports are throttled to at most one per second; reports in between are
                // dropped.
                if (TimeManager.TimeMillis - m_nLastUpdateMillis > 1000)
                {
                    // update every second
                    m_nLastUpdateMillis = TimeManager.TimeMillis;
                    // Burn progress maps 0..1 onto 0.7..1.0, e.g. 0.5 becomes 0.7 + 0.15 = 0.85;
                    // the subscriber's return value decides whether burning continues.
                    return VideoEncoderCallback(this, null, 0.7 + fProgress*0.3);
                }
            }

            return true;
        }

        private bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            // False stops the encoder once AbortEncoder has set the flag.
            if (m_bAbortEncoding)
            {
                return false;
            }

            if (VideoEncoderCallback != null)
            {
                // The bitmap is built before the picture is disposed, because the picture cannot
                // be read afterwards.
                System.Windows.Media.Imaging.BitmapSource image = progress.Picture.CreateBitmapSource();

                progress.Picture.Dispose();
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                double dProgress = 0;
                // m_bShouldBurn is set true in the constructor, so encoding fills 0..0.7 and
                // leaves the rest for the burn; e.g. 0.5 becomes 0.35.
                if (m_bShouldBurn)
                {
                    dProgress = progress.Progress * 0.7;
                }
                else
                {
                    dProgress = progress.Progress * 0.9;
                }

                return VideoEncoderCallback(this, image, dProgress);
            }

            return true;
        }

        /// <summary>
        /// Holds its default until work starts, then moves to Encoding and, on success, to Burning;
        /// it is never reset.
        /// </summary>
        public ProjectEncoder.EncoderPhase Phase
        {
            get
            {
                return m_Phase;
            }
        }
    }
}
