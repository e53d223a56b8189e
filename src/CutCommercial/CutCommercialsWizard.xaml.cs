/*
 * Hosts the commercial-cutting wizard as a main-window module. The constructor builds the pages,
 * links them into a Prev/Next chain and puts the wizard frame into the layout. The pages share the
 * same CutCommercialsPageData and OutputPageData instances, so values one page records are read by
 * later pages. LoadProject refills that shared data from a ValueStore and jumps straight to the
 * cutting page, and SaveProject writes the same keys back, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using MovieStudio.Controls;
using MovieStudio.Classes;
using MovieStudio.Dialogs;
using MovieStudio.Output;
using MovieStudio.Adav.classes;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interfaces;
using MovieStudio.Adav;
using MovieStudio.CutCommercial.Classes;
using MovieStudio.Output.Classes;
using MovieStudio.TimelinePanel;

using Ash_Lang2.Interop;
using Common;
using Common.Wizard;
using Common.Wizard.Interfaces;
using Peru;

namespace MovieStudio.CutCommercial
{
    public partial class CutCommercialsWizard : UserControl, IMainWindowModule
    {
        #region Private members

        // data source
        private BurningData m_burningData = new BurningData();

        /// <summary>
        /// Cut job state: source file, time range, duration and cut list, shared with the input and
        /// cutting pages and persisted by LoadProject and SaveProject.
        /// </summary>
        private CutCommercialsPageData m_data = new CutCommercialsPageData();

        /// <summary>
        /// Output settings shared by all output pages; the constructor reads its MediaFormatList to
        /// decide whether a format selection page is needed.
        /// </summary>
        private OutputPageData m_outputPageData =
            new OutputPageData(new List<ItemData>(), true);

        private DoCommercialCutsPage m_cutCommercialsPage;

        // wizard
        private DefaultWizard m_wizard;

        private EncoderProgressPage m_EncoderProgressPage;
        #endregion

        #region Constructor

        /// <summary> Default Constructor </summary>
        public CutCommercialsWizard()
        {
            InitializeComponent();

            // create wizard frame
            m_wizard = new DefaultWizard();

            m_wizard.PageChanged += this.m_wizard_PageChanged;
            WizardNavigationControl navigationControl = new WizardNavigationControl();
            m_wizard.NavigationControl = navigationControl;

            // initialize wizard
            WizardTitle wizardTitle = new WizardTitle();
            wizardTitle.Data.Image = MovieStudio.Classes.utils.getImageSourceFromResourceFile("/Resources/icon_cutcommercials.png");

            // create page instances
            SelectInputFilePage selectFilePage =
                new SelectInputFilePage(m_wizard, m_data, m_outputPageData, wizardTitle.Data);

            m_cutCommercialsPage =
                new DoCommercialCutsPage(m_data, m_outputPageData, wizardTitle.Data);

            m_cutCommercialsPage.Wizard = m_wizard;

            int nMediaFormatListCount = m_outputPageData.MediaFormatList.Count;

            // select media format, without asking select first item
            SelectMediaFormatPage selectMediaFormatPage = null;
            // With exactly one media format the choice is made here and no format page is created.
            // For example, a one-entry list selects entry 0, while a list of two or more entries
            // creates SelectMediaFormatPage, and so does an empty list.
            if (nMediaFormatListCount == 1)
            {
                m_outputPageData.SelectedMediaFormat = m_outputPageData.MediaFormatList[0];
            }
            else
            {
                selectMediaFormatPage = new SelectMediaFormatPage(m_outputPageData, wizardTitle.Data, navigationControl);
            }

            SelectMediaFormatProfilePage selectMediaFormatProfilePage =
                new SelectMediaFormatProfilePage(m_outputPageData, wizardTitle.Data);

            SelectEncodeQualityPage selectEncodeQualityPage =
                new SelectEncodeQualityPage(m_outputPageData, wizardTitle.Data);

            SelectOutputFilePage selectOutputFilePage =
                new SelectOutputFilePage(m_outputPageData, wizardTitle.Data);

            m_EncoderProgressPage = new EncoderProgressPage(m_outputPageData, m_burningData, m_wizard, m_cutCommercialsPage);
            FinishedOutputPage finishedPage = new FinishedOutputPage(m_outputPageData, m_wizard, m_cutCommercialsPage, Codeman.Features.MOVIESTUDIO_MODULE_CUT);

            DriveSelectionPage driveSelectionPage = new DriveSelectionPage(m_outputPageData, m_burningData, wizardTitle.Data);

            // When only one media format exists, selectMediaFormatPage is null at this point, so
            // the drive selection page gets a null Prev.
            driveSelectionPage.Prev = selectMediaFormatPage;
            driveSelectionPage.Next = m_EncoderProgressPage;

            // build page chain
            selectFilePage.Next = m_cutCommercialsPage;

            m_cutCommercialsPage.Prev = selectFilePage;

            // When the format page was skipped, the profile page follows the cutting page
            // directly. Otherwise the format page sits between them and is given references to the
            // profile and drive pages.
            if (selectMediaFormatPage == null)
            {
                m_cutCommercialsPage.Next = selectMediaFormatProfilePage;
                selectMediaFormatProfilePage.Prev = m_cutCommercialsPage;
            }
            else
            {
                m_cutCommercialsPage.Next = selectMediaFormatPage;
                selectMediaFormatPage.Prev = m_cutCommercialsPage;
                selectMediaFormatPage.SelectMediaFormatProfilePage = selectMediaFormatProfilePage;
                selectMediaFormatPage.DriveSelectionPage = driveSelectionPage;
                selectMediaFormatProfilePage.Prev = selectMediaFormatPage;
            }

            // The profile page receives references to both the quality page and the drive page,
            // and no Next is assigned to it here.
            selectMediaFormatProfilePage.SelectEncodeQualityPage = selectEncodeQualityPage;
            selectMediaFormatProfilePage.DriveSelectionPage = driveSelectionPage;

            selectEncodeQualityPage.Prev = selectMediaFormatProfilePage;
            selectEncodeQualityPage.Next = selectOutputFilePage;

            selectOutputFilePage.Prev = selectEncodeQualityPage;
            selectOutputFilePage.Next = m_EncoderProgressPage;

            m_EncoderProgressPage.Next = finishedPage;

            // set wizard critical data
            m_wizard.Title = wizardTitle;
            m_wizard.HelpClick += this.wizard_HelpClick;
            m_wizard.FinishClick += this.wizard_FinishClick;
            m_wizard.AbortClick += this.wizard_AbortClick;

            // show first page
            m_wizard.CurrentPage = selectFilePage;

            // add wizard to cutCommercialsWizard frame
            layoutRoot.Children.Add(m_wizard);
        }

        #endregion

        #region Event handlers

        private void m_wizard_PageChanged(object sender, IWizardPage page)
        {
            DefaultWizard senderWizard = (DefaultWizard)sender;
            // The casts assume the sender is a DefaultWizard whose NavigationControl is a
            // WizardNavigationControl, as set in the constructor; any other type throws
            // InvalidCastException.
            WizardNavigationControl navCtrl = (WizardNavigationControl)senderWizard.NavigationControl;

            navCtrl.UpdateWizardNavigation(page);
        }

        private void wizard_AbortClick(object sender, IWizardPage currentPage)
        {
            // Gets called only when the AbortButton is fired
            string szCaption = Lang._("MovieStudio.CutCommercialsWizard.Abort.Title", "Abort the process?");
            string szMessage = Lang._("MovieStudio.CutCommercialsWizard.Abort.Message", "Abort the process and go back to the start page? Any unsaved data will be lost.");
            // Answering No does nothing, so the wizard stays where it is. Yes stops the cutting
            // page's preview before the startup window is shown.
            if (MessageDialog.Show(szMessage, szCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (m_cutCommercialsPage != null)
                    m_cutCommercialsPage.StopPreview();

                // user don't want to save anything, show main window
                MainWindow.Instance.ShowStartupWindow();
            }
        }

        private void wizard_FinishClick(object sender, RoutedEventArgs e)
        {
            // Back to the start page
            MainWindow.Instance.ShowStartupWindow();
        }

        void wizard_HelpClick(object sender, string sHelpTopic)
        {
            MainWindow.Instance.ShowHelp(sHelpTopic);
        }
        #endregion

        #region IMainWindowModule members

        /// <summary> Loads project. </summary>
        public void LoadProject(List<ItemData> aItemDatas, ValueStore valueStore)
        {
            m_outputPageData.ItemDatas = aItemDatas;

            // Expects a "data" sub-store with the keys SaveProject writes.
            var data = valueStore.OpenSubStore("data", ValueStore.Access.Read);

            // initialize job data
            m_data.VideoStartTime = data.LoadDouble("VideoStartTime");
            m_data.VideoEndTime = data.LoadDouble("VideoEndTime");
            m_data.SourceFilename = new Peru.Uri(data.LoadString("SourceFilename", "file:///c:/"));
            m_data.SourceDuration = data.LoadDouble("SourceDuration");

            // Cutting items
            var cutsStore = data.OpenSubStore("cuttings", ValueStore.Access.Read);

            // Cuts are stored as numbered pairs start_0/end_0, start_1/end_1 and so on. Loading
            // stops at the first index where either value is missing (default -1) or negative. For
            // example, with pairs 0 and 1 present and pair 2 absent, two cuts are loaded; a gap at
            // index 1 drops every later pair.
            int nCuts = 0;
            // Cleared first so that a reload replaces the earlier cuts instead of appending to
            // them.
            m_data.Cuttings.Clear();
            while (true)
            {
                double fStart = cutsStore.LoadDouble("start_" + nCuts, -1);
                double fEnd = cutsStore.LoadDouble("end_" + nCuts, -1);
                if (fStart < 0 || fEnd < 0)
                    break;

                AdvCuttingTimelinePanel.Cutting cut = new AdvCuttingTimelinePanel.Cutting
                {
                    fStartTime = fStart,
                    fEndTime   = fEnd
                };
                m_data.Cuttings.Add(cut);

                nCuts++;
            }

            // EntryPoint ausgeben, falls der wizard wieder aufgemacht wird.
            m_cutCommercialsPage.OnEnter(true);

            // The cutting page is entered directly, skipping file selection. OnEnter is called
            // before it becomes the current page and OnEntered after, both with nextPage true.
            m_wizard.CurrentPage = m_cutCommercialsPage;

            m_cutCommercialsPage.OnEntered(true);
        }

        /// <summary> Saves project. </summary>
        public void SaveProject(out List<ItemData> aItemDatas, out ValueStore valueStore)
        {
            // no project data to save
            if (m_data.SourceFilename == null)
            {
                // No source file chosen yet: the result is an empty item list and an empty store
                // with no project type key.
                aItemDatas = new List<ItemData>();
                valueStore = ValueStore.CreateEmptyXmlValueStore();
                return;
            }

            // store the project settings
            m_cutCommercialsPage.UpdateInternalData();

            // save data
            aItemDatas = m_outputPageData.ItemDatas;

            // save cutting settings
            valueStore = ValueStore.CreateEmptyXmlValueStore();
            valueStore.StoreString(GlobalDefines.ProjectTypeKey, GlobalDefines.ProjectType_CutCommercials);

            var dataStore = valueStore.OpenSubStore("data", ValueStore.Access.Write);

            // save job data
            dataStore.StoreDouble("VideoStartTime", m_data.VideoStartTime);
            dataStore.StoreDouble("VideoEndTime", m_data.VideoEndTime);
            // Stored as the Uri's string form, which LoadProject turns back into a Peru.Uri.
            dataStore.StoreString("SourceFilename", m_data.SourceFilename.ToString());
            dataStore.StoreDouble("SourceDuration", m_data.SourceDuration);

            // Cutting items
            var cutsStore = dataStore.OpenSubStore("cuttings", ValueStore.Access.Write);

            // Writes the same numbered start_/end_ keys that LoadProject reads until the first
            // missing index, so a cut with a negative time would end loading at that index.
            for (int i = 0; i < m_data.Cuttings.Count; i++)
            {
                cutsStore.StoreDouble("start_" + i, m_data.Cuttings[i].fStartTime);
                cutsStore.StoreDouble("end_" + i, m_data.Cuttings[i].fEndTime);
            }
        }

        public void HandleMainCommand(MainCommands command)
        {
        }

        public bool HasUnsavedChanges()
        {
            return false;
        }

        public bool AbortRunningProcesses()
        {
            // Stops the preview first, then returns whatever the encoder progress page's Abort
            // reports.
            if (m_cutCommercialsPage != null)
                m_cutCommercialsPage.StopPreview();

            return m_EncoderProgressPage.Abort();
        }
        #endregion
    }
}
