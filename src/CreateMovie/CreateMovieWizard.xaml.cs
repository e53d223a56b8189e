/*
 * Builds a themed-movie wizard in the constructor and places it in the layout root. The pages run
 * from input files to theme selection and the timeline editor, then through output settings,
 * encoding and a finish page. Pages share four data objects held in fields, so a choice made on
 * one page reaches later pages without being passed along. The page chain is linked through Prev
 * and Next, and the media format page is left out when only one format exists. Loading a project
 * refills the input list and theme and jumps straight to the editor, and saving writes the same
 * keys back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Wizard;
using Peru;

using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Interop.ItemData;
using Ash_Lang2.Interop;
using MovieStudio.Adav;
using MovieStudio.Adav.classes;
using MovieStudio.Convert;
using MovieStudio.CreateMovie.Classes;
using MovieStudio.Dialogs;
using MovieStudio.Interfaces;
using MovieStudio.Output;
using MovieStudio.Output.Classes;
using MovieStudio.Convert.Classes;
using System.Collections.Generic;

namespace MovieStudio.CreateMovie
{   
    public partial class CreateMovieWizard : UserControl, IMainWindowModule
    {
        #region Constructor

        public CreateMovieWizard()
        {
            InitializeComponent();            

            #region Create pages
            
            // The wizard is created first because the theme page, the editor control, and the
            // encoder and finish pages all take it as an argument.
            this.m_wizard = new DefaultWizard();
            this.m_wizard.PageChanged += this.m_wizard_PageChanged;
            
            WizardTitle wizardTitle = new WizardTitle();
            WizardNavigationControl navigationControl = new WizardNavigationControl();
            this.m_wizard.NavigationControl = navigationControl;

            // The shared data objects come from field initializers, which have already run before
            // this constructor body, so every page built here gets the same live instances.
            this.m_InputFilePage = new InputFilesPage(this.m_ConverterPageData, this.m_outputPageData, wizardTitle.Data, GlobalDefines.HelpIDCreateThemedMoviesSelectInputfiles, GlobalDefines.REG_LASTFOLDER_THEMESSELECTFILES, true, true);
            this.m_SelectThemePage = new SelectThemePage(this.m_wizard, this.m_ConverterPageData, this.m_ThemePageData, this.m_outputPageData, wizardTitle.Data);

            this.m_MainWindowUserControl = new MainWindowUserControl(this.m_outputPageData);
            this.m_MainWindowUserControl.Wizard = this.m_wizard;

            SelectMediaFormatPage selectMediaFormatPage = null;
            // With a single media format the choice is made here and no format page is built.
            // selectMediaFormatPage then stays null, and that null decides below how the editor is
            // linked forward.
            if(this.m_outputPageData.MediaFormatList.Count == 1)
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
            // Kept in a field because AbortRunningProcesses must reach it to stop encoding.
            this.m_EncoderProgressPage = new EncoderProgressPage(this.m_outputPageData, this.m_burningData, this.m_wizard, this.m_MainWindowUserControl);
            FinishedOutputPage finishOutputPage = new FinishedOutputPage(this.m_outputPageData, this.m_wizard, m_MainWindowUserControl, Codeman.Features.MOVIESTUDIO_MODULE_CREATEMOVIE);

            // Drive selection is reached from the profile page and, when it exists, from the
            // format page. From drive selection the wizard goes directly to encoding, skipping the
            // quality and output file pages.
            DriveSelectionPage driveSelectionPage = new DriveSelectionPage(this.m_outputPageData, this.m_burningData, wizardTitle.Data);
            driveSelectionPage.Prev = selectMediaFormatPage;
            driveSelectionPage.Next = this.m_EncoderProgressPage;

            this.m_InputFilePage.Next = this.m_SelectThemePage;
            
            this.m_SelectThemePage.Prev = this.m_InputFilePage;
            this.m_SelectThemePage.Next = this.m_MainWindowUserControl;
            
            this.m_MainWindowUserControl.Prev = this.m_SelectThemePage;
            // Without a format page the editor leads straight to the profile page. Otherwise the
            // format page sits between them and is also given the profile and drive pages as its
            // possible successors.
            if (selectMediaFormatPage == null)
            {
                this.m_MainWindowUserControl.Next = selectMediaFormatProfilePage;
                selectMediaFormatProfilePage.Prev = this.m_MainWindowUserControl;
            }
            else
            {
                this.m_MainWindowUserControl.Next = selectMediaFormatPage;
                selectMediaFormatPage.Prev = this.m_MainWindowUserControl;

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

            this.m_wizard.Title = wizardTitle;
            this.m_wizard.HelpClick += this.wizard_HelpClick;
            this.m_wizard.FinishClick += this.wizard_FinishClick;
            this.m_wizard.AbortClick += this.wizard_AbortClick;

            // The wizard opens on input file selection; LoadProject later moves it to the editor
            // instead.
            this.m_wizard.CurrentPage = this.m_InputFilePage;
            layoutRoot.Children.Add(this.m_wizard);
            #endregion
        }

        #endregion

        #region Properties

        public MainWindowUserControl MainWindowUserControl
        {
            get { return this.m_MainWindowUserControl; }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Refreshes the navigation buttons for the page just shown. The casts hold because this
        /// handler is only attached to the wizard built in the constructor, whose navigation
        /// control is a WizardNavigationControl.
        /// </summary>
        private void m_wizard_PageChanged(object sender, IWizardPage page)
        {
            DefaultWizard wizard = (DefaultWizard) sender;
            WizardNavigationControl navigationControl = (WizardNavigationControl) wizard.NavigationControl;
            
            navigationControl.UpdateWizardNavigation(page);
        }

        #endregion

        #region Wizard page handlers

        /// <summary>
        /// Asks for confirmation first. On Yes the editor's OnLeave is called with nextPage false
        /// before the startup window replaces this module; on No nothing changes.
        /// </summary>
        private void wizard_AbortClick(object sender, IWizardPage currentPage)
        {            
            // Confirm
            string messageBoxTitle = Lang._("MovieStudio.CutCommercialsWizard.Abort.Title", "Abort the process?");
            string messageBoxText = Lang._("MovieStudio.CutCommercialsWizard.Abort.Message", "Abort the process and go back to the start page? Any unsaved data will be lost.");
            if (MessageDialog.Show(messageBoxText, messageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (this.m_MainWindowUserControl != null)
                {
                    this.m_MainWindowUserControl.OnLeave(false);
                }
                MainWindow.Instance.ShowStartupWindow();
            }
        }

        private void wizard_FinishClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowStartupWindow();
        }

        private void wizard_HelpClick(object sender, string sHelpTopic)
        {
            MainWindow.Instance.ShowHelp(sHelpTopic);
        }

        #endregion        

        #region IMainWindowModule Members

        /// <summary>
        /// Restores a saved project. The item list goes to the shared output data, the input files
        /// and theme are read from the "data" store, and the wizard is then placed on the editor
        /// page.
        /// </summary>
        public void LoadProject(List<ItemData> aItemDatas, ValueStore valueStore)
        {            
            this.m_outputPageData.ItemDatas = aItemDatas;

            ValueStore dataStore = valueStore.OpenSubStore("data", ValueStore.Access.Read);
            ValueStore converterStore = dataStore.OpenSubStore("movies", ValueStore.Access.Read);

            // Cleared first so that files from earlier use do not remain next to the loaded ones;
            // the URIs are then added back through the input page.
            this.m_ConverterPageData.Files.Clear();
            int i = 0;
            // Keys are read as file_0, file_1 and so on until one is missing or empty. For
            // example, three saved files give file_0 to file_2; reading file_3 returns the empty
            // default and ends the loop. A gap in the numbering ends loading early.
            while (true)
            {
                string uriString = converterStore.LoadString("file_" + i, string.Empty);
                if (string.IsNullOrEmpty(uriString))
                {
                    break;
                }

                Peru.Uri uri = new Peru.Uri(uriString);
                this.m_InputFilePage.AddURI(uri);
                ++i;
            }

            // A missing theme key gives an empty theme text id.
            this.m_ThemePageData.ThemeTextId = dataStore.LoadString("Theme", "");

            // The editor's OnEnter and OnEntered are called by hand around the page switch, both
            // with nextPage true, since the editor is entered directly here and not from the theme
            // page.
            this.m_MainWindowUserControl.OnEnter(true);
            this.m_wizard.CurrentPage = this.m_MainWindowUserControl;
            this.m_MainWindowUserControl.OnEntered(true);
        }

        public void SaveProject(out List<ItemData> aItemDatas, out ValueStore valueStore)
        {
            // On the editor page the timeline is newer than the items it handed on when last left.
            aItemDatas = this.m_wizard.CurrentPage == this.m_MainWindowUserControl ? this.m_MainWindowUserControl.timelinePanel.GetAllItems() : this.m_outputPageData.ItemDatas;

            // A new store is built on each save, and the project type key marks it as this
            // module's kind of project.
            valueStore = ValueStore.CreateEmptyXmlValueStore();
            valueStore.StoreString(GlobalDefines.ProjectTypeKey, GlobalDefines.ProjectType_CreateMovieEx);

            ValueStore dataStore = valueStore.OpenSubStore("data", ValueStore.Access.Write);
            ValueStore converterStore = dataStore.OpenSubStore("movies", ValueStore.Access.Write);
            // Files are written with consecutive indices starting at 0, which is the layout the
            // loop in LoadProject expects.
            for (int i = 0; i < this.m_ConverterPageData.Files.Count; ++i)
            {
                converterStore.StoreString("file_" + i, this.m_ConverterPageData.Files[i].Uri.ToString());
            } 

            dataStore.StoreString("Theme", this.m_ThemePageData.ThemeTextId);
        }

        public void HandleMainCommand(MainCommands command)
        {
            this.m_MainWindowUserControl.HandleMainCommand(command);
        }

        public bool HasUnsavedChanges()
        {
            return false;
        }

        /// <summary>
        /// Leaves the editor with nextPage false, then returns whatever the encoder page's Abort
        /// reports. The encoder page always exists once the constructor has run.
        /// </summary>
        public bool AbortRunningProcesses()
        {
            if (this.m_MainWindowUserControl != null)
            {
                this.m_MainWindowUserControl.OnLeave(false);
            }
            return this.m_EncoderProgressPage.Abort();
        }

        #endregion

        #region Member variables

        private InputFilesPage m_InputFilePage;
        private SelectThemePage m_SelectThemePage;
        private MainWindowUserControl m_MainWindowUserControl;
        private EncoderProgressPage m_EncoderProgressPage;
        private DefaultWizard m_wizard;

        /// <summary>
        /// Shared only by the drive selection and encoder pages.
        /// </summary>
        private BurningData m_burningData = new BurningData();
        /// <summary>
        /// Holds the theme text id that the theme page uses and that LoadProject and SaveProject
        /// read and write.
        /// </summary>
        private ThemePageData m_ThemePageData = new ThemePageData("");
        /// <summary>
        /// Holds the input file list that the input page fills and SaveProject writes out.
        /// </summary>
        private ConverterPageData m_ConverterPageData = new ConverterPageData();
        /// <summary>
        /// Starts with an empty item list, which LoadProject replaces. It carries the format and
        /// profile choices through the output pages.
        /// </summary>
        private OutputPageData m_outputPageData = new OutputPageData(new List<ItemData>(), true);
        
        #endregion
    }
}
