/*
 * A wizard page where the user collects video files, and image files when allowed, into the shared
 * Files list. Files come from an open dialog, a click on the drop hint, or a drag from outside the
 * application. A storyboard shows or hides the drop hint as the list changes. While the page is
 * active, a one-second timer refreshes a bar showing how many items have finished loading. Moving
 * forward first initializes every item, then rejects an empty or all-invalid list and asks before
 * dropping invalid ones. Leaving passes the chosen files on to the global settings and to the
 * output page.
 */
using System;
using System.Windows; 
using System.Windows.Controls; 
using System.Windows.Input;
using System.Windows.Media.Animation;
using Common;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Interop; 
using Peru;
using System.Collections.Generic;
using System.Collections.Specialized;
using MovieStudio.Classes.AccordionItems;
using System.Linq;
using System.Windows.Threading;
using MovieStudio.Dialogs;
using Common.Logging.Interfaces;
using Common.Logging.Classes;    

namespace MovieStudio.Convert
{ 
    public partial class InputFilesPage : BaseWizardPage
    {
        /// <summary>
        /// The page's DataContext; its Files collection is the list every handler here reads and
        /// changes.
        /// </summary>
        private Convert.Classes.ConverterPageData m_data = null;
        private Output.Classes.OutputPageData m_outputPageData = null;
        /// <summary>
        /// True once the file drag in progress has been judged acceptable; it decides the drag
        /// effect and whether a drop adds files.
        /// </summary>
        private bool m_bIsExternalDragging;
        /// <summary>
        /// Loaded can fire again when the page is shown anew, so this stops the drag handlers from
        /// being added a second time.
        /// </summary>
        private bool m_bHandlersRegistered;
        private string m_sHelpId;
        private string m_sDefaultfolderId;
        private bool m_bPicturesAllowed;
        /// <summary>
        /// When true, AddURI skips its duplicate check, so the same file may appear more than once.
        /// </summary>
        private bool m_bMultipleFileAddingAllowed;
        /// <summary>
        /// Created in OnEnter and set to null in OnLeave, so it ticks only while the page is
        /// active.
        /// </summary>
        private DispatcherTimer m_updateProgressTimer = null;

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
      
        public InputFilesPage( Convert.Classes.ConverterPageData data,
                                 Output.Classes.OutputPageData outputPageData,
                                 WizardTitle.WizardTitleData titleData,
                                 string sHelpId,
                                 string sDefaultFolderId,
                                 bool bPicturesAllowed,
                                 bool bMultipleFileAddingAllowed) : base(titleData) 
        { 
            InitializeComponent();

            m_sHelpId = sHelpId;
            m_sDefaultfolderId = sDefaultFolderId;
            m_bPicturesAllowed = bPicturesAllowed;
            m_bMultipleFileAddingAllowed = bMultipleFileAddingAllowed;
            m_data = data;
            m_outputPageData = outputPageData;

            DataContext = data;
            AllowDrop = true;

            m_bIsExternalDragging = false;
            m_bHandlersRegistered = false;

            // Subscribed from construction on, so the drop hint follows adds, removals and moves
            // made before the page is shown.
            m_data.Files.CollectionChanged += Files_CollectionChanged;

            Loaded += InputFilesPage_Loaded;
        }

        private void InputFilesPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag is set after the check, so every later Loaded skips registration.
            if (m_bHandlersRegistered == false) {
                MouseLeave += Page_MouseLeave;

                PreviewDrop += Page_PreviewDrop;
                PreviewQueryContinueDrag += Page_PreviewQueryContinueDrag;
                PreviewDragEnter += Page_PreviewDragEnter;
                PreviewDragOver += Page_PreviewDragOver;
                PreviewDragLeave += Page_PreviewDragLeave;
            }
            m_bHandlersRegistered = true;
        }

        private void Files_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An empty list shows the drag-and-drop hint; any other count hides it.
            if (m_data.Files.Count == 0) {
                BeginStoryboard((Storyboard)Resources["showDragDrop"]);
            } else {
                BeginStoryboard((Storyboard)Resources["hideDragDrop"]);
            }
        }

        /// <summary>
        /// Sets the bar to the share of items no longer loading. For example, 4 files with 1
        /// loading gives 75. An empty list leaves the value as it was.
        /// </summary>
        private void updateProgressbar() {
            int filesCount = m_data.Files.Count;
            int filesLoadingCount = 0;

            foreach (VideoPreviewItem pItem in m_data.Files) {
                if (pItem.IsLoading) {
                    filesLoadingCount++;
                }
            }

            if (filesCount > 0) {
                progressBar.Value = (double)(filesCount - filesLoadingCount) / (double)filesCount * 100;
            }

            // Fades are started only from a nearly hidden or nearly opaque state, so the
            // per-second tick does not restart a fade that is already running.
            if ((filesLoadingCount > 0) && (progressBar.Opacity < 0.01)) {
                progressBar.BeginStoryboard(MainWindow.Instance.DefaultFadeInStoryboard);
            }

            if ((filesLoadingCount == 0) || (filesCount == 0)) {
                if (progressBar.Opacity > 0.9) {
                    progressBar.BeginStoryboard(MainWindow.Instance.DefaultFadeOutStoryboard);
                }
            }
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // Going back is never blocked here; only moving forward requires at least one file.
            if (nextPage && (m_data.Files.Count == 0)) {           
                string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Convert.InputFilesPage.NoFileAdded.Caption", "No files added");
                string sText = Ash_Lang2.Interop.Lang._("MovieStudio.Convert.InputFilesPage.NoFileAdded.Message", "Please add at least one supported file.");
                MessageDialog.Show(sText, sCaption,MessageBoxButton.OK,MessageBoxImage.Asterisk);
                return false;
            }

            if (nextPage) {
                // Initializes every item in turn. A failure in one item is logged and the loop
                // goes on, and it stops early if the application is shutting down.
                Action action = delegate() {
                    for (int i = 0; i < m_data.Files.Count; i++) {
                        try {
                            if (Application.Current == null) break;
                            m_data.Files[i].EnsureItemInitializedNoProgress();
                        } catch (Exception e) {
                            log.Exception(e);
                        }
                    }
                };
                MainWindow.Instance.RunLongOperationWithEndlessProgress(action);
            }

            // Refuses to leave the page in either direction while the application is shutting
            // down.
            if (Application.Current == null) return false;  

            if (nextPage) {
                int iErrorCount = 0;

                for (int i = 0; i < m_data.Files.Count; i++) {
                    if (m_data.Files[i].Error == true) {
                        iErrorCount++;
                    }
                }

                // The list is not empty at this point, so this means every file is invalid; for
                // example, 3 files with 3 errors block the page.
                if (iErrorCount >= m_data.Files.Count) {
                    string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Convert.InputFilesPage.NoValidFileAdded.Caption", "No valid files added");
                    string sText = Ash_Lang2.Interop.Lang._("MovieStudio.Convert.InputFilesPage.NoValidFileAdded.Message", "None of the selected files is supported. Please add at least one supported file");
                    MessageDialog.Show(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                if (iErrorCount > 0) {
                    string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Convert.InputFilesPage.InvalidFileAdded.Caption", "Some invalid files");
                    string sText = Ash_Lang2.Interop.Lang._("MovieStudio.Convert.InputFilesPage.InvalidFileAdded.Message", "Some of the selected files are not supported. Continue with the supported files?");
                    // Answering No keeps the user on the page with the list unchanged.
                    MessageBoxResult result = MessageDialog.Show(sText, sCaption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                        return false;
                    
                    
                    // Walks backwards so that removing an item does not shift the indices still to
                    // be visited.
                    for (int i = m_data.Files.Count -1; i >= 0; i--) {
                        if (m_data.Files[i].Error == true) {
                            m_data.Files.Remove(m_data.Files[i]);
                        }
                    }
                    
                    return true;
                    
                }
           
            }

           
            return true;
        }

        public override string HelpTopic {
            get {
                return m_sHelpId;
            }
        }

        /// <summary>
        /// The old timer is stopped before it is replaced, so two timers never tick at once.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            if (m_updateProgressTimer != null) m_updateProgressTimer.Stop();
            m_updateProgressTimer = new DispatcherTimer();
            m_updateProgressTimer.Interval = TimeSpan.FromSeconds(1);
            m_updateProgressTimer.Tick += m_updateProgressTimer_Tick;
            m_updateProgressTimer.Start();
        }

        void m_updateProgressTimer_Tick(object sender, EventArgs e)
        {
            updateProgressbar();
        }
        
        public override void OnEntered(bool nextPage)
        {
        }

        /// <summary>
        /// Runs for both directions. It computes the shared settings from the current items and
        /// gives the output page the file Uris for its quality images.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            if (m_updateProgressTimer != null) m_updateProgressTimer.Stop();
            m_updateProgressTimer = null;

            List<Peru.Uri> files = new List<Peru.Uri>();
            foreach (VideoPreviewItem item in m_data.Files) {
                files.Add(item.Uri);
            }
            MainWindow.Instance.Settings = MovieStudio.Classes.utils.GetOptimalSettings(m_data.Files.ToArray());
            m_outputPageData.LoadQualityImageSourceImagesFromFiles(files.ToArray());
        }

        public override IWizardPage Next {
            get;
            set;
        }

        public override IWizardPage Prev {
            get;
            set;
        }

        /// <summary>
        /// Offers images alongside videos only when pictures are allowed, and hands the chosen
        /// paths to the same routine used for drops.
        /// </summary>
        private void addMovieFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog();
            openDialog.Multiselect = true;
            openDialog.CheckFileExists = true;

            Filetypes[] types = new Filetypes[] { Filetypes.Video };
            if (m_bPicturesAllowed) {
                types = new Filetypes[] { Filetypes.Video, Filetypes.Image };
            }

            openDialog.Filter = MovieStudio.Classes.utils.GetFilterStringForFileTypes(types);
            openDialog.FilterIndex = 0;
          
            if (openDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                System.Collections.Specialized.StringCollection droppedFilePaths = new System.Collections.Specialized.StringCollection();
                droppedFilePaths.AddRange(openDialog.FileNames);
                HandleAddFiles(droppedFilePaths);
            }
        }

        /// <summary>
        /// Converts each path to a Uri and adds it. A result of -2 means unsupported and -1 means
        /// duplicate. After all files are processed, at most one message of each kind is shown, and
        /// the valid files in the batch are still added.
        /// </summary>
        public void HandleAddFiles(StringCollection files) {
            bool bAddedSameFile = false;
            bool bAddedNotSupportedFile = false;

            for (int i = 0; i < files.Count; i++) {
                Int32 iResult = AddURI(Peru.Pathes.NativePathToUri(files[i]));
                if (iResult == -2) {
                    bAddedNotSupportedFile = true;
                }
                if (iResult == -1) {
                    bAddedSameFile = true;
                }
            }

            if (bAddedNotSupportedFile) {
                string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Panelmessage.InvalidItems.Caption", "Item not supported");
                string sText = Ash_Lang2.Interop.Lang._("MovieStudio.Panelmessage.InvalidItems.Message", "One of the selected items is not supported.");
                MessageDialog.Show(sText, sCaption,MessageBoxButton.OK,MessageBoxImage.Asterisk);
            }
            if (bAddedSameFile) {
                string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Panelmessage.DuplicatedItems.Caption", "Item already added");
                string sText = Ash_Lang2.Interop.Lang._("MovieStudio.Panelmessage.DuplicatedItems.Message", "One of the selected items was already added to your collection.");
                MessageDialog.Show(sText, sCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Returns 0 when the file is added, -2 when it cannot be handled, and -1 when it is
        /// already listed and duplicates are not allowed. Duplicates are found by comparing the
        /// string forms of the Uris. A cached preview item for the same Uri is reused, so its
        /// loaded data is not built again.
        /// </summary>
        public Int32 AddURI(Peru.Uri uri) {
            Filetypes[] types = new Filetypes[] { Filetypes.Video };
            if (m_bPicturesAllowed) {
                types = new Filetypes[] { Filetypes.Video, Filetypes.Image };
            }

            if(MainWindow.Instance.GuessCanHandleFile(uri, types)) {
                if (!m_bMultipleFileAddingAllowed) {
                    for (int i = 0; i < m_data.Files.Count; i++) {
                        if (m_data.Files[i].Uri.ToString().CompareTo(uri.ToString()) == 0) {
                            return -1;
                        }
                    }
                }

                VideoPreviewItem newItem = VideoPreviewItemCache.Instance.GetCachedItem(uri);
                if (newItem == null) {
                    newItem = new VideoPreviewItem(uri);
                }
                m_data.Files.Add(newItem);
            } else {
                return -2;
            }
            return 0;
        }

        private void MoveUpItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The first item, at index 0, stays where it is.
            int iIndex = m_data.Files.IndexOf((VideoPreviewItem)e.Parameter);
            if (iIndex > 0) {
                m_data.Files.Move(iIndex, iIndex - 1);
            }
        }

        private void MoveDownItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int iIndex = m_data.Files.IndexOf((VideoPreviewItem)e.Parameter);
            // The last item stays where it is.
            if (iIndex < m_data.Files.Count - 1) {
                m_data.Files.Move(iIndex, iIndex + 1);
            }
        }

        private void DeleteItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Removing an item raises CollectionChanged, which brings the drop hint back once the
            // list is empty.
            m_data.Files.Remove((VideoPreviewItem)e.Parameter);
        }

        public override String WizardTitle
        {
            get {
                return Ash_Lang2.Interop.Lang._("MovieStudio.InputFilesPage.Title", "Select input files");
            }
        }

        public override String WizardDescription {
            get {
                return Ash_Lang2.Interop.Lang._("MovieStudio.InputFilesPage.Description", "Please select your input files.");
            }
        }

        private void DragDropItemsInHere_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The handler ignores its event arguments, so passing null opens the same file dialog.
            addMovieFile_Click(sender, null);
        }

        private void Page_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // The drag is judged once, on the first DragEnter; later enters keep that decision
            // until ResetState clears it.
            if (!m_bIsExternalDragging) {
                m_bIsExternalDragging = StartExternalDragging(e);
            }
            
            // The Move effect tells the source the drop is accepted, and None shows the no-drop
            // cursor.
            e.Effects = m_bIsExternalDragging ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void Page_PreviewDragLeave(object sender, DragEventArgs e)
        {
            e.Effects = m_bIsExternalDragging ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void Page_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = m_bIsExternalDragging ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void Page_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Escape cancels the drag and clears the page's drag state, so the next drag is judged
            // afresh.
            if (e.EscapePressed == true) {
                e.Action = DragAction.Cancel;
                ResetState();
                e.Handled = true;
            }
        }

        private void Page_PreviewDrop(object sender, DragEventArgs e)
        {
            // A drag judged unacceptable is swallowed without adding anything.
            if (e.Effects == DragDropEffects.None) {
                e.Handled = true;
                return;
            }

            if (m_bIsExternalDragging) {
                // Only file lists are taken; ResetState runs whether or not files were added.
                if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList()) {
                    StringCollection droppedFilePaths = ((DataObject)e.Data).GetFileDropList();
                    HandleAddFiles(droppedFilePaths);
                }
                ResetState();
            }

            e.Handled = true;
        }

        private void Page_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving with the button up means no drag is still held, so the drag state is cleared
            // for the next one.
            if (e.LeftButton == MouseButtonState.Released) {
                ResetState();
            }
        }

        private void ResetState()
        {
            // Releases any mouse capture and clears the flag, so the next DragEnter evaluates the
            // data again.
            Mouse.Capture(null);
            m_bIsExternalDragging = false;
        }

        private bool StartExternalDragging(DragEventArgs e)
        {
            // Only the first dropped path is checked. For example, a movie followed by an
            // unsupported file is accepted here, and the second file is reported later by
            // HandleAddFiles.
            if (e.Data is DataObject && ((DataObject)e.Data).ContainsFileDropList()) {
                StringCollection droppedFilePaths = ((DataObject)e.Data).GetFileDropList();

                if (droppedFilePaths.Count > 0) {
                    Peru.Uri uri = Pathes.NativePathToUri(droppedFilePaths[0]);
                    Filetypes[] types = new Filetypes[] { Filetypes.Video };
                    if (m_bPicturesAllowed) {
                        types = new Filetypes[] { Filetypes.Video, Filetypes.Image };
                    }

                    if (MainWindow.Instance.GuessCanHandleFile(uri, types)) {
                        return true;
                    }
                }
            }

            return false;
        }
        
    }
}
