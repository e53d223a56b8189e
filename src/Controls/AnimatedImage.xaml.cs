/*
 * Shows an image that cross-fades to its replacement, using two stacked images. The front image is
 * image0, and backgroundImage sits behind it. When Source changes, the old front picture moves to
 * the background and the new one goes in front. The FadeStoryboard then runs on the front image.
 * When that storyboard completes, the background is cleared. Setting FadeStoryboard keeps a
 * private clone, and its Completed event drives the clearing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MovieStudio.Controls
{
    /// <summary>
    /// Interaction logic for AnimatedImage.xaml
    /// </summary>
    public partial class AnimatedImage : UserControl
    {
        /// <summary>
        /// Holds the clone that is actually run, or null when no storyboard is set. In that case
        /// source changes swap the image without a fade.
        /// </summary>
        private Storyboard m_fadeStoryboard;

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(AnimatedImage), new PropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty FadeStoryboardProperty =
            DependencyProperty.Register("FadeStoryboard", typeof(Storyboard), typeof(AnimatedImage), new PropertyMetadata(null, OnFadeStoryboardChanged));

        public static void OnFadeStoryboardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var imageSwitcher = (AnimatedImage)d;
            var storyboard = (Storyboard)e.NewValue;

            // Clone to make sure we don't try to animate two targets at once
            if (storyboard != null)
            {
                imageSwitcher.m_fadeStoryboard = storyboard.Clone();
                imageSwitcher.m_fadeStoryboard.Completed += imageSwitcher.m_fadeStoryboard_Completed;
            }
            else
                imageSwitcher.m_fadeStoryboard = null;
        }

        public static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var imageSwitcher = (AnimatedImage)d;
            var newImage = (ImageSource)e.NewValue;

            // Re-setting the picture already in front does nothing, so the fade is not restarted.
            if (imageSwitcher.image0.Source == newImage)
                return;

            // This is captured before image0 changes, because the first image has nothing to fade
            // from.
            var firstImage = (imageSwitcher.image0.Source == null);
            int width = (int)imageSwitcher.image0.ActualWidth;
            int height = (int)imageSwitcher.image0.ActualHeight;

            // Before layout, image0 has zero size, so the old picture is not copied to the
            // background.
            if (width > 0 && height > 0)
            {
                // old image becomes background image
                imageSwitcher.backgroundImage.Source = imageSwitcher.image0.Source;
            }

            // new image replaces the image in the front
            imageSwitcher.image0.Source = newImage;

            // The storyboard runs only when a previous picture existed, so the first image appears
            // at once.
            if (!firstImage && imageSwitcher.m_fadeStoryboard != null)
                imageSwitcher.image0.BeginStoryboard(imageSwitcher.m_fadeStoryboard);
        }

        public AnimatedImage()
        {
            this.InitializeComponent();
        }

        // fade-storyboard had finished, so we can reset the background image
        private void m_fadeStoryboard_Completed(object sender, EventArgs e)
        {
            this.backgroundImage.Source = null;
        }

        public Storyboard FadeStoryboard
        {
            get { return (Storyboard)GetValue(FadeStoryboardProperty); }
            set { SetValue(FadeStoryboardProperty, value); }
        }

        /// <summary>
        /// Setting the image through this wrapper triggers OnSourceChanged, which starts the fade.
        /// </summary>
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

    }
}
