/*
 * Timeline control for a still picture. It tiles the picture across its width, and each tile gets
 * an opacity mask. Size changes and VideoImages notifications start a 100 ms DispatcherTimer, and
 * its tick redraws once and stops it. A burst of changes therefore causes a single redraw. One
 * constructor builds new item data from a URI and duration, and the other wraps existing data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MovieStudio.Interop.ItemData;
using System.ComponentModel;
using MovieStudio.Classes;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for PictureItem.xaml
    /// </summary>
    public partial class PictureItem : UserControl
    {
        public PictureItem(Peru.Uri uri,double fDuration)
        {
            InitializeComponent();
            DataContext = this;
            // Fills the PictureItemData instance created by the field initializer.
            m_data.Duration = fDuration;
            m_data.URI = uri;

            this.SizeChanged += new System.Windows.SizeChangedEventHandler(PictureItem_SizeChanged);

            this.Height = GlobalDefines.timeline_videoitem_height;

            m_updateImageTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_updateImageTimer.Tick += new EventHandler(m_updateImageTimer_Tick);
            m_data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
        }

        public PictureItem(PictureItemData data)
        {
            InitializeComponent();
            DataContext = this;
            // Replaces the instance from the field initializer, so the handler below is attached
            // to the caller's object.
            m_data = data;
            this.Height = GlobalDefines.timeline_videoitem_height;
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(PictureItem_SizeChanged);
            m_data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);

            m_updateImageTimer.Interval = TimeSpan.FromMilliseconds(100);
            m_updateImageTimer.Tick += new EventHandler(m_updateImageTimer_Tick);
        }

        private void m_updateImageTimer_Tick(object sender, EventArgs e)
        {
            updateImagesOnControl(new Size(ActualWidth,ActualHeight));
            // One-shot: the timer stops itself after each redraw.
            m_updateImageTimer.Stop();
        }

        private void PictureItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Stop then Start restarts the interval, so the redraw comes 100 ms after the last
            // resize.
            m_updateImageTimer.Stop();
            m_updateImageTimer.Start();

            this.InvalidateVisual();
        }
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(VideoItemDataDataContext.VideoImagesPropertyName))
            {
                // Unlike a resize, an image notification does not push back a pending redraw.
                if(!m_updateImageTimer.IsEnabled)
                    m_updateImageTimer.Start();
            }

        }






        private void updateImagesOnControl(Size size)
        {
            //Check if image is loaded
            if ((m_ActualImage == null))
            {
                // The picture is loaded once, on the first redraw, and cached for later ones.
                m_ActualImage = MovieStudio.Classes.utils.LoadImageWithFreeImage(m_data.URI);
            }
            // Example: a width of 350 with a 100-wide image gives 3 tiles; a control narrower than
            // the image still gets 1.
            int nNumImages = Math.Max(1, (int)(size.Width / m_ActualImage.Width));

            // The grid is rebuilt only when the tile count changes, so a resize that keeps the
            // count leaves the existing tiles.
            if (imageGrid.Children.Count != nNumImages)
            {
                imageGrid.Children.Clear();
                imageGrid.ColumnDefinitions.Clear();

                for (int i = 0; i < nNumImages; i++)
                {
                    ColumnDefinition colDef = new ColumnDefinition();
                    // Every column gets the same star weight, so the columns share the width
                    // equally.
                    colDef.Width = new GridLength(size.Width / nNumImages, GridUnitType.Star);
                    imageGrid.ColumnDefinitions.Add(colDef);
                }
                for (int i = 0; i < nNumImages; i++)
                {

                    Image image = new Image();
                    
                    image.Source = m_ActualImage;
                    // Each tile keeps the picture's own width and the fixed timeline height; the
                    // mask image is loaded again for every tile.
                    image.Width = m_ActualImage.Width;
                    image.Height = GlobalDefines.timeline_videoitem_height;
                    image.OpacityMask = new ImageBrush(MovieStudio.Classes.utils.getImageSourceFromResourceFile("/Resources/videoopacitymask.png", false));
                    
                    image.SetValue(Grid.ColumnProperty, i);
                    imageGrid.Children.Add(image);
                }
                if (nNumImages == 0)
                {
                    ContentControl cc = new ContentControl();
                    cc.Width = m_ActualImage.Width;
                    cc.Height = GlobalDefines.timeline_videoitem_height;
                    imageGrid.Children.Add(cc);
                }
            }
        }
        public string Caption
        {
            get { return m_data.URI.Filename; }
        }

        public ItemData Data
        {
            get { return m_data; }
        }
        private BitmapImage m_ActualImage;
        private PictureItemData m_data = new PictureItemData();


        private DispatcherTimer m_updateImageTimer = new DispatcherTimer();
    }
}
