/*
 * Runs a project encode on a dedicated thread and reports its progress and result through two
 * events. StartEncoder creates the thread, and work builds a VideoEncoder from the settings copied
 * out of OutputPageData in the constructor. The encoder's progress callback turns each picture
 * into a BitmapSource for VideoEncoderCallback. AbortEncoder sets a volatile flag that both work
 * and the progress callback read, then blocks until the thread ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using MovieStudio.Classes;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Video;
using MovieStudio.Interop.Profile;
using MovieStudio.Output.Classes;
using Peru;
using Uri = Peru.Uri;

namespace MovieStudio.Classes
{
    public class ProjectEncoder : IProjectEncoder
    {
        private Thread m_encoderThread;
        /// <summary>
        /// Written by AbortEncoder on the caller's thread and read on the encoder thread, hence
        /// volatile.
        /// </summary>
        private volatile bool m_bAbortEncoding;
        private List<ItemData> m_aItemData;
        private Uri m_targetURI;
        private Video m_VideoFormat;
        private Audio m_AudioFormat;
        private BitrateCalculatorResult m_BitrateCalculatorResult;
        private int m_nFrameRateNum;
        private int m_nFrameRateDen;

        /// <summary>
        /// called after encoding has ended 
        /// The event is inside the encoder thread 
        /// </summary>
        /// <param name="bSuccess">Specifies, if encoding has finished successfully</param>
        public delegate void FinishedEncodingCallbackEvent(bool bSuccess);
        public event FinishedEncodingCallbackEvent FinishedEncodingCallback;

        public delegate bool EncodingProgress(IProjectEncoder encoder, BitmapSource picture, double fProgress);
        public event EncodingProgress VideoEncoderCallback;

        /// <summary>
        /// All encode settings are read once here, so later changes to the OutputPageData do not
        /// reach a running or later encode.
        /// </summary>
        public ProjectEncoder(OutputPageData data)
        {
            m_bAbortEncoding = false;

            m_aItemData = data.ItemDatas;
            m_targetURI = data.GetTargetFileURI();
            m_VideoFormat = data.SelectedMediaFormatProfile.Video;
            m_AudioFormat = data.SelectedMediaFormatProfile.Audio;
            m_BitrateCalculatorResult = data.GetBitrateCalculatorResult();
            m_nFrameRateDen = data.FrameRateDen;
            m_nFrameRateNum = data.FrameRateNum;
        }

        public void StartEncoder()
        {
            // Once a thread has been created, further calls do nothing until AbortEncoder sets the
            // field back to null; a run that finishes on its own leaves it set.
            if (m_encoderThread != null) 
                return;
            
            m_bAbortEncoding = false;

            m_encoderThread = new Thread(new ThreadStart(work));
            m_encoderThread.Priority = ThreadPriority.Normal;
            m_encoderThread.Start();
        }

        private void work()
        {
            // Covers an abort requested after Start but before the thread reached this point, so
            // no encoder is created.
            if(m_bAbortEncoding)
            {
                return;
            }

            VideoEncoder encode = new VideoEncoder();
            encode.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);

            // Blocks until encoding ends, and the result is handed to FinishedEncodingCallback on
            // this same thread.
            bool bResult = encode.Encode(m_aItemData, m_targetURI, m_VideoFormat, m_AudioFormat, m_BitrateCalculatorResult,
                m_nFrameRateNum, m_nFrameRateDen);
            if (FinishedEncodingCallback != null) FinishedEncodingCallback(bResult);
        }

        private bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            // False stops the encoder once AbortEncoder has set the flag.
            if (m_bAbortEncoding)
                return false;

            if (VideoEncoderCallback != null)
            {
                // The bitmap is built before the picture is disposed, and a full collection with a
                // wait for finalizers runs on every progress report that has a listener.
                var bitmap = progress.Picture.CreateBitmapSource();
                progress.Picture.Dispose();

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                
                // The listener's return value goes straight back to the encoder, so the UI can
                // stop encoding by returning false.
                return VideoEncoderCallback(this, bitmap, progress.Progress);
            }
            return true;
        }

        public void AbortEncoder()
        {
            if (m_encoderThread == null)
                return;

            m_bAbortEncoding = true;
            // Waits for the encoder thread to exit, which happens once the next progress callback
            // returns false and Encode returns.
            m_encoderThread.Join();
            m_encoderThread = null;
        }


        /*************************************
         * IProjectEncoder Implementations
         *************************************/


        public enum EncoderPhase
        {
            Encoding,
            Burning,
            Copying,
        }
        public EncoderPhase Phase
        {
            // Always reports Encoding.
            get { return EncoderPhase.Encoding; }
        }

        public void onFinishedEncodingMainThread()
        {
            
        }
    }
}
