/*
 * Builds and hosts a wizard that converts a list of input files into a chosen output format. The
 * constructor first creates the pages and gives them the shared m_data, m_outputPageData and title
 * data. It then links the pages through Prev/Next and the follow-up page properties, hooks the
 * wizard events and adds the wizard to layoutRoot. LoadProject and SaveProject round-trip the
 * input file URIs through a ValueStore under data/files, using the keys file_0, file_1 and so on.
 * AbortRunningProcesses passes the abort request on to the progress page.
 */
namespace MovieStudio.Convert
{
    using MovieStudio.Adav;
    using MovieStudio.Adav.classes;
    using MovieStudio.Classes;
    using MovieStudio.Convert.Classes;
    using MovieStudio.Controls;
    using MovieStudio.Dialogs;
    using MovieStudio.Interfaces;
    using MovieStudio.Interop.ItemData;
    using MovieStudio.Output;
    using MovieStudio.Output.Classes;
    using Peru;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Common;
    using Common.Wizard;
    using Ash_Lang2.Interop; 

    /// <summary>
    /// Interaction logic for ConvertWizard.xaml
    /// </summary>
    public partial class ConvertWizard : UserControl, IMainWindowModule
    {
        #region Construction

        /// <summary>
        /// Field initializers run before this body, so m_data, m_burningData and m_outputPageData
        /// already exist when they are handed to the pages below.
        /// </summary>
        public ConvertWizard()
        {
            InitializeComponent();

            // yeah! we need an explicit type here for our events!
            DefaultWizard oWizard = new DefaultWizard();
            WizardTitle oTitle = new WizardTitle();
            WizardNavigationControl oNavigationControl = new WizardNavigationControl();

            // The input files page shares m_data with the progress page, so the files picked here
            // are the ones the progress page converts.
            m_inputFilesPage = new InputFilesPage(m_data, m_outputPageData, oTitle.Data, GlobalDefines.HelpIDConverterSelectFilesPage, GlobalDefines.REG_LASTFOLDER_CONVERTSELECTFILES, false, false);
            var formatPage = new SelectMediaFormatPage(m_outputPageData, oTitle.Data, oNavigationControl);
            var profilePage = new SelectMediaFormatProfilePage(m_outputPageData, oTitle.Data);
            var qualityPage = new SelectEncodeQualityPage(m_outputPageData, oTitle.Data);
            qualityPage.EnableMultiFileDisplay = true;

            var targetFilePage = new SelectOutputFilePage(m_outputPageData, oTitle.Data);
            targetFilePage.OnlyOutputFolder = true;

            // The progress page gets the wizard and the input page as well as both data objects,
            // which ties it to the same file list and navigation.
            m_ConverterProgressPage = new ConverterProgressPage(m_data, m_outputPageData, oWizard, m_inputFilesPage);

            // m_inputFilesPage is passed as the page that CloseWindow_Click and
            // ContinueEditingWindow_Click return to. The module id is what CanLeavePage ends in
            // analytics.
            var finalPage = new FinishedOutputPage(m_outputPageData, oWizard, m_inputFilesPage, Codeman.Features.MOVIESTUDIO_MODULE_CONVERT);
            finalPage.ShowOpenProjectButton(false);

            var burnPage = new DriveSelectionPage(m_outputPageData, m_burningData, oTitle.Data);
            // Backing out of the burn page always returns to the format page, whether it was
            // reached from the format page or from the profile page.
            burnPage.Prev = formatPage;

            targetFilePage.SetOutputFilenameVisible(false);

            m_inputFilesPage.Next = formatPage;
            formatPage.Prev = m_inputFilesPage;
            // Instead of a fixed Next, the format and profile pages are given their possible
            // follow-up pages as properties. The fixed chain resumes at the quality page.
            formatPage.SelectMediaFormatProfilePage = profilePage;
            formatPage.DriveSelectionPage = burnPage;

            profilePage.Prev = formatPage;
            profilePage.SelectEncodeQualityPage = qualityPage;
            profilePage.DriveSelectionPage = burnPage;

            qualityPage.Prev = profilePage;
            qualityPage.Next = targetFilePage;

            targetFilePage.Prev = qualityPage;
            targetFilePage.Next = m_ConverterProgressPage;

            // The final page has no Next here; FinishedOutputPage sets one only for the moment of
            // an error or continue navigation.
            m_ConverterProgressPage.Next = finalPage;

            // register events
            oWizard.PageChanged += new PageController.PageChangedEventHandler(wizard_PageChanged);
            // wizard_PageChanged casts NavigationControl back to WizardNavigationControl, so this
            // assignment must stay of that type.
            oWizard.NavigationControl = oNavigationControl;
            oWizard.Title = oTitle;
            oWizard.HelpClick += new Common.Wizard.Delegates.HelpClickHandler(wizard_HelpClick);
            oWizard.FinishClick += new RoutedEventHandler(wizard_FinishClick);
            oWizard.AbortClick += new Common.Wizard.Delegates.AbortClickHandler(wizard_AbortClick);

            oWizard.CurrentPage = m_inputFilesPage;

            layoutRoot.Children.Add(oWizard);
            
        }

        #endregion Construction
        #region Wizard Event Handler

        /// <summary>
        /// Refreshes the navigation buttons for the page just shown; sender must be the
        /// DefaultWizard built in the constructor.
        /// </summary>
        private void wizard_PageChanged(object sender, IWizardPage page)
        {
            DefaultWizard oWizard = (DefaultWizard)sender;
            WizardNavigationControl nav = (WizardNavigationControl)oWizard.NavigationControl;
            nav.UpdateWizardNavigation(page);
        }
        /// <summary>
        /// Only a Yes answer leaves the wizard for the startup window. Any other answer keeps the
        /// current page and its data.
        /// </summary>
        private void wizard_AbortClick(object sender, IWizardPage currentPage)
        {
            string sCaption = Lang._("MovieStudio.ConvertWizard.Abort.Title", "Abort the process?");
            string sText = Lang._("MovieStudio.ConvertWizard.Abort.Message", "Abort the process and go back to the start page? Any unsaved data will be lost.");
            if( MessageDialog.Show(sText, sCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes )
            {
                MainWindow.Instance.ShowStartupWindow();
            }
        }//wizard_AbortClick()

        private void wizard_HelpClick(object sender, string sHelpTopic)
        {
            MainWindow.Instance.ShowHelp(sHelpTopic);
        }//wizard_HelpClick()

        private void wizard_FinishClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowStartupWindow();
        }//wizard_FinishClick()

        #endregion
 
        #region Shadow Project

        /// <summary>
        /// Keeps the given item list by reference, clears the current files and reads file_0,
        /// file_1 and so on until the first missing or empty entry. For example, with file_0 and
        /// file_1 stored and file_2 absent, two files are added, and an entry after a gap is never
        /// read. Files are added through AddURI on the input page rather than straight into
        /// m_data.Files.
        /// </summary>
        public void LoadProject(List<ItemData> aItemDatas, ValueStore valueStore)
        {
            // store reference
            m_outputPageData.ItemDatas = aItemDatas;

            ValueStore data = valueStore.OpenSubStore("data", ValueStore.Access.Read);
            ValueStore files = data.OpenSubStore("files", ValueStore.Access.Read);

            m_data.Files.Clear();

            int ii = 0;
            
            while( true )
            {
                string uri = files.LoadString("file_" + ii, string.Empty);
                if (string.IsNullOrEmpty(uri))
                    break;

                m_inputFilesPage.AddURI(new Peru.Uri(uri));
                ii++;
            }
        }//LoadProject()

        /// <summary>
        /// Writes the convert project type at the root and stores the file URIs with unbroken
        /// indices from 0, which is the layout LoadProject stops reading at the first gap of.
        /// </summary>
        public void SaveProject(out List<ItemData> aItemDatas, out ValueStore valueStore)
        {
            aItemDatas = m_outputPageData.ItemDatas;

            // create value store
            valueStore = ValueStore.CreateEmptyXmlValueStore();
            valueStore.StoreString(GlobalDefines.ProjectTypeKey, GlobalDefines.ProjectType_Convert);
            ValueStore store = valueStore.OpenSubStore("data", ValueStore.Access.Write);
            ValueStore files = store.OpenSubStore("files", ValueStore.Access.Write);
            for (int ii = 0; ii < m_data.Files.Count; ii++)
            {
                files.StoreString("file_" + ii, m_data.Files[ii].Uri.ToString());
            }
        }//SaveProject()

        #endregion


        #region IMainWindowModul Members

        public void HandleMainCommand(MainCommands command)
        {
        }//HandleMainCommand()

        public bool HasUnsavedChanges()
        {
            return false;
        }

        /// <summary>
        /// Returns true when there is no progress page; otherwise the result of the progress page's
        /// Abort decides it.
        /// </summary>
        public bool AbortRunningProcesses()
        {
            if( m_ConverterProgressPage == null ) return true;

            return m_ConverterProgressPage.Abort();
        }

        #endregion

        #region Members

        private InputFilesPage m_inputFilesPage;

        private ConverterProgressPage m_ConverterProgressPage;

        /// <summary>
        /// Input file list, shared between the input files page and the progress page.
        /// </summary>
        private ConverterPageData m_data = new ConverterPageData();

        private BurningData m_burningData = new BurningData();

        /// <summary>
        /// Output settings shared by every page; starts with an empty item list that LoadProject
        /// replaces.
        /// </summary>
        private OutputPageData m_outputPageData = new OutputPageData(new List<ItemData>(), false);

        #endregion Members

    }
}
