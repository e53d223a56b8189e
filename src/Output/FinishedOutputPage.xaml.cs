/*
 * Final wizard page that shows how an output run ended and offers the next actions. It uses the
 * shared OutputPageData as its DataContext and holds the wizard and an error-return page through
 * weak references. On entry it hides the wizard navigation and, for Blu-ray and DVD output, also
 * the open-file and open-folder buttons, and it may show the marketing bar. Leaving the page hides
 * that bar again. CanLeavePage reports analytics for the chosen format and resolution. The close
 * and continue buttons navigate by briefly setting Next to the return page, calling NextPage and
 * then clearing Next.
 */
namespace MovieStudio.Output
{
    using Ash_Inet;
    using static Ash_Inet.Ash_Inet2;
    using Features = Codeman.Features;
    using Common;
    using MovieStudio.Classes;
    using MovieStudio.Controls;
    using MovieStudio.Interop.Profile;
    using MovieStudio.Output.Classes;
    using Peru;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for FinishedOutputPage.xaml
    /// </summary>
    public partial class FinishedOutputPage : BaseWizardPage
    {
        private OutputPageData m_data;

        /// <summary>
        /// Weak references keep this page from holding the wizard and the return page alive. Target
        /// can be null once they are collected, and the properties below return it unchanged.
        /// </summary>
        private WeakReference m_wizard;

        private WeakReference m_onErrorReturnPage;

        /// <summary>
        /// When this is null, CanLeavePage ends no module feature.
        /// </summary>
        private string featureModuleId = null;
 
        public FinishedOutputPage(OutputPageData data, Common.Wizard.Interfaces.IWizard wizard, IWizardPage onErrorReturnPage, string featureModuleId)
            : base(null)
        {
            InitializeComponent();

            this.featureModuleId = featureModuleId;

            m_wizard = new WeakReference(wizard);
            m_onErrorReturnPage = new WeakReference(onErrorReturnPage);

            m_data = data;
            this.DataContext = data;

            this.Loaded += new RoutedEventHandler(FinishedOutputPage_Loaded);
        }

        private void FinishedOutputPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the button text from the menu item text; the button is collapsed for the full
            // version.
            this.BuyNowButton.Content = AshInetManager.MenuItemsGetText((AinetMenuID)20);

            if (AshInetManager.RegistrationManagerIsFullVersion())
            {
                this.BuyNowButton.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowOpenProjectButton(bool bShow)
        {
            openTargetFileButton.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowOpenFolderButton(bool bShow)
        {
            openTargetFolderButton.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private IWizardPage OnErrorReturnPage
        {
            get
            {
                return (IWizardPage)m_onErrorReturnPage.Target;
            }
        }

        private Common.Wizard.Interfaces.IWizard Wizard
        {
            get
            {
                return (Common.Wizard.Interfaces.IWizard)m_wizard.Target;
            }
        }

        #region BaseWizardPage Members

        /// <summary>
        /// Always allows leaving the page. It first ends the module feature, then starts exactly
        /// one format feature. A Blu-ray or DVD subtype takes precedence and skips the resolution
        /// check. Otherwise AVI, MPEG-1/MPEG-2 or WMV is reported, followed by HD (for HD or
        /// SuperHD profiles) or SD. For example, an MPEG_2 output with a SuperHD profile starts
        /// both the MPG and the HD resolution features. Any other type or profile starts nothing
        /// for that part.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (this.featureModuleId != null)
            {
                AshInetManager.AnalyticsManagerEndFeature(this.featureModuleId);
            }

            if (m_data.SelectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.Bluray)
            {
                AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_FORMAT_BLURAY);
            }
            else if (m_data.SelectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.DVD)
            {
                AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_FORMAT_DVD);
            }
            else
            {
                if (m_data.SelectedMediaFormat.MediaFormatType == MediaFormat.MediaFormatTypeEnum.AVI)
                {
                    AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_FORMAT_AVI);
                }
                else if ((m_data.SelectedMediaFormat.MediaFormatType == MediaFormat.MediaFormatTypeEnum.MPEG_1) || (m_data.SelectedMediaFormat.MediaFormatType == MediaFormat.MediaFormatTypeEnum.MPEG_2))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_FORMAT_MPG);
                }
                else if (m_data.SelectedMediaFormat.MediaFormatType == MediaFormat.MediaFormatTypeEnum.WMV)
                {
                    AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_FORMAT_WMV);
                }

                if ((this.m_data.SelectedMediaFormatProfile.ProfileType == Profile.ProfileTypeEnum.HD) || (m_data.SelectedMediaFormatProfile.ProfileType == Profile.ProfileTypeEnum.SuperHD))
                {
                    AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_RESOLUTION_HD);
                }
                else if (m_data.SelectedMediaFormatProfile.ProfileType == Profile.ProfileTypeEnum.SD)
                {
                    AshInetManager.AnalyticsManagerStartFeature(Features.MOVIESTUDIO_OUTPUT_RESOLUTION_SD);
                }
            }
            
            
            
            return true;
        }

        public override string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDFinishedOutputPage;
            }
        }

        #endregion BaseWizardPage Members

        #region IWizardPage Members

        public override IWizardPage Next { get; set; }
        public override IWizardPage Prev { get; set; }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // workaround, don't want this view to handle navigation
            Wizard.HideNavigationControl(true);
            // Disc output hides both open buttons, overriding an earlier ShowOpenProjectButton or
            // ShowOpenFolderButton call made by the page's creator.
            if (m_data.SelectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.Bluray ||
                m_data.SelectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.DVD)
            {
                ShowOpenProjectButton(false);
                ShowOpenFolderButton(false);
            }
            Interop.Moviestudio.Instance.StopCancelAutoplay();

            // The marketing bar is shown only when the features enable it and the encode had no
            // error; OnLeave hides it again.
            if (Interop.Moviestudio.Instance.GetFeatures().EnableMarketingButtons)
            {
                MainWindow.Instance.ShowMarketingBar(!m_data.ErrorDuringEncode);
            }
        }

        public override void OnEntered(bool nextPage)
        {
            // Each image gets its own clone of the storyboard, so the two fade-ins run
            // independently. Both images are animated whichever of them is visible.
            successImage.BeginStoryboard(((Storyboard)this.Resources["FadeInIcon"]).Clone());
            errorImage.BeginStoryboard(((Storyboard)this.Resources["FadeInIcon"]).Clone());
        }

        public override void OnLeave(bool nextPage)
        {
            MainWindow.Instance.ShowMarketingBar(false);
        }
        #endregion IWizardPage Members

        /// <summary>
        /// Nothing happens when the target file no longer exists; otherwise its native path is
        /// passed to Process.Start.
        /// </summary>
        private void OpenTargetFile_Click(object sender, RoutedEventArgs e)
        {
            if (Peru.System.FileExists(m_data.GetTargetFileURI()))
            {
                Process.Start(Pathes.UriToNativePath(m_data.GetTargetFileURI()));
            }
        }

        private void OpenTargetFolder_Click(object sender, RoutedEventArgs e)
        {
            if (Peru.System.FolderExists(m_data.TargetDirectoryURI))
            {
                Process.Start(Pathes.UriToNativePath(m_data.TargetDirectoryURI));
            }
        }

        /// <summary>
        /// On error, Next points to the return page only for the NextPage call, and is then set
        /// back to null so later navigation does not reuse it. The navigation control and title are
        /// shown again after the move. On success, NextPage runs with Next as it currently stands.
        /// </summary>
        private void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            if (m_data.ErrorDuringEncode)
            {
                this.Next = OnErrorReturnPage;
                Wizard.NextPage();
                Wizard.ShowNavigationControl(true);
                Wizard.ShowTitle(true);
                this.Next = null;
            }
            else
            {
                Wizard.NextPage();
            }
        }

        private void SendErrorReport_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.SendReport("Error during encode", "Crash Report %APPNAME%", true);
        }

        /// <summary>
        /// Empty title and description leave the wizard title area with no page text.
        /// </summary>
        public override string WizardTitle
        {
            get { return string.Empty; }
        }

        public override string WizardDescription
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Unlike the error branch of CloseWindow_Click, this restores navigation and title before
        /// navigating, and it returns to the input page whether or not the encode failed.
        /// </summary>
        private void ContinueEditingWindow_Click(object sender, RoutedEventArgs e)
        {
            Wizard.ShowNavigationControl(true);
            Wizard.ShowTitle(true);
            this.Next = OnErrorReturnPage;
            Wizard.NextPage();
            this.Next = null;
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the buynow web target, passing the output page position as its parameter.
            AshInetManager.OpenWebTargetInBrowser2("buynow", "x-pos=outputpage");
        }
    }
}
