using System;
using System.Collections.Generic;
using System.Linq;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Interop.ThemeXml;
using MovieStudio.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Windows.Input;

namespace MovieStudio.Classes.AccordionItems
{
    /// <summary>
    /// Fills a listbox with one preview item per theme reported by the parser. Selecting a theme
    /// fills the sub item listbox and raises OnItemSelected.
    /// </summary>
    public class MainThemeItemFileListbox : IThemeDirParserListener
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public delegate void ItemSelectedHandler(ThemeXml theme);
        public event ItemSelectedHandler OnItemSelected;

        private struct ThemeXmlName
        {
            public string sID;
            public string sText;
        }

        protected AccordionListbox.AccordionListbox m_ListBox;
        private System.Collections.ObjectModel.ObservableCollection<IPreviewItem> listBoxItems = new System.Collections.ObjectModel.ObservableCollection<IPreviewItem>();

        Filetypes[] m_AllowedFiletypes;
        System.Type m_PreviewItemType;

        IDirParser m_ThemeDirectoryParser;
        ISubItemListBox m_SubItemListBox;

        /// <summary>
        /// Theme text id and default text, keyed by ThemeURI string, for
        /// GetThemeDisplayNameFromThemeItemUri.
        /// </summary>
        private Dictionary<string, ThemeXmlName> m_ThemeNames = new Dictionary<string, ThemeXmlName>();
        private object m_LastSelectedItem;

        /// <summary>
        /// constructor for the custom listbox
        /// </summary>
        /// <param name="listBox">listbox where the items should be added into</param>
        /// <param name="subItemListBox">listbox which gets filled with the items of the selected theme</param>
        /// <param name="parser">parser which delivers the themes</param>
        /// <param name="allowedFiletypes">specified filetypes which the listbox should handle></param>
        /// <param name="previewItemtype">type of the preview items to create</param>
        public MainThemeItemFileListbox(AccordionListbox.AccordionListbox listBox, ISubItemListBox subItemListBox,
            IDirParser parser, Filetypes[] allowedFiletypes, System.Type previewItemtype)
        {
            m_SubItemListBox = subItemListBox;
            m_ThemeDirectoryParser = parser;
            // The listener must be registered before ListBoxInitInitial below, so that the
            // parser's callbacks reach this instance.
            m_ThemeDirectoryParser.SetListener(this);

            m_PreviewItemType = previewItemtype;

            m_AllowedFiletypes = allowedFiletypes;
            m_ListBox = listBox;
            m_LastSelectedItem = null;

            m_ListBox.SelectionMode = System.Windows.Controls.SelectionMode.Single;
            m_ListBox.ItemsSource = listBoxItems;
            
            ListBoxInitInitial();

            // handledEventsToo is true so that selection changes are seen even after another
            // handler marked them handled.
            m_ListBox.AddHandler(System.Windows.Controls.ListBoxItem.SelectedEvent, new System.Windows.RoutedEventHandler(ListBoxItemSelected), true);
            m_ListBox.AddHandler(System.Windows.Controls.ListBoxItem.UnselectedEvent, new System.Windows.RoutedEventHandler(ListBoxItemUnSelected), true);
            m_ListBox.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(m_ListBox_PreviewMouseLeftButtonUp);
        }

        void m_ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sub list is refilled only when a click leaves a different theme selected, so
            // clicking the current theme again does not reload it.
            if (m_LastSelectedItem == m_ListBox.SelectedItem)
                return; // nothing changed
            else
            {
                m_LastSelectedItem = m_ListBox.SelectedItem;
                FillSublistbox();
            }
        }

        protected void ListBoxInitInitial()
        {
            m_ThemeDirectoryParser.ParserInitInitial();
        }

        /// <summary>
        /// events of previewItem Propertychanged to keep it in sync if the item should be highlighted in the listbox,
        /// due mousemovement...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void previewItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Selected"))
            {
                IPreviewItem item = sender as IPreviewItem;
                // Assigning the item that is already selected raises no further SelectedEvent,
                // which ends the round trip with ListBoxItemSelected. An item that was just
                // unselected is left alone, so the new selection stays.
                if (item.Selected)
                    m_ListBox.SelectedItem = item;
            }
        }

        void ListBoxItemSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = e.OriginalSource as System.Windows.Controls.ListBoxItem;
            if (item != null)
            {
                IPreviewItem PreviewItem = item.Content as IPreviewItem;
                if (PreviewItem != null)
                {
                    PreviewItem.Selected = true;
                }
            }
        }

        void ListBoxItemUnSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = e.OriginalSource as System.Windows.Controls.ListBoxItem;
            if (item != null)
            {
                IPreviewItem PreviewItem = item.Content as IPreviewItem;
                if (PreviewItem != null)
                {
                    PreviewItem.Selected = false;
                }
            }
        }

        #region IThemeDirParserListener

        /// <summary>
        /// overwrites the currentFolderUri
        /// the parser will swap to the directory containing the folder...
        /// exmple:
        /// 
        /// Parser had the routing "themes/folder/item.xml"
        /// the new folder is now "addins/theme/folder"
        /// thus, it is wanted, to extract the below directory from the path
        /// ** the actual file is also cutted
        /// 
        /// new parser theme: "addins/theme/folder" (without trailing slash)
        /// 
        /// the actual item is not appended 
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public Boolean SetCurrentFolderUri(Peru.Uri folder)
        {
            return m_ThemeDirectoryParser.SetCurrentFolderUri(folder);
        }

        private IThemeXmlBasedPreviewItem createThemeXmlBasedPreviewItem(ThemeXml xml)
        {
            Object item = null;

            try
            {
                // The preview item type needs a public constructor taking a ThemeXml. A failure is
                // logged and yields null.
                item = Activator.CreateInstance(m_PreviewItemType, new object[] { xml });
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                item = null;
            }

            return item as IThemeXmlBasedPreviewItem;
        }

        public void SelectItem(int nIndex, bool bEnsureItemVisible)
        {
            // Reselecting the current index first clears the selection, so the selection events
            // fire again.
            if (m_ListBox.SelectedIndex == nIndex && nIndex >= 0)
            {
                m_ListBox.SelectedIndex = -1;
            }
            
            m_ListBox.SelectedIndex = nIndex;

            if (m_ListBox.SelectedItem != null)
                m_ListBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    m_ListBox.ScrollIntoView(m_ListBox.SelectedItem);
                }));
        }

        /// <summary>
        /// Called from the parser's BackgroundWorker. The item is built on that thread, but the
        /// bound ObservableCollection is changed only through the dispatcher, on the UI thread.
        /// </summary>
        public void AddThemeXmlbasedItem(ThemeXml xml, System.ComponentModel.BackgroundWorker w)
        {
            try
            {
                IThemeXmlBasedPreviewItem item = createThemeXmlBasedPreviewItem(xml);

                if (w.CancellationPending)
                    return;

                ThemeXmlName name = new ThemeXmlName();
                name.sID = xml.TextID;
                name.sText = xml.DefaultText;

                try
                {
                    // The indexer overwrites the entry for a duplicate URI, so the last theme
                    // parsed wins. The lock keeps parser threads and the UI thread apart.
                    lock (m_ThemeNames)
                        m_ThemeNames[xml.ThemeURI.ToString()] = name;
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }

                m_ListBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    // Checked again because the worker can be cancelled while this action waits in
                    // the dispatcher queue.
                    if (w.CancellationPending)
                        return;

                    item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(previewItem_PropertyChanged);
                    listBoxItems.Add(item);

                    // check if it is the first item, if yes, we must update the sublistbox, and ensure to select the first item...
                    if (m_ListBox.Items.Count == 1)
                    {
                        SelectItem(0, true);
                        FillSublistbox();
                    }
                }));
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        public void ClearFileList()
        {
            listBoxItems.Clear();
        }
        #endregion

        public string SelectedThemeTextId
        {
            get {
                if (m_ListBox.SelectedItem == null)
                    return null;

                ThemeMainPreviewItem item = m_ListBox.SelectedItem as ThemeMainPreviewItem;
                if (item != null)
                {
                    return item.ThemeTextId;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                for (int i = 0; i < m_ListBox.Items.Count; i++)
                {
                    ThemeMainPreviewItem item = m_ListBox.Items[i] as ThemeMainPreviewItem;

                    // Only the first theme with a matching text id is selected. Without a match,
                    // the selection stays as it is.
                    if (item != null && value.CompareTo(item.ThemeTextId) == 0)
                    {
                        SelectItem(i, true);
                        FillSublistbox();
                        return;
                    }
                }
            }
        }

        public ThemeXml SelectedItem
        {
            get
            {
                if (m_ListBox.SelectedItem == null)
                    return null;

                ThemeMainPreviewItem item = m_ListBox.SelectedItem as ThemeMainPreviewItem;

                return item.Xml;
            }
            set
            {
                for (int i = 0; i < m_ListBox.Items.Count; i++)
                {
                    ThemeMainPreviewItem item = m_ListBox.Items[i] as ThemeMainPreviewItem;

                    if (item != null && value.TextID.CompareTo(item.ThemeTextId) == 0)
                    {
                        SelectItem(i, true);
                        FillSublistbox();
                        return;
                    }
                }
            }
        }

        #region utility

        public Boolean GuessCanHandleFile(Peru.Uri uri)
        {
            return MovieStudio.MainWindow.Instance.GuessCanHandleFile(uri, m_AllowedFiletypes);
        }
        #endregion

        public string GetThemeDisplayNameFromThemeItemUri(Peru.Uri ThemeItemUri)
        {
            try
            {
                string sCut = ThemeItemUri.ToString();
                // Cuts from the last '#', so "themes/a/item.xml#intro" becomes
                // "themes/a/item.xml". Without a '#', Substring throws; the exception is logged
                // and an empty string is returned.
                sCut = sCut.Substring(0, sCut.LastIndexOf("#"));

                lock (m_ThemeNames)
                {
                    if (m_ThemeNames.ContainsKey(sCut))
                    {
                        return Ash_Lang2.AshLangManager.GetLocalString(m_ThemeNames[sCut].sID, m_ThemeNames[sCut].sText);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            return "";
        }

        private void FillSublistbox()
        {
            // Remembered for every fill, also one made by code, so a later click compares with the
            // theme whose items are shown.
            m_LastSelectedItem = m_ListBox.SelectedItem;

            // Nothing to do when there is neither a sub listbox nor a listener.
            if (m_SubItemListBox == null && OnItemSelected == null)
                return;

            if (m_SubItemListBox != null)
                m_SubItemListBox.Clear();

            // With no selection, the sub list stays empty and listeners receive null.
            if (m_ListBox.SelectedItem == null)
            {
                if (OnItemSelected != null)
                {
                    OnItemSelected(null);
                }
                return;
            }

            ThemeMainPreviewItem item = m_ListBox.SelectedItem as ThemeMainPreviewItem;
            if (item != null)
            {
                log.Info("selecting theme - " + item.ThemeTextId);

                if (OnItemSelected != null)
                {
                    OnItemSelected(item.Xml);
                }

                if (m_SubItemListBox != null)
                    m_SubItemListBox.AddItemsFromTheme(item.Xml);
            }
        }
    }
}
