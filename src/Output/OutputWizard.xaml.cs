/*
 * Hosts an output wizard over OutputPageData built from the given item data. The constructor
 * writes default file name, quality and target directory, then binds that data as the DataContext.
 * On Loaded, the window builds the wizard, links its pages into a fixed chain, wires help, finish
 * and abort, and adds the wizard to RootLayout. A flag keeps the build from running twice. Abort
 * and Finish both close the window, and Help forwards the topic to the main window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Common;
using Common.Wizard;
using Common.Wizard.Delegates;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Interop.ItemData;
using MovieStudio.Output.Classes;

namespace MovieStudio.Output
{
	public partial class OutputWizard : AshWindowBase
	{
        private OutputPageData data;


        /// <summary>
        /// Set once the wizard is built, so a second Loaded builds no second wizard.
        /// </summary>
        private bool m_bHandlersRegistered = false;

        public OutputWizard(List<ItemData> itemDatas)
        {
            // style
            this.InitializeComponent();
            this.ResizeMode = ResizeMode.NoResize;

            // datacontext
            data = new OutputPageData(itemDatas, true);
            // The defaults are written before data becomes the DataContext, so the pages built
            // later on Loaded start from them.
            data.Filename = "out.avi";
            data.SelectedQuality = 50;
            data.TargetDirectoryURI = new Peru.Uri(@"file:///C:/temp/");
            this.DataContext = data;

            //
            // wizard setup
            //
            this.Loaded += new RoutedEventHandler(OutputWizard_Loaded);
        }

        private void OutputWizard_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_bHandlersRegistered)
                return;
            DefaultWizard wizard = new DefaultWizard();
            WizardTitle wizardTitle = new WizardTitle();
            WizardNavigationControl wizardNav = new WizardNavigationControl();

            wizard.NavigationControl = wizardNav;
            wizard.Title = wizardTitle;

            wizard.HelpClick += new HelpClickHandler(wizard_HelpClick);
            wizard.FinishClick += new RoutedEventHandler(wizard_FinishClick);
            wizard.AbortClick += new AbortClickHandler(wizard_AbortClick);


            // create pages
            SelectMediaFormatPage selectMediaFormatPage = null;
            // With exactly one format there is nothing to choose: it is selected directly, and
            // selectMediaFormatPage stays null, which picks the shorter chain below. With zero or
            // several formats, the selection page is built.
            if (data.MediaFormatList.Count == 1)
            {
                data.SelectedMediaFormat = data.MediaFormatList[0];
            }
            else
            {
                selectMediaFormatPage = new SelectMediaFormatPage(data, wizardTitle.Data, wizardNav);
            }

            SelectMediaFormatProfilePage selectMediaFormatProfilePage = new SelectMediaFormatProfilePage(data, wizardTitle.Data);
            SelectEncodeQualityPage selectEncodeQualityPage = new SelectEncodeQualityPage(data, wizardTitle.Data);
            SelectOutputFilePage selectOutputFilePage = new SelectOutputFilePage(data, wizardTitle.Data);
            // The progress and finished pages get no Prev link below, so backward navigation stops
            // at the output file page.
            EncoderProgressPage encoderProgressPage = new EncoderProgressPage(data, null, wizard, null);
            FinishedOutputPage finishedOutputPage = new FinishedOutputPage(data, wizard, null, null);

            // Both branches link the same pages in the order profile, quality, output file,
            // progress, finished. The only difference is whether the format page leads the chain
            // and becomes CurrentPage.
            if (selectMediaFormatPage == null)
            {
                selectMediaFormatProfilePage.Next = selectEncodeQualityPage;
                selectEncodeQualityPage.Prev = selectMediaFormatProfilePage;

                selectEncodeQualityPage.Next = selectOutputFilePage;
                selectOutputFilePage.Prev = selectEncodeQualityPage;

                selectOutputFilePage.Next = encoderProgressPage;
                encoderProgressPage.Next = finishedOutputPage;

                wizard.CurrentPage = selectMediaFormatProfilePage;
            }
            else
            {
                selectMediaFormatPage.Next = selectMediaFormatProfilePage;
                selectMediaFormatProfilePage.Prev = selectMediaFormatPage;
                selectMediaFormatProfilePage.Next = selectEncodeQualityPage;
                selectEncodeQualityPage.Prev = selectMediaFormatProfilePage;

                selectEncodeQualityPage.Next = selectOutputFilePage;
                selectOutputFilePage.Prev = selectEncodeQualityPage;

                selectOutputFilePage.Next = encoderProgressPage;
                encoderProgressPage.Next = finishedOutputPage;


                wizard.CurrentPage = selectMediaFormatPage;
            }

            // add wizard
            RootLayout.Children.Add(wizard);

            // Set after the wizard is added; a later Loaded then leaves this wizard and its
            // handlers in place.
            m_bHandlersRegistered = true;
        }



        private void wizard_AbortClick(object sender, Common.IWizardPage currentPage)
        {
            // The window closes whatever page the user aborted from, since currentPage is not
            // read.
            this.Close();
        }

        private void wizard_FinishClick(object sender, RoutedEventArgs e)
        {
            // close dialog
            this.Close();
        }

        private void wizard_HelpClick(object sender, string sHelpTopic)
        {
            // The topic comes from the wizard and is shown through the main window's static
            // Instance.
            MainWindow.Instance.ShowHelp(sHelpTopic);
        }
    }
}
