using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Dialogs;
using MovieStudio.Adav.classes;
using MovieStudio.Output;
using MovieStudio.Output.Classes;
using MovieStudio.Classes.AccordionItems;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Classes.TransferItems;
using MovieStudio.CutCommercial.Classes;

using Ash_Lang2.Interop;
using MovieStudio.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common.FilesystemTreeview;
using Common;
using Common.Wizard.Interfaces;
using Peru;

namespace MovieStudio.CutCommercial
{
    /// <summary> Wizard page to select the input file for cutting commercials. </summary>
    public partial class SelectInputFilePage : BaseWizardPage
    {
        /// <summary>
        /// Shared logger for this page type; failures while restoring the start folder or probing
        /// the video are written here instead of being shown.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #region Private Members

        /// <summary> Databinding source. </summary>
        private CutCommercialsPageData m_data;

        /// <summary>
        /// Created in the Loaded handler, so it stays null until the page has been loaded once;
        /// OnLeave checks for that.
        /// </summary>
        private FolderTreeControl m_FolderTreeControl;

        /// <summary>
        /// Links the folder tree to the file list: the folder chosen in the tree decides which
        /// files are listed.
        /// </summary>
        private Treeview_FileList_EventBridge m_VideoItemsbridge;

        /// <summary> drag&drop-able filelistbox control. </summary>
        private DragDropFileListbox m_FileListBox;

        /// <summary> When true, the Next button is enabled. </summary>
        private bool m_bVideoValid;

        /// <summary> Recursive call detection.  </summary>
        private bool m_bInCanLeavePage;

        /// <summary> Reference to the wizard this page is added to. </summary>
        private System.WeakReference m_wizard;

        /// <summary> Data of the next page. </summary>
        private OutputPageData m_outputPageData;

        /// <summary>
        /// True only while a drag from outside the application carries at least one file the main
        /// window guesses it can open as video. It decides whether the drag handlers offer Copy or
        /// None.
        /// </summary>
        private bool m_bIsExternalDragging;
        /// <summary>
        /// Loaded can fire more than once, for example when the page is shown again. Without this
        /// flag the event handlers would be attached again and each drop or selection would be
        /// handled several times.
        /// </summary>
        private bool m_bHandlersRegistered;

        /// <summary>
        /// The file currently picked on this page. It is copied into the shared data only in
        /// CanLeavePage, so a change of selection never alters the job data by itself.
        /// </summary>
        private Peru.Uri m_SourceFileName;
        #endregion

        #region Constructor

        /// <summary> Default constructor </summary>
        public SelectInputFilePage(IWizard wizard,
                                   CutCommercialsPageData data,
                                   OutputPageData outputPageData,
                                   WizardTitle.WizardTitleData wizardTitleData) : base(wizardTitleData)
        {
            InitializeComponent();

            m_data = data;
            DataContext = data;

            m_outputPageData = outputPageData;

            // Held weakly so this page does not keep the wizard alive; Wizard returns null once
            // the wizard has been collected.
            m_wizard = new WeakReference(wizard);

            // There is no valid video file currently selected, so disable the next button
            m_bVideoValid = false;

            // Must be set, otherwise WPF never raises the Preview drag events handled below.
            AllowDrop = true;
            m_bIsExternalDragging = false;

            m_bInCanLeavePage = false;

            m_SourceFileName = null;
            // Building the file list and folder tree needs the controls from InitializeComponent
            // to be in place, so it is put off until the page is loaded.
            this.Loaded += new RoutedEventHandler(SelectInputFilePage_Loaded);
        }
        #endregion

        #region Private properties

        /// <summary>
        /// Can be null once the weakly held wizard is gone; every caller assumes it is still alive.
        /// </summary>
        private IWizard Wizard { get { return (IWizard)m_wizard.Target; } }
        #endregion

        /// <summary>
        /// Builds new list and tree helpers on every load. Handlers that point at the new objects
        /// are attached only on the first load, so SelectionChanged stays tied to the first file
        /// list.
        /// </summary>
        private void SelectInputFilePage_Loaded(object sender, RoutedEventArgs e)
        {
            // initialize temp filelist
            m_FileListBox = new DragDropFileListbox(
                filelistbox,
                new SimpleDirParser(),
                new Filetypes[] { Filetypes.Video },
                GlobalDefines.PREVIEWITEMTYPE_VIDEO,
                GlobalDefines.REG_LASTFOLDER_VIDEOITEMTREEVIEW_CUTCOMMERCIALS);

            m_VideoItemsbridge = new Treeview_FileList_EventBridge(m_FileListBox);

            m_FolderTreeControl = new FolderTreeControl(treeview, m_VideoItemsbridge);

            // Attach only once; see m_bHandlersRegistered.
            if (!m_bHandlersRegistered)
            {
                m_FileListBox.OnSendingItem += new ItemTransferHandler(m_FileListBox_OnSendingItem);
                filelistbox.SelectionChanged += new SelectionChangedEventHandler(filelistbox_SelectionChanged);
            }

            // The empty default makes selectFolderInTreeview fall back to the user's video folder.
            var sLastFolder = MainWindow.Instance.LoadString(GlobalDefines.REG_LASTFOLDER_VIDEOITEMTREEVIEW_CUTCOMMERCIALS, "");
            selectFolderInTreeview(sLastFolder);

            if (!m_bHandlersRegistered)
            {
                MouseLeave += Page_MouseLeave;

                PreviewDrop += Page_PreviewDrop;
                PreviewQueryContinueDrag += Page_PreviewQueryContinueDrag;
                PreviewDragEnter += Page_PreviewDragEnter;
                PreviewDragOver += Page_PreviewDragOver;
                PreviewDragLeave += Page_PreviewDragLeave;
            }
            // Set after both blocks have run, so the first load attaches everything and later
            // loads attach nothing.
            m_bHandlersRegistered = true;
        }

        /// <summary>
        /// The first enter decides whether the drag is accepted. Later enters over child elements
        /// keep that result and do not inspect the data again.
        /// </summary>
        private void Page_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Start a new external drag
            if (!m_bIsExternalDragging)
                m_bIsExternalDragging = StartExternalDragging(e);

            // Copy lets the user see that a drop is accepted; None shows the drop is refused.
            e.Effects = (m_bIsExternalDragging ? DragDropEffects.Copy : DragDropEffects.None);
            e.Handled = true;
        }


        /// <summary>
        /// Keeps the drag state when the pointer crosses child elements. The state is cleared on
        /// drop, on Esc or on mouse leave instead.
        /// </summary>
        private void Page_PreviewDragLeave(object sender, DragEventArgs e)
        {
            e.Effects = (m_bIsExternalDragging ? DragDropEffects.Copy : DragDropEffects.None);
            e.Handled = true;
        }

        private void Page_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = (m_bIsExternalDragging ? DragDropEffects.Copy : DragDropEffects.None);
            e.Handled = true;
        }

        /// <summary>
        /// Runs when an item is sent out of the file list. A video item is treated as the choice
        /// and moves on at once; any other kind of item is ignored.
        /// </summary>
        private void m_FileListBox_OnSendingItem(TransferObject ddo)
        {
            if (ddo is VideoItemTransferObject)
            {
                var videoUri = ((VideoItemTransferObject)ddo).videoUri;

                m_SourceFileName = videoUri;
                Wizard.NextPage();
            }
        }

        /// <summary>
        /// Esc cancels the drag and clears the external drag state, so the next drag is judged
        /// fresh.
        /// </summary>
        private void Page_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                // Cancel the drag and drop operation if the ESC key is pressed
                e.Action = DragAction.Cancel;

                ResetState();

                e.Handled = true;
            }
        }

        /// <summary>
        /// A drop that was refused is still marked handled, so child controls never receive it.
        /// </summary>
        private void Page_PreviewDrop(object sender, DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
            {
                e.Handled = true;
                return;
            }

            if (m_bIsExternalDragging)
            {
                // Only the first dropped file is used; any further files are ignored.
                if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
                {
                    StringCollection dropfiles = ((DataObject)e.Data).GetFileDropList();

                    if (dropfiles.Count > 0)
                    {
                        var videoUri = Pathes.NativePathToUri(dropfiles[0]);

                        m_SourceFileName = videoUri;
                        // NextPage runs CanLeavePage, which probes the dropped file before the
                        // page actually changes.
                        Wizard.NextPage();
                    }
                }

                ResetState();
            }

            e.Handled = true;
        }

        /// <summary>
        /// A mouse leave with the left button up means no drag is in progress, so any external drag
        /// state left behind is cleared.
        /// </summary>
        private void Page_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released)
                ResetState();
        }

        private void ResetState()
        {
            // Release any mouse capture
            Mouse.Capture(null);

            m_bIsExternalDragging = false;
        }

        /// <summary>
        /// Accepts the drag only if the first file looks like a video the main window can handle.
        /// This is a guess made without opening the file; the real check is checkVideo.
        /// </summary>
        private bool StartExternalDragging(DragEventArgs e)
        {
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList())
            {
                StringCollection dropfiles = ((DataObject)e.Data).GetFileDropList();

                if (dropfiles.Count > 0)
                {
                    var videoUri = Pathes.NativePathToUri(dropfiles[0]);

                    if (MainWindow.Instance.GuessCanHandleFile(videoUri, new Filetypes[] { Filetypes.Video }))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Falls back to the user's video folder when the stored value is empty, not a file URI, or
        /// no longer exists. Any failure is logged and the tree stays as it was.
        /// </summary>
        private void selectFolderInTreeview(string sLastFolder)
        {
            try
            {
                var startFolder = Peru.System.GetUserFilesFolder(Peru.System.UserFilesFolderTypes.USER_MYVIDEOFOLDER);

                if (!string.IsNullOrWhiteSpace(sLastFolder))
                {
                    var file = new Peru.Uri(sLastFolder);

                    // Only local file URIs are accepted; for other schemes the default folder is
                    // kept.
                    if (file.Scheme.Equals("file") && Peru.System.FolderExists(file))
                        startFolder = new Peru.Uri(sLastFolder);
                }

                m_FolderTreeControl.SelectFolder(startFolder);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Only the first newly added item counts. When the selection is cleared, the chosen file
        /// is dropped as well.
        /// </summary>
        private void filelistbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var videoPreview = (IUriBasedPreviewItem)e.AddedItems[0];
                m_SourceFileName = videoPreview.Uri;
            }
            else
            {
                m_SourceFileName = null;
            }
        }
        #region AWizardPage implementation

        /// <summary>
        /// Validate page when leaving page
        /// </summary>
        /// <param name="nextPage">True if user wants to go to next page, false otherwise</param>
        /// <returns>True if page can be left</returns>
        public override bool CanLeavePage(bool nextPage)
        {
            // Avoid recursive calls
            if (m_bInCanLeavePage)
                return false;

            m_bInCanLeavePage = true;

            // Runs for both directions, so going back with nothing chosen writes null into the
            // shared data.
            m_data.SourceFilename = m_SourceFileName;

            // source filename was set?
            if (nextPage && m_data.SourceFilename == null)
            {
                string szCaption = Lang._("MovieStudio.CutCommercials.SelectInputFilePage.NoFileSelected.Caption", "No valid input file selected");
                string szMessage = Lang._("MovieStudio.CutCommercials.SelectInputFilePage.NoFileSelected.Message", "Please select a valid input file.");
                MessageDialog.Show(szMessage, szCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                m_bInCanLeavePage = false;
                return false;
            }

            // check if the content, only if we should go to the next page and the content has not already been tested
            if (nextPage && !m_bVideoValid)
                MainWindow.Instance.RunLongOperationWithEndlessProgress(checkVideo);

            // if the video was checked and it is invalid show the warning
            if (nextPage && !m_bVideoValid)
            {
                string szCaption = Lang._("MovieStudio.CutCommercials.SelectInputFilePage.VideoNotValid.Caption", "Video file could not be opened");
                string szMessage = Lang._("MovieStudio.CutCommercials.SelectInputFilePage.VideoNotValid.Message", "The selected video file could not be opened. Please select another file.");
                MessageDialog.Show(szMessage, szCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                m_bInCanLeavePage = false;
                return false;
            }

            m_bInCanLeavePage = false;

            //  go to next page only if video has been tested and is valid
            return !nextPage || m_bVideoValid;
        }

        /// <summary>
        /// Runs under the progress display. A file counts as valid only if the preview item loads
        /// without an error. On success the duration and the best output settings are copied from
        /// it.
        /// </summary>
        private void checkVideo()
        {
            try
            {
                // Check if video can be loaded
                var videoPreview = new VideoPreviewItem(m_data.SourceFilename);
                videoPreview.EnsureItemInitializedNoProgress();

                m_bVideoValid = !videoPreview.Error;

                // on success take over the video values
                if (m_bVideoValid)
                {
                    // set internal video values
                    m_data.SourceDuration = videoPreview.Duration;

                    // The global output settings are chosen to match this one input video.
                    MainWindow.Instance.Settings = utils.GetOptimalSettings(new VideoPreviewItem[] { videoPreview });
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                m_bVideoValid = false;
            }
        }
        /// <returns> Help topic of this page. </returns>
        public override string HelpTopic { get { return GlobalDefines.HelpIDCutCommercialsSelectInputfile; } }

        /// <returns> Reference to next page. </returns>
        public override IWizardPage Next { get; set; }

        /// <returns> Reference to previous page. </returns>
        public override IWizardPage Prev { get; set; }

        /// <summary>
        /// Called before user comes to this page. Used to inform the page of new 
        /// user navigation.
        /// </summary>
        /// <param name="nextPage">
        /// True when the user comes from the previous page, false otherwise
        /// </param>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // There is no valid video file currently selected, so disable the Next button
            m_bVideoValid = false;
        }

        /// <summary>
        /// Takes over a file name that is already in the job data, for example from an opened
        /// project. It is cleared from the data at once and only written back when the page is
        /// left, so that the folder tree can show its folder.
        /// </summary>
        public override void OnEntered(bool nextPage)
        {
            // if there is a filename avaliable in job data, set it now
            if (m_data.SourceFilename != null)
            {
                m_SourceFileName = m_data.SourceFilename;
                m_data.SourceFilename = null;

                selectFolderInTreeview(m_SourceFileName.ParentFolderURI.ToString());
            }
        }

        /// <summary>
        /// Called after user leaves this page. This method can be overridden 
        /// to perform additional actions.
        /// </summary>
        /// <param name="nextPage">
        /// True when the user goes to the next page, false otherwise
        /// </param>
        public override void OnLeave(bool nextPage)
        {
            if (m_FolderTreeControl != null)
            {
                var startFolder = m_FolderTreeControl.GetSelectedFolder();

                // Save last folder
                var uri = startFolder.ToString();
                MainWindow.Instance.StoreString(GlobalDefines.REG_LASTFOLDER_VIDEOITEMTREEVIEW_CUTCOMMERCIALS, uri);
            }

            // Kept aside because clearing the file list might reset it through bindings. It is
            // written back right after.
            var sourceFilename = m_data.SourceFilename;

            // free resources
            if (m_FileListBox != null)
                m_FileListBox.ClearFileList();

            m_data.SourceFilename = sourceFilename;

            // Going back with no file chosen leaves the output page as it is.
            if (m_data.SourceFilename == null)
                return;

            // initialize output page
            string outputUri = m_data.SourceFilename.Filename;
            outputUri = outputUri.Substring(0, outputUri.Length - m_data.SourceFilename.FileExtension.Length);
            outputUri += "_cut";

            m_outputPageData.Filename = outputUri;
        }

        /// <returns> Title to display on page. </returns>
        public override string WizardTitle
        {
            get
            {
                return Lang._("MovieStudio.CutCommercial.SelectInputFilePage.Wizard.Title", "Select input file");
            }
        }

        /// <returns> Description to display on page. </returns>
        public override string WizardDescription
        {
            get
            {
                return Lang._("MovieStudio.CutCommercial.SelectInputFilePage.Wizard.Description", "Please select the input file on which you want to cut the commercials.");
            }
        }
        #endregion
    }
}
