/*
 * Hosts the timeline editor inside a wizard whose first page is the editor itself. The editor is
 * followed by the output chain: format, profile, then quality or drive selection, output file,
 * encoding and finish. The editor control is created in the constructor, so the module members can
 * forward project load, save, commands and unsaved-change checks to it at once. The rest of the
 * wizard is built on the first Loaded event. From the editor, Abort returns to the startup window;
 * from any later page it jumps back to the editor.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Wizard;
using Ash_Lang2.Interop;
using MovieStudio.Classes;
using Peru;
using MovieStudio.Adav;
using MovieStudio.Adav.classes;
using MovieStudio.Interfaces;
using MovieStudio.Interop.ItemData;
using System.Collections.Generic;
using MovieStudio.Controls;
using MovieStudio.Dialogs;
using MovieStudio.Output;
using MovieStudio.Output.Classes;

namespace MovieStudio
{
    public partial class MainWindowWizard : UserControl, IMainWindowModule
    {
        #region Properties

        /// <summary>
        /// The constructor assigns this before the wizard exists, and every module member forwards
        /// to it.
        /// </summary>
        public MainWindowUserControl MainWindowUserControl
        {
            get { return this.m_mainWindowUserControl; }
            protected set { this.m_mainWindowUserControl = value; }
        }

        #endregion

        #region Private methods

        #region Constructors

        public MainWindowWizard()
        {
            InitializeComponent();
            
            // Created here rather than in the Loaded handler, so that the forwarding members have
            // a target even before the first Loaded event.
            this.MainWindowUserControl = new MainWindowUserControl(m_outputPageData);

            this.Loaded += new RoutedEventHandler(this.MainWindowWizard_Loaded);
        }

        #endregion

        private void MainWindowWizard_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again, for example when the control is shown again. The wizard is
            // built on the first Loaded only, so it keeps its handlers and the editor control keeps
            // a single parent.
            if (this.m_wizard != null)
            {
                return;
            }

            this.m_wizard = new DefaultWizard();
            this.m_wizard.PageChanged += this.m_wizard_PageChanged;
            WizardNavigationControl navigationControl = new WizardNavigationControl();
            this.m_wizard.NavigationControl = navigationControl;

            WizardTitle wizardTitle = new WizardTitle();
            this.m_wizard.Title = wizardTitle;

            this.m_wizard.HelpClick += this.wizard_HelpClick;
            this.m_wizard.FinishClick += this.wizard_FinishClick;
            this.m_wizard.AbortClick += this.wizard_AbortClick;

            // The editor gets the wizard only now, because the wizard does not exist before the
            // first Loaded.
            m_mainWindowUserControl.Wizard = m_wizard;

            SelectMediaFormatPage selectMediaFormatPage = null;
            // With one media format it is preselected and no format page is built, so the editor
            // links straight to the profile page below.
            if (this.m_outputPageData.MediaFormatList.Count == 1)
            {
                // Only one output type available
                this.m_outputPageData.SelectedMediaFormat = this.m_outputPageData.MediaFormatList[0];
            }
            else
            {
                selectMediaFormatPage = new SelectMediaFormatPage(this.m_outputPageData, wizardTitle.Data, navigationControl);
            }

            SelectMediaFormatProfilePage selectMediaFormatProfilePage = new SelectMediaFormatProfilePage(this.m_outputPageData, wizardTitle.Data);
            SelectEncodeQualityPage selectEncodeQualityPage = new SelectEncodeQualityPage(this.m_outputPageData, wizardTitle.Data);
            SelectOutputFilePage selectOutputFilePage = new SelectOutputFilePage(this.m_outputPageData, wizardTitle.Data);
            this.m_EncoderProgressPage = new EncoderProgressPage(this.m_outputPageData, this.m_burningData, this.m_wizard, this.m_mainWindowUserControl);
            FinishedOutputPage finishOutputPage = new FinishedOutputPage(this.m_outputPageData, this.m_wizard, this.m_mainWindowUserControl, Codeman.Features.MOVIESTUDIO_MODULE_CREATEMOVIE);

            // Its Next leads directly to encoding, so the route through drive selection skips the
            // quality and output file pages.
            DriveSelectionPage driveSelectionPage = new DriveSelectionPage(this.m_outputPageData, this.m_burningData, wizardTitle.Data);
            driveSelectionPage.Prev = selectMediaFormatPage;
            driveSelectionPage.Next = this.m_EncoderProgressPage;

            // Without a format page the editor's Next is the profile page. Otherwise the format
            // page comes between them and also receives the profile and drive pages as its
            // possible successors.
            if (selectMediaFormatPage == null)
            {
                this.m_mainWindowUserControl.Next = selectMediaFormatProfilePage;
                selectMediaFormatProfilePage.Prev = this.m_mainWindowUserControl;
            }
            else
            {
                this.m_mainWindowUserControl.Next = selectMediaFormatPage;
                selectMediaFormatPage.Prev = this.m_mainWindowUserControl;

                selectMediaFormatPage.SelectMediaFormatProfilePage = selectMediaFormatProfilePage;
                selectMediaFormatPage.DriveSelectionPage = driveSelectionPage;

                selectMediaFormatProfilePage.Prev = selectMediaFormatPage;
            }

            selectMediaFormatProfilePage.SelectEncodeQualityPage = selectEncodeQualityPage;
            selectMediaFormatProfilePage.DriveSelectionPage = driveSelectionPage;

            selectEncodeQualityPage.Prev = selectMediaFormatProfilePage;
            selectEncodeQualityPage.Next = selectOutputFilePage;

            selectOutputFilePage.Prev = selectEncodeQualityPage;
            selectOutputFilePage.Next = this.m_EncoderProgressPage;

            this.m_EncoderProgressPage.Next = finishOutputPage;

            // The editor is the first page, and nothing is linked before it here.
            this.m_wizard.CurrentPage = this.m_mainWindowUserControl;

            RootLayout.Children.Add(this.m_wizard);
        }

        /// <summary>
        /// Refreshes the navigation buttons for the newly shown page. The casts rely on the
        /// navigation control set in the Loaded handler.
        /// </summary>
        private void m_wizard_PageChanged(object sender, IWizardPage page)
        {
            DefaultWizard wizard = (DefaultWizard) sender;
            WizardNavigationControl navigationControl = (WizardNavigationControl)wizard.NavigationControl;

            navigationControl.UpdateWizardNavigation(page);
        }

        #endregion

        #region Wizard page handlers

        private void wizard_AbortClick(object sender, IWizardPage currentPage)
        {            
            // Only on the editor does Abort leave the module: after a Yes, the editor's OnLeave is
            // called with nextPage false and the startup window is shown.
            if (currentPage == this.m_mainWindowUserControl)
            {
                string messageBoxTitle = Lang._("MovieStudio.MainWindowWizard.Abort.Title", "Abort the process?");
                string messageBoxText = Lang._("MovieStudio.MainWindowWizard.Abort.Message", "Abort the process and go back to the start page? Any unsaved data will be lost.");
                if (MessageDialog.Show(messageBoxText, messageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (this.m_mainWindowUserControl != null)
                    {
                        this.m_mainWindowUserControl.OnLeave(false);
                    }
                    MainWindow.Instance.ShowStartupWindow();
                }
            }
            else
            {
                // On later pages Prev is pointed at the editor only for the PreviousPage call and
                // then restored, so the normal Back button still steps back one page. For example,
                // Abort on the quality page lands on the editor rather than on the profile page.
                IWizardPage prevPage = currentPage.Prev;
                currentPage.Prev = this.m_mainWindowUserControl;
                this.m_wizard.PreviousPage();
                currentPage.Prev = prevPage;
            }
        }

        private void wizard_HelpClick(object sender, string sHelpTopic)
        {
            MainWindow.Instance.ShowHelp(sHelpTopic);
        }

        private void wizard_FinishClick(object sender, RoutedEventArgs e)
        {                        
            MainWindow.Instance.ShowStartupWindow();
        }

        #endregion

        #region IMainWindowModule Members

        public void HandleMainCommand(MainCommands command)
        {
            this.m_mainWindowUserControl.HandleMainCommand(command);
        }

        public void LoadProject(List<ItemData> aItemDatas, ValueStore valueStore)
        {
            this.m_mainWindowUserControl.LoadProject(aItemDatas, valueStore);
        }

        public void SaveProject(out List<ItemData> aItemDatas, out ValueStore valueStore)
        {
            this.m_mainWindowUserControl.SaveProject(out aItemDatas, out valueStore);
        }

        public bool HasUnsavedChanges()
        {
            return this.m_mainWindowUserControl.HasUnsavedChanges();
        }

        /// <summary>
        /// m_EncoderProgressPage is null until the first Loaded builds the wizard. With no encoder
        /// page there is nothing to stop, so true is returned.
        /// </summary>
        public bool AbortRunningProcesses()
        {
            if (this.m_mainWindowUserControl != null)
            {
                this.m_mainWindowUserControl.OnLeave(false);
            }
            if (this.m_EncoderProgressPage != null)
            {
                return this.m_EncoderProgressPage.Abort();
            }
            return true;
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Shared by the editor and every output page built in the Loaded handler. Because it comes
        /// from a field initializer, the constructor can already hand it to the editor.
        /// </summary>
        private OutputPageData m_outputPageData = new OutputPageData(new List<ItemData>(), true);
        private BurningData m_burningData = new BurningData();

        private EncoderProgressPage m_EncoderProgressPage;
        private MainWindowUserControl m_mainWindowUserControl;

        private DefaultWizard m_wizard;

        #endregion
    }
}
