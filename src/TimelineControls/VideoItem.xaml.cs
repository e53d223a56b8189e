using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MovieStudio.Classes;
using System.Windows.Threading;
using System;
using MovieStudio.Controls;
using Peru;
using System.Windows.Media.Effects;
using MovieStudio.TimelineControls.Classes;
using MovieStudio.Interop.ItemData;
using System.Windows.Media;
using MovieStudio.TimelinePanel;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;

namespace MovieStudio.TimelineControls
{
    /**
     * <summary>
     * Controls the rendering of video items in timeline.
     * </summary>
     */
    public partial class VideoItem : UserControl
    {
        /**
         * <summary>
         * The data context for <see cref="m_data"/>.
         * </summary>
         */
        private VideoItemDataDataContext m_data = new VideoItemDataDataContext();
        /**
         * <summary>
         * List of all <see cref="Image"/>-<see cref="UIElement"/> in the gui.
         * </summary>
         */
        private List<AnimatedImage> m_imageControls = new List<AnimatedImage>();
        /**
         * <summary>
         * Loading elements that are shown instead of images if the preview image 
         * isn't found in cache.
         * </summary>
         */
        private List<FrameworkElement> m_loadingItems = new List<FrameworkElement>();
        /**
         * <summary>
         * The static ImageItemSize.
         * </summary>
         */
        private static readonly Size ImageItemSize = new Size(GlobalDefines.timeline_videoitem_imagewidth, GlobalDefines.timeline_videoitem_height);
        /**
         * <summary>
         * Timer for updating images and updating images from cache list.
         * </summary>
         */
        private DispatcherTimer m_updateImageTimer = new DispatcherTimer();
        /**
         * <summary>
         * Updater for image preview.
         * </summary>
         */
        private VideoItemDataWorker m_Worker;
        /**
         * <summary>
         * Image source of the folder icon.
         * </summary>
         */
        private BitmapImage m_emptyItemImageSource;

        /**
         * <summary>
         * Constructor.
         * </summary>
         */
        public VideoItem()
        {
            InitializeComponent();
            m_data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
            this.SizeChanged += new SizeChangedEventHandler(VideoItem_SizeChanged);

            this.Height = GlobalDefines.timeline_videoitem_height;
            this.DataContext = m_data;

            // Property changes restart this timer, so bursts of new preview images are batched
            // into one refresh at most every 250 ms.
            this.m_updateImageTimer.Interval = TimeSpan.FromMilliseconds(250);
            this.m_updateImageTimer.Tick += new EventHandler(m_updateImageTimer_Tick);

            // Only this constructor sets the placeholder icon; controls built with the other
            // constructor show loading items with a null source.
            this.Loaded += VideoItem_Loaded;
        }

        /**
         * <inheritdoc />
         */
        private void VideoItem_Loaded(object sender, RoutedEventArgs e)
        {
            m_emptyItemImageSource = MovieStudio.Classes.utils.getImageSourceFromResourceFile("/Resources/folder_empty.png", false);
        }

        /**
         * <summary>
         * Constructor.
         * </summary>
         */
        public VideoItem(VideoItemData data)
        {
            InitializeComponent();
            m_data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
            this.SizeChanged += new SizeChangedEventHandler(VideoItem_SizeChanged);

            this.Height = GlobalDefines.timeline_videoitem_height;
            this.DataContext = m_data;
            m_data.VideoItemData = data;

            this.m_updateImageTimer.Interval = TimeSpan.FromMilliseconds(250);
            this.m_updateImageTimer.Tick += new EventHandler(m_updateImageTimer_Tick);
        }

        /**
         * <summary>
         * Called when <see cref="m_updateImageTimer"/> calls <see cref="DispatcherTimer.Tick"/>.
         * </summary>
         */
        private void m_updateImageTimer_Tick(object sender, EventArgs e)
        {
            this.updateImagesOnControl(new Size(this.ActualWidth, this.ActualHeight));
            this.updateImageSources(new Size(this.ActualWidth, this.ActualHeight));
            // One-shot: the timer stops after a single refresh and is restarted by the next image
            // change.
            this.m_updateImageTimer.Stop();
        }

        /**
         * <summary>
         * Called when <see cref="SizeChanged"/> is called by the control.
         * </summary>
         */
        private void VideoItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.updateImagesOnControl(e.NewSize);
            this.updateImageSources(e.NewSize);
            this.InvalidateVisual();
        }

        /**
         * <summary>
         * Called when <see cref="m_data"/> gets an update.
         * </summary>
         */
        private void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals(VideoItemDataDataContext.VideoImagesPropertyName))
            {
                // A running timer is not restarted, so the refresh happens 250 ms after the first
                // change, not the last.
                if(!this.m_updateImageTimer.IsEnabled)
                    this.m_updateImageTimer.Start();
            }
        }

        /**
         * <summary>
         * Updates the grid so all required image controls are in the grid.
         * </summary>
         * 
         * <param name="size">The size that is currently available.</param>
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void updateImagesOnControl(Size size)
        {
            // Integer division drops a partial thumbnail; e.g. width 250 with 100-wide images
            // gives 2 columns.
            int imageAmountOnPanel = (int) (size.Width / ImageItemSize.Width);

            // Each column holds two children, the image and its loading placeholder, so the child
            // count is twice the column count.
            if (imageGrid.Children.Count != imageAmountOnPanel * 2)
            {
                int diff = imageGrid.Children.Count / 2 - imageAmountOnPanel;
                if (diff > 0)
                {
                    // remove the exeeding first:
                    while (imageGrid.ColumnDefinitions.Count > imageAmountOnPanel)
                    {
                        // Removal is from the end, and the two children of a column were added
                        // last image, then placeholder, keeping grid and lists aligned.
                        imageGrid.ColumnDefinitions.RemoveAt(imageGrid.ColumnDefinitions.Count - 1);
                        imageGrid.Children.RemoveAt(imageGrid.Children.Count - 1);
                        imageGrid.Children.RemoveAt(imageGrid.Children.Count - 1);
                        m_imageControls.RemoveAt(m_imageControls.Count - 1);
                        m_loadingItems.RemoveAt(m_loadingItems.Count - 1);
                    }
                    for (int i = 0; i < imageGrid.ColumnDefinitions.Count; i++)
                    {
                        // Star widths with equal values give every column the same share
                        // regardless of the absolute width.
                        imageGrid.ColumnDefinitions[i].Width = new GridLength(size.Width / imageAmountOnPanel, GridUnitType.Star);
                    }
                }
                else
                {
                    double fStart = getImageStartTime(size);
                    double fDiff = getImageDiff(size);
                    int nCurrentItemCount = m_imageControls.Count;
                    // diff is zero or negative here, so nNewCount is the current count plus the
                    // columns still missing.
                    int nNewCount = nCurrentItemCount - diff;
                    for (int i = 0; i <= Math.Min(nCurrentItemCount, imageGrid.ColumnDefinitions.Count - 1); i++)
                    {
                        imageGrid.ColumnDefinitions[i].Width = new GridLength(size.Width / imageAmountOnPanel, GridUnitType.Star);
                    }

                    for (int i = nCurrentItemCount; i < nNewCount; i++)
                    {
                        ColumnDefinition defin = new ColumnDefinition();
                        defin.Width = new GridLength(size.Width / imageAmountOnPanel, GridUnitType.Star);
                        imageGrid.ColumnDefinitions.Add(defin);

                        AnimatedImage img = new AnimatedImage();
                        img.OpacityMask = new ImageBrush(MovieStudio.Classes.utils.getImageSourceFromResourceFile("/Resources/videoopacitymask.png", false));
                        DropShadowEffect dropShadowEffect = new DropShadowEffect();
                        dropShadowEffect.Opacity = 0.60;
                        dropShadowEffect.ShadowDepth = 3;
                        img.Effect = dropShadowEffect;
                        img.FadeStoryboard = (Storyboard)Resources["FadeIn"];
                        img.HorizontalAlignment = HorizontalAlignment.Stretch;
                        img.VerticalAlignment = VerticalAlignment.Stretch;
                        // Column index i equals the list index, so m_imageControls[i] and
                        // m_loadingItems[i] always describe the same column.
                        img.SetValue(Grid.ColumnProperty, i);

                        Image loadingItem = new Image();
                        loadingItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                        loadingItem.VerticalAlignment = VerticalAlignment.Stretch;
                        loadingItem.Stretch = Stretch.Uniform;
                        loadingItem.Margin = new Thickness(20);
                        loadingItem.SetValue(Grid.ColumnProperty, i);
                        loadingItem.Source = m_emptyItemImageSource;

                        imageGrid.Children.Add(img);
                        imageGrid.Children.Add(loadingItem);

                        m_imageControls.Add(img);
                        m_loadingItems.Add(loadingItem);
                    }
                }

                // Any change in column count discards cached previews and requests a new set for
                // the new spacing.
                startResolver();
            }

            this.updateImageSources(size);
        }

        /**
         * <summary>
         * Checks if we need to query ffmpeg for new previews.
         * </summary>
         * 
         * <param name="size">The current size of the control.</param>
         * 
         * <returns>True if a preview image is missing for at least one timestamp.</returns>
         */
        private bool checkIfResolverNeeded(Size size)
        {
            double fStart = getImageStartTime(size);
            double fDiff = getImageDiff(size);

            // check all image timestamps
            for (double fTime = fStart; fTime < m_data.VideoItemData.Duration; fTime += fDiff)
            {
                // A cached image counts as matching only within half the spacing, so each slot
                // needs its own image.
                ImageSource src = FindImageSourceForTimestamp(fTime, fDiff / 2);
                if (src == null)
                {
                    return true;
                }
            }

            return false;
        }

        /**
         * <summary>
         * Finds the closest image cache image for the specified time.
         * </summary>
         * 
         * <param name="timestamp">The specified timestamp used for finding the nearest preview image.</param>
         * <param name="maxDiff">Sets the maximum tolerance of the found image regarding the given timestamp.
         * If set to zero, no limit exists. If set to positive value, an image is only returned if it is within 
         * the time span.</param>
         * 
         * <returns>Returns the nearest image source for the timestamp.</returns>
         */
        public ImageSource FindImageSourceForTimestamp(double timestamp, double maxDiff)
        {
            Dictionary<double, ImageSource> cache = m_data.VideoImages;
            // Stays -1 for an empty cache, which makes the method return null.
            int nBestKey = -1;
            double fBestDiff = double.MaxValue;
            List<double> sortedKeys = cache.Keys.ToList<double>();
            sortedKeys.Sort();
            for (int i = 0; i < sortedKeys.Count; i++)
            {
                double fKeyDiff = timestamp - sortedKeys[i];
                // Strict less-than keeps the earlier key when two keys are equally close.
                if (Math.Abs(fKeyDiff) < fBestDiff)
                {
                    nBestKey = i;
                    fBestDiff = Math.Abs(fKeyDiff);
                }
            }

            if (nBestKey >= 0)
            {
                // Zero or negative maxDiff means no tolerance; a positive value must strictly
                // exceed the distance.
                if (maxDiff <= 0 || maxDiff > fBestDiff)
                {
                    return cache[sortedKeys[nBestKey]];
                }
            }

            return null;
        }

        /**
         * <summary>
         * Calculates the time of the first image source.
         * </summary>
         * 
         * <param name="size">The actual size of the image panel.</param>
         * 
         * <returns>Time of the first image source.</returns>
         */
        private double getImageStartTime(Size size)
        {
            // Images are sampled at the centre of each slot: e.g. start 5, duration 20, width 400,
            // image width 100 gives first time 5 + 2.5 = 7.5.
            return m_data.VideoItemData.VideoStartTime + m_data.VideoItemData.Duration * ImageItemSize.Width / 2 / size.Width;
        }

        /**
         * <summary>
         * Returns the amount of time between the image sources.
         * </summary>
         * 
         * <param name="size">The actual size of the image panel.</param>
         * 
         * <returns>The amount of time between two image sources (start-to-start)</returns>
         */
        private double getImageDiff(Size size)
        {
            // Time covered by one image slot; same example gives 20 × 100 / 400 = 5 seconds.
            return m_data.VideoItemData.Duration * ImageItemSize.Width / size.Width;
        }

        /**
         * <summary>
         * Called whenever its necessary to update all contained images.
         * </summary>
         * 
         * <param name="size">The current rendering size.</param>
         */
        private void updateImageSources(Size size)
        {
            double fStart = getImageStartTime(size);
            double fDiff = getImageDiff(size);

            for (int i = 0; i < m_imageControls.Count; i++)
            {
                double fTime = fStart + i * fDiff;
                // No tolerance here, so every slot shows the nearest cached image even if it
                // belongs elsewhere.
                m_imageControls[i].Source = FindImageSourceForTimestamp(fTime, -1);

                // only fade in the image if we have it
                if (m_imageControls[i].Source != null)
                {
                    m_imageControls[i].Opacity = 0;
                    // Opacity is reset first so the fade-in always starts from invisible.
                    m_imageControls[i].BeginStoryboard(MainWindow.Instance.DefaultFadeInStoryboard);
                    m_loadingItems[i].BeginStoryboard(MainWindow.Instance.DefaultFadeOutStoryboard);
                }
            }
        }

        /**
         * <summary>
         * Starts the default resolver for updating and querying new preview images.
         * </summary>
         */
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void startResolver()
        {
            if(m_Worker != null)
            {
                // The old worker is flagged and dequeued so late results for the previous layout
                // are not applied.
                m_Worker.Aborted = true;
                ItemPreviewResolver.InstancePriority.DequeueItem(m_Worker);
            }

            m_Worker = null;

            // Check for zero length image
            if (Math.Abs(this.ActualWidth) < 0.01 || Math.Abs(this.ActualHeight) < 0.01)
                return;

            Size size = new Size(this.ActualWidth, this.ActualHeight);
            double fStart = getImageStartTime(size);
            double fDiff = getImageDiff(size);
            // Old images are cleared because their timestamps were taken at a different spacing.
            m_data.ClearVideoImages();

            m_Worker = new VideoItemDataWorker(m_data, fStart, 0, fDiff);

            ItemPreviewResolver.InstancePriority.EnqueueItem(m_Worker);
            // Moved to the front so the visible item's previews are produced before other queued
            // work.
            ItemPreviewResolver.InstancePriority.MoveToFront(m_Worker);
        }

        /**
         * <summary>
         * Sets the <see cref="VideoItemData"/> to the specified parameters.
         * </summary>
         * 
         * <see cref="VideoItemData.Init"/>
         */
        public void setVideoUri(Peru.Uri uri, double duration)
        {
            m_data.VideoItemData = new VideoItemData();
            m_data.VideoItemData.Init(uri, duration);
            this.startResolver();
        }

        /**
         * <summary>
         * Returns the assigned <see cref="VideoItemData"/>.
         * </summary>
         */
        public VideoItemData Data
        {
            get
            {
                return this.m_data.VideoItemData;
            }
        }

        /**
         * <summary>
         * Called when the timeline needs to be drawn.
         * </summary>
         * 
         * <param name="dc"></param>
         */
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Falls back to the desired size when Width or Height is unset (NaN) or unbounded.
            double width = this.Width;
            if (Double.IsNaN(width) || Double.IsInfinity(width))
            {
                width = this.DesiredSize.Width;
            }

            double height = this.Height;
            if (Double.IsNaN(height) || Double.IsInfinity(height))
            {
                height = this.DesiredSize.Height;
            }

            Rect rc = new Rect(0, 0, width, height);

            // Nearly transparent background so the control receives mouse and drop messages
            SolidColorBrush bgBrush = new SolidColorBrush(Colors.Green);
            // A fully transparent brush or no brush would let mouse and drop events pass through;
            // 0.01 keeps it hit-testable but invisible.
            bgBrush.Opacity = 0.01;
            Pen p = new Pen(new SolidColorBrush(Colors.Green), 0);
            dc.DrawRectangle(bgBrush, p, rc);
        }
    }
}
