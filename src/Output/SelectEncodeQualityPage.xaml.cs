/*
 * Wizard page for picking encode quality, bound to the shared output data. While the page is shown
 * and the data reports more than one quality image, a timer cycles the preview. Each tick fades
 * the image out; when the fade completes, the image index is updated and the image fades back in.
 * The timer exists only between OnEntered and OnLeave. A flag switches between a single size label
 * and a per-file grid, and the description text follows that flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Ash_Lang2.Interop;
using Common;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Output.Classes;
using System.Windows.Threading;

namespace MovieStudio.Output
{
    public partial class SelectEncodeQualityPage : BaseWizardPage
    {
        public SelectEncodeQualityPage(OutputPageData data, WizardTitle.WizardTitleData wizardTitleData)
            : base(wizardTitleData)
        {
            InitializeComponent();
            this.data = data;
            this.DataContext = data;
            
            // Cloned so that the Completed handler below is attached to this page's own storyboard
            // and not to the shared default instance.
            this.m_fadeOutImage = MainWindow.Instance.DefaultFadeOutStoryboard.Clone();
            this.m_fadeOutImage.Completed += new EventHandler(this.m_fadeOutImage_Completed);
            // No handler is attached to the fade-in, so the shared instance is used directly.
            this.m_fadeInImage = MainWindow.Instance.DefaultFadeInStoryboard;

            this.EnableMultiFileDisplay = false;
        }

        /// <summary>
        /// Runs after each fade-out, so the index changes while the image is faded out and then
        /// fades back in.
        /// </summary>
        private void m_fadeOutImage_Completed(object sender, EventArgs e)
        {
            this.data.UpdateQualityImageIndex();
            this.image.BeginStoryboard(m_fadeInImage);
        }

        /// <summary>
        /// True when the per-file quality grid is shown instead of the single size label.
        /// </summary>
        public bool EnableMultiFileDisplay
        {
            get
            {
                return this.multiQualityDisplayGrid.Visibility == Visibility.Visible;
            }
            set
            {
                // Hidden is used rather than Collapsed, so both elements keep their layout space
                // and switching does not shift the page.
                this.estimatedFileSizeLabel.Visibility = value ? Visibility.Hidden : Visibility.Visible;
                this.multiQualityDisplayGrid.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        #region Wizard page

        public override bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public override string HelpTopic
        {
            get { return GlobalDefines.HelpIDOutputWizardSelectQualityPage; }
        }

        public override IWizardPage Next { get; set; }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
        }

        public override void OnEntered(bool nextPage)
        {
            // The return value of UpdateQualityImageIndex is used as the image count. With one
            // image or none, no timer starts and the preview stays still. The multi-file grid gets
            // a longer interval, 3 seconds instead of 2.
            int imageCount = this.data.UpdateQualityImageIndex();
            
            if (imageCount > 1)
            {
                this.m_timer = new DispatcherTimer();
                if (this.EnableMultiFileDisplay)
                {
                    this.m_timer.Interval = TimeSpan.FromSeconds(3.0f);
                }
                else
                {
                    this.m_timer.Interval = TimeSpan.FromSeconds(2.0f);
                }
                this.m_timer.Tick += new EventHandler(this.m_timer_Tick);
                this.m_timer.Start();
            }
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            this.image.BeginStoryboard(this.m_fadeOutImage);
        }

        /// <summary>
        /// Stops and drops the timer so ticks end once the page is left; OnEntered builds a new one
        /// on the next visit.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            if (this.m_timer != null)
            {
                this.m_timer.Stop();
                this.m_timer = null;
            }
        }

        public override IWizardPage Prev { get; set; }

        public override string WizardTitle
        {
            get { return Lang._("MovieStudio.Output.SelectEncodeQualityPage.Wizard.Title", "Select quality"); }
        }

        /// <summary>
        /// Uses the plural text while the per-file grid is shown.
        /// </summary>
        public override string WizardDescription
        {
            get
            {
                if (this.EnableMultiFileDisplay)
                {
                    return Lang._("MovieStudio.Output.SelectEncodeQualityPage.Wizard.Description.MultipleFiles", "Please select the encode quality for your video files.");
                }
                return Lang._("MovieStudio.Output.SelectEncodeQualityPage.Wizard.Description", "Please select the encode quality for your video file."); 
            }
        }

        #endregion

        #region Member variables

        private OutputPageData data;

        private DispatcherTimer m_timer;

        private Storyboard m_fadeOutImage;
        private Storyboard m_fadeInImage;

        #endregion
    }
}
