/*
 * Opens the video behind one preview item, reads its duration, frame rate, size and aspect values,
 * grabs a single frame and renders it into a 250x250 bitmap. All of this is handed to the item on
 * the WPF dispatcher through updatePreviewAndDuration and finishedWorker. The Aborted flag is set
 * from outside and is checked before seeking and again after decoding. It is also copied into
 * DispatcherData before the callback is posted, and an aborted run posts no callback. Any
 * exception is logged, and the item is still told through finishedWorker that the work ended.
 */
using System;
using MovieStudio.Interop.Video;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Peru;
using Common.Logging.Interfaces; 
using Common.Logging.Classes; 

namespace MovieStudio.Classes.AccordionItems {
    public class VideoPreviewItemWorker : ItemPreviewResolverWorker {

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The item whose Uri is opened and which receives the results; fixed at construction.
        /// </summary>
        private VideoPreviewItem m_data;

        public VideoPreviewItemWorker(VideoPreviewItem data) {
            m_data = data;
            Aborted = false;
        }

        public void doWork(){
            try {
                // With no application there is no dispatcher to post results to, so the method
                // returns without calling finishedWorker.
                if (Application.Current == null) return;

               using (VideoSource vs = new VideoSource(m_data.Uri)) {
                   if (!vs.IsOpened)
                       vs.Open();

                   // Copies every value out of the source first, because vs is disposed by the
                   // time the dispatcher runs the callback.
                   DispatcherData data = new DispatcherData();
                   data.Data = m_data;
                   data.Duration = vs.Duration;
                   data.FrameRateNum = vs.FrameRateNum;
                   data.FrameRateDen = vs.FrameRateDen;
                   data.Width = vs.Width;
                   data.Height = vs.Height;
                   data.PixelAspectNum = vs.PixelAspectNum;
                   data.PixelAspectDen = vs.PixelAspectDen;
                   if (!Aborted) { 
                       // Short clips give their first picture; longer ones seek to a quarter of
                       // their length, so a Duration of 40 seeks to 10.
                       if (vs.Duration > 10) 
                           vs.SkipToTime(vs.Duration * 0.25);

                        using ( VideoPicture pic = vs.getNextPicture(true)) {
                            // A null picture leaves the item without a preview and posts no
                            // callback.
                            if (pic != null && !Aborted) {
                                
                                BitmapSource bs = pic.CreateBitmapSource();
                                // The pixel width factor: PixelAspectNum/Den hold the picture's
                                // display aspect, so a 1920x1080 source reported as 16/9 gives
                                // 1.0 and the frame is fitted into the 250x250 square.
                                double fRatio = (1.0 * data.PixelAspectNum * data.Height) / (1.0 * data.PixelAspectDen * data.Width );
                               
                                Image img = new Image();
                                img.Source = bs;
                                
                                RenderTargetBitmap frameImage = new RenderTargetBitmap(250, 250, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                                // The layout box is 250*fRatio wide and 250 high: fRatio 1.0 fills
                                // the square, while 0.5 gives a 125x250 box drawn from the left
                                // edge. The Image's default Uniform stretch keeps the frame's
                                // proportions inside that box.
                                Size layoutSize = new Size(frameImage.PixelWidth * fRatio, frameImage.PixelHeight);
                                // The Image is in no visual tree, so it must be measured and
                                // arranged by hand or Render draws nothing.
                                img.Measure(layoutSize);
                                img.Arrange(new Rect(layoutSize));
                                frameImage.Render(img);

                                data.PreviewImage = frameImage;
                                // A frozen bitmap can be used by the UI thread even though it was
                                // built on the calling thread.
                                if (data.PreviewImage.CanFreeze)
                                    data.PreviewImage.Freeze();

                                // This is a snapshot: if Aborted is set after this line, the
                                // posted callback still applies the results.
                                data.Aborted = Aborted;
                                if (Application.Current != null)
                                    Application.Current.Dispatcher.BeginInvoke(new Action<DispatcherData>(dispatcherData => {
                                        // Reads the captured data object; the dispatcherData
                                        // argument is the same instance.
                                        if (!data.Aborted) {
                                            data.Data.updatePreviewAndDuration(data.PreviewImage, data.Duration, data.FrameRateNum, data.FrameRateDen,
                                                                data.Width, data.Height, data.PixelAspectNum, data.PixelAspectDen);
                                            data.Data.finishedWorker();
                                        }
                                    }), data);                        
                            }
                        }      

                        vs.Close();
                    }                                                        
               }
           } catch( Exception e) {
               // Failures in opening, seeking or rendering all end here, and the item is still
               // released from its loading state.
               log.Exception(e);
               if( Application.Current != null)
                   Application.Current.Dispatcher.BeginInvoke(new Action<VideoPreviewItem>(dispatcherData => {
                       dispatcherData.finishedWorker();
                   }), m_data);
            }
        }
        /// <summary>
        /// Carries the values from the worker to the dispatcher callback.
        /// </summary>
        private class DispatcherData {
            public VideoPreviewItem Data { get; set; }
           public double Duration { get; set; }
           public BitmapSource PreviewImage { get; set;}
           public Int32 FrameRateNum { get; set; }
           public Int32 FrameRateDen { get; set; }
           public Int32 Width { get; set; }
           public Int32 Height { get; set; }
           public Boolean Aborted { get; set; }
           public Int32 PixelAspectNum { get; set; }
            public Int32 PixelAspectDen { get; set; }
        }

        /// <summary>
        /// Set by the owner to cancel work in progress; doWork reads it before seeking, after
        /// decoding and when posting.
        /// </summary>
        public bool Aborted { get; set; }

    }
}
