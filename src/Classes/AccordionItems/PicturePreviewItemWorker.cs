/*
 * Builds a preview for a still picture on a resolver thread and sends the result to the UI thread.
 * doWork loads the picture, renders it into a 250×250 bitmap, freezes it and posts a
 * DispatcherData to the dispatcher, where the item is updated and told that the worker has
 * finished. On any exception it logs the error and still posts finishedWorker, so the item is told
 * in both cases.
 */
using System;
using Peru;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Drawing;

namespace MovieStudio.Classes.AccordionItems
{
    public class PicturePreviewItemWorker : ItemPreviewResolverWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Copied into the posted data before BeginInvoke; setting it after that copy no longer
        /// stops the UI update.
        /// </summary>
        public bool Aborted
        {
            get;
            set;
        }

        private VideoPreviewItem m_data;
        public PicturePreviewItemWorker(VideoPreviewItem data)
        {
            m_data = data;
            Aborted = false;
        }

        public void doWork()
        {
            try
            {
                BitmapImage previewImage = utils.LoadImageWithFreeImage(m_data.Uri);

                DispatcherData data = new DispatcherData();
                data.Data = m_data;
                // The duration is the fixed default picture length; FrameRateNum and FrameRateDen
                // stay 0.
                data.Duration = GlobalDefines.DefaultPictureItemLength;
                // BitmapImage Width and Height are in device-independent units, so they equal the
                // pixel size only for 96-DPI pictures.
                data.Width = (int)previewImage.Width;
                data.Height = (int)previewImage.Height;


                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = previewImage;

                // The Image is measured and arranged at 250×250 and then drawn into the bitmap;
                // with the default Uniform stretch, a 1000×500 picture fills a 250×125 area of it.
                RenderTargetBitmap rtb = new RenderTargetBitmap(250, 250, 96, 96, PixelFormats.Pbgra32);
                System.Windows.Size size = new System.Windows.Size(rtb.PixelWidth, rtb.PixelHeight);
                image.Measure(size);
                image.Arrange(new System.Windows.Rect(size));
                rtb.Render(image);

                data.PreviewImage = rtb;
                // Freezing lets a bitmap made on this thread be used on the UI thread.
                if (data.PreviewImage.CanFreeze)
                {
                    data.PreviewImage.Freeze();
                }
                data.Aborted = Aborted;

                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<DispatcherData>((DispatcherData dispatcherData) =>
                    {
                        if (!data.Aborted)
                        {
                            // Width and Height are passed twice, once for each size pair the
                            // method takes.
                            data.Data.updatePreviewAndDuration(data.PreviewImage,
                                data.Duration,
                                data.FrameRateNum, data.FrameRateDen,
                                data.Width, data.Height,
                                data.Width, data.Height);

                            data.Data.finishedWorker();
                        }
                    }), new object[] { data });
            }
            catch (Exception ex)
            {
                log.Exception(ex);

                // On failure no preview or duration is set, but finishedWorker still runs on the
                // UI thread.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<VideoPreviewItem>((VideoPreviewItem dispatcherData) =>
                    {
                        dispatcherData.finishedWorker();
                    }), new object[] { m_data });
            }
        }

        /// <summary>
        /// Carries the results to the dispatcher callback; it is filled on the worker thread and
        /// read on the UI thread.
        /// </summary>
        private class DispatcherData
        {
            public VideoPreviewItem Data
            {
                get;
                set;
            }
            public double Duration
            {
                get;
                set;
            }
            public BitmapSource PreviewImage
            {
                get;
                set;
            }
            public int FrameRateNum
            {
                get;
                set;
            }
            public int FrameRateDen
            {
                get;
                set;
            }
            public int Width
            {
                get;
                set;
            }
            public int Height
            {
                get;
                set;
            }
            public bool Aborted
            {
                get;
                set;
            }
        }
    }

}
