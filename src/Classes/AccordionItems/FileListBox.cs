/*
 * Keeps a WPF accordion list box in step with a directory parser. The parser gets this object as
 * its listener and is started once the list box is wired up; it then reports created, renamed and
 * deleted files, which become, update or remove preview items in an observable collection that is
 * the list's ItemsSource. Preview items are built by reflection from a configured type whose
 * constructor takes a Uri, an EffectXml or an overlay type, and video items may come from a cache
 * instead. Selection is mirrored both ways between the list's selection and each item's Selected
 * flag. Double-clicked or transferred items become transfer objects raised through OnSendingItem,
 * after which the parser's current folder is stored under the given key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Common.Logging.Interfaces;
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Classes.TransferItems;
using MovieStudio.Interop;
using MovieStudio.Interop.EffectXml;
using MovieStudio.Interop.Video;
using Peru;
using Common.Logging.Classes;
using MovieStudio.TimelinePanel;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Uri = Peru.Uri;

namespace MovieStudio.Classes.AccordionItems
{
    public class FileListBox : IFileListBox, IMainDirParserListener
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        protected AccordionListbox.AccordionListbox m_ListBox;
        /// <summary>
        /// File types handed to MainWindow.Instance.GuessCanHandleFile, both to filter files
        /// reported as created and in GuessCanHandleFile below.
        /// </summary>
        private Filetypes[] m_AllowedFiletypes;
        /// <summary>
        /// Type instantiated with Activator.CreateInstance; it needs a public constructor taking a
        /// Uri, an EffectXml or an OverlayType, matching the add method used, or creation is logged
        /// and yields null.
        /// </summary>
        private Type m_PreviewItemType;
        private IDirParser m_DirectoryParser;
        /// <summary>
        /// Key under which the current folder's Uri string is saved through
        /// MainWindow.Instance.StoreString.
        /// </summary>
        private String m_sLastFolderKey;

        public event ItemTransferHandler OnSendingItem;
        /// <summary>
        /// Bound as the list's ItemsSource, so changes made from worker or parser threads go
        /// through m_ListBox.Dispatcher.
        /// </summary>
        ObservableCollection<IPreviewItem> listBoxItems = new ObservableCollection<IPreviewItem>();

        /// <summary>
        /// The parser may be null; then no initial parse runs and SetCurrentFolderUri returns
        /// false. ListBoxInitInitial is called last, after m_ListBox and its ItemsSource are set,
        /// because the listener callbacks use both.
        /// </summary>
        public FileListBox(AccordionListbox.AccordionListbox listBox, IDirParser parser, Filetypes[] allowedFiletypes, Type previewItemtype, String sLastFolderKey)
        {
            m_sLastFolderKey = sLastFolderKey;
            m_DirectoryParser = parser;

            if (m_DirectoryParser != null)
            {
                m_DirectoryParser.SetListener(this);
            }

            m_PreviewItemType = previewItemtype;
            m_AllowedFiletypes = allowedFiletypes;

            m_ListBox = listBox;
            m_ListBox.ItemsSource = listBoxItems;

            // The final true registers the handlers for handled events too, so selection and
            // double-click are seen even when an inner control has already marked them handled.
            m_ListBox.AddHandler(System.Windows.Controls.ListBoxItem.SelectedEvent, new System.Windows.RoutedEventHandler(this.ListBoxItemSelected), true);
            m_ListBox.AddHandler(System.Windows.Controls.ListBoxItem.UnselectedEvent, new System.Windows.RoutedEventHandler(this.ListBoxItemUnSelected), true);
            m_ListBox.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(ListBoxItemDoubleClicked), true);
            m_ListBox.OnItemTransfer += new AccordionListbox.AccordionListbox.ItemTransferHandler(m_ListBox_OnItemTransfer);

            ListBoxInitInitial();
        }

        private void ListBoxItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            // Reuses the transfer path; whatever the helper returns that is not a ListBoxItem is
            // dropped by the cast in m_ListBox_OnItemTransfer.
            m_ListBox_OnItemTransfer(utils.GetListBoxItemFromVisualItem(e.OriginalSource, m_ListBox));
        }

        /// <summary>
        /// Runs only after a successful transfer; when the parser reports no current folder,
        /// nothing is stored.
        /// </summary>
        protected void HandleStoreCurrentFolder()
        {
            Uri sRetCurrentFolder = m_DirectoryParser.GetCurrentFolderUri();

            if (sRetCurrentFolder != null)
            {
                // save new current folder according to requelts of the resulting folder-Uri
                String sTextToStore = sRetCurrentFolder.ToString();
                MainWindow.Instance.StoreString(m_sLastFolderKey, sTextToStore);
            }
        }

        /// <summary>
        /// With no OnSendingItem subscriber it returns before any work, so no folder is stored
        /// either. When the factory returns null for the item, the codec error is shown and the
        /// folder is not stored.
        /// </summary>
        void m_ListBox_OnItemTransfer(object sender)
        {
            if (OnSendingItem == null)
            {
                return;
            }
            else
            {
                ListBoxItem item = sender as ListBoxItem;

                if (item != null)
                {
                    IPreviewItem previewItem = item.Content as IPreviewItem;

                    if (previewItem != null)
                    {
                        TransferObject transfer = TransferObjectFactory.createFromPreviewItem(previewItem);

                        if (transfer != null)
                        {
                            OnSendingItem(transfer);
                            HandleStoreCurrentFolder();
                        }
                        else
                        {
                            MainWindow.Instance.ShowCodecError();
                        }
                    }
                }
            }
        }

        protected void ListBoxInitInitial()
        {
            if (m_DirectoryParser != null)
            {
                m_DirectoryParser.ParserInitInitial();
            }
        }

        /// <summary>
        /// Mirrors an item's Selected flag into the list. In multi-selection modes the item is
        /// added to or removed from SelectedItems; in Single mode only a true value sets
        /// SelectedItem, and a false value leaves the selection as it is.
        /// </summary>
        void previewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Selected"))
            {
                IPreviewItem item = sender as IPreviewItem;

                if (m_ListBox.SelectionMode != SelectionMode.Single)
                {
                    if (item.Selected)
                    {
                        m_ListBox.SelectedItems.Add(item);
                    }
                    else
                    {
                        m_ListBox.SelectedItems.Remove(item);
                    }
                }
                else if (item.Selected)
                {
                    m_ListBox.SelectedItem = item;
                }
                
            }
        }

        /// <summary>
        /// Copies the container's routed Selected event into the content's Selected flag, the
        /// reverse of previewItem_PropertyChanged.
        /// </summary>
        private void ListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                IPreviewItem content = item.Content as IPreviewItem;
                if (content != null)
                {
                    content.Selected = true;
                }
            }
        }

        private void ListBoxItemUnSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                IPreviewItem content = item.Content as IPreviewItem;
                if (content != null)
                {
                    content.Selected = false;
                }
            }
        }

        /// <summary>
        /// Logs the folder, then forwards it to the parser and returns its result; without a parser
        /// it returns false, and a null folder is forwarded without logging.
        /// </summary>
        public Boolean SetCurrentFolderUri(Uri folder)
        {
            if (folder != null)
            {
                log.Info("switching fileListBox to folder: " + folder.ToString());
            }

            if (m_DirectoryParser != null)
            {
                return m_DirectoryParser.SetCurrentFolderUri(folder);
            }
            else
            {
                return false;
            }
        }

        public void OnFileDeleted(Uri uri)
        {
            // The loop runs over a copy taken on the list box's thread, which may change the list
            // meanwhile.
            foreach (IPreviewItem item in m_ListBox.Dispatcher.Invoke(() => new List<IPreviewItem>(listBoxItems)))
            {
                // Only Uri-based items can match; effect and overlay items are skipped.
                IUriBasedPreviewItem uriItem = item as IUriBasedPreviewItem;

                // Only the first matching item is removed.
                if (uriItem != null && uriItem.Uri.Equals(uri))
                {
                    // Invoke is synchronous, so the item is gone from the collection before the
                    // loop breaks.
                    m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { listBoxItems.Remove(uriItem); }));
                    break;
                }
            }
        }

        /// <summary>
        /// Any exception, such as a missing EffectXml constructor, is logged and gives null; so
        /// does an instance that does not implement IEffectXmlBasedPreviewItem.
        /// </summary>
        private IEffectXmlBasedPreviewItem createEffectXmlBasedPreviewItem(EffectXml xml)
        {
            Object item = null;

            try
            {
                item = Activator.CreateInstance(m_PreviewItemType, new object[] { xml });
            }
            catch (Exception e)
            {
                log.Exception(e);
                item = null;
            }

            return item as IEffectXmlBasedPreviewItem;
        }

        /// <summary>
        /// For the video preview type a cached item for the Uri is returned as it is; otherwise a
        /// new instance is built from the Uri. Exceptions are logged and give null.
        /// </summary>
        private IUriBasedPreviewItem createUriBasedPreviewItem(Uri uri)
        {
            Object item = null;

            try
            {
                IUriBasedPreviewItem previewItem = null;

                // Compares Type objects, so only that exact type uses the cache, not subclasses of
                // it.
                if (m_PreviewItemType == GlobalDefines.PREVIEWITEMTYPE_VIDEO)
                {
                    previewItem = VideoPreviewItemCache.Instance.GetCachedItem(uri);
                }

                if (previewItem != null)
                {
                    return previewItem;
                }

                item = Activator.CreateInstance(m_PreviewItemType, new object[] { uri});
            }
            catch (Exception e)
            {
                log.Exception(e);
                item = null;
            }

            return item as IUriBasedPreviewItem;
        }


        /// <summary>
        /// Same pattern as the other factories, with an OverlayType constructor argument; failures
        /// are logged and give null.
        /// </summary>
        private OverlayPreviewItem createOverlayPreviewItem(OverlayPreviewItem.OverlayType type)
        {
            Object item = null;
         
            try
            {
                item = Activator.CreateInstance(m_PreviewItemType, new object[] { type });
            }
            catch (Exception e)
            {
                log.Exception(e);
                item = null;
            }

            return item as OverlayPreviewItem;
        }

        /// <summary>
        /// A file is taken only if its type is allowed and its parent folder equals the parser's
        /// current folder. The item is built on the calling thread; only the insertion and
        /// selection run on the dispatcher. Exceptions are logged, not thrown.
        /// </summary>
        private void handleOnFileCreated(Uri newUri)
        {
            if (MainWindow.Instance.GuessCanHandleFile(newUri, m_AllowedFiletypes))
            {
                try
                {
                    // check wether added file is realy part of currentFolder
                    if (m_DirectoryParser != null && m_DirectoryParser.GetCurrentFolderUri().Equals(Pathes.GetParentFolderUri(newUri)))
                    {
                        IUriBasedPreviewItem newItem = createUriBasedPreviewItem(newUri);
                        
                        newItem.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);

                        m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Inserts before the first item whose label String.Compare ranks
                            // greater, so a label-sorted list stays sorted: with "a","c" and new
                            // "b", at a = 1 Compare("c","b") > 0 and "b" goes to index 1. With no
                            // greater label nIndex stays the old Count, which is the appended
                            // item's index.
                            int nIndex = listBoxItems.Count;
                            Boolean bAdded = false;
                            for (int a = 0; a < listBoxItems.Count; a++ )
                            {
                                IPreviewItem tmp = listBoxItems[a];
                                if (String.Compare(tmp.Label, newItem.Label) > 0)
                                {
                                    bAdded = true;
                                    listBoxItems.Insert(a, newItem);
                                    nIndex = a;
                                    break;
                                }
                            }

                            if (bAdded == false)
                            {
                                listBoxItems.Add(newItem);
                            }

                            // Check if anything is selected. If not, select added item
                            int nSelected = 0;
                            foreach (IPreviewItem itm in listBoxItems)
                            {
                                if (itm.Selected)
                                {
                                    nSelected++;
                                }
                            }

                            if (nSelected == 0)
                            {
                                SelectItem(nIndex, true);
                            }
                        }));
                    }
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
            }
        }

        public void OnFileCreated(Uri NewUri)
        {
            handleOnFileCreated(NewUri);
        }

        /// <summary>
        /// bFound is set inside the synchronous Invoke, so it is visible after the loop. Only the
        /// first item with the old Uri is updated; if none has it, the rename is treated as a
        /// creation and passes the same type and folder checks.
        /// </summary>
        public void OnFileRenamed(Uri OldUri, Uri NewUri)
        {
            Boolean bFound = false;
            foreach (IPreviewItem item in m_ListBox.Dispatcher.Invoke(() => new List<IPreviewItem>(listBoxItems)))
            {
                IUriBasedPreviewItem uriItem = item as IUriBasedPreviewItem;

                if (uriItem != null && uriItem.Uri.Equals(OldUri))
                {
                    m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action( () => { uriItem.Uri = NewUri; bFound = true; }));
                    
                    break;
                }
            }

            if (bFound == false)
            {
                handleOnFileCreated(NewUri);
            }
        }

        /// <summary>
        /// Setting -1 first when the index is already selected makes the next assignment a real
        /// change, so the Selected events fire again. ScrollIntoView runs through Invoke, which on
        /// the list's own thread runs at once.
        /// </summary>
        public void SelectItem(int nIndex, Boolean bEnsureItemVisible)
        {
            // always deselect other item - middle drop of item to timeline drops both contents
            if (m_ListBox.SelectedIndex == nIndex && nIndex >= 0)
            {
                m_ListBox.SelectedIndex = -1;
            }

            m_ListBox.SelectedIndex = nIndex;

            if (m_ListBox.SelectedItem != null)
            {
                m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => m_ListBox.ScrollIntoView(m_ListBox.SelectedItem)));
            }
        }

        /// <summary>
        /// The item is built on the worker's thread; cancellation is checked before dispatching and
        /// again on the UI thread, as it can be requested while the call waits. Exceptions are
        /// logged.
        /// </summary>
        public void AddEffectXmlbasedItem(EffectXml xml, BackgroundWorker w)
        {
            try
            {
                IEffectXmlBasedPreviewItem item = createEffectXmlBasedPreviewItem(xml);
                
                if (w.CancellationPending)
                {
                    return;
                }

                m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => 
                    {
                        if (w.CancellationPending)
                        {
                            return;
                        }

                        item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                        listBoxItems.Add(item);
                        // A count of 1 means this was the first item, so it gets selected; later
                        // additions leave the selection alone.
                        if (m_ListBox.Items.Count == 1)
                        {
                            SelectItem(0, true);
                        }
                    }
                    ));
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        /// <summary>
        /// Changes the bound collection directly, without the dispatcher, so it must be called on
        /// the list box's thread.
        /// </summary>
        public void AddOverlaybasedItem(OverlayPreviewItem.OverlayType type)
        {
            try
            {
                OverlayPreviewItem item = createOverlayPreviewItem(type);
                
                item.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                listBoxItems.Add(item);
                if (m_ListBox.Items.Count == 1)
                {
                    SelectItem(0, true);
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        public void AddUribasedItem(Uri NewUri, BackgroundWorker w)
        {
            try
            {
                // A null Uri or worker ends the call with nothing added.
                if (NewUri == null || w == null)
                {
                    return;
                }
                else
                {
                    IUriBasedPreviewItem uriItem = createUriBasedPreviewItem(NewUri);
                    
                    if (w.CancellationPending)
                    {
                        return;
                    }
                    else
                    {
                        // The new item is passed as the delegate's argument rather than captured.
                        m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<IUriBasedPreviewItem>((IUriBasedPreviewItem addedItem) =>
                            {
                                if (w.CancellationPending)
                                {
                                    return;
                                }

                                addedItem.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                                listBoxItems.Add(addedItem);
                                if (m_ListBox.Items.Count == 1)
                                {
                                    SelectItem(0, true);
                                }
                            }
                            ), uriItem);
                    }
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        /// <summary>
        /// Each item's pending threads are cancelled before the collection is emptied; like
        /// AddOverlaybasedItem it touches the collection directly, so it belongs on the UI thread.
        /// </summary>
        public void ClearFileList()
        {
            foreach (IPreviewItem item in listBoxItems)
            {
                item.CancelPendingThreads();
            }

            listBoxItems.Clear();
        }

        /// <summary>
        /// Applies the same type filter that handleOnFileCreated uses.
        /// </summary>
        public Boolean GuessCanHandleFile(Uri uri)
        {
            return MainWindow.Instance.GuessCanHandleFile(uri, m_AllowedFiletypes);
        }
    }
}
