/*
 * Connects an AccordionListbox to a collection of theme-based preview items and lets the user move
 * those items out as TransferObjects. AddItemsFromTheme builds one preview item per ThemeItem
 * through reflection on the supplied type, appends it to the collection the list box shows, and
 * selects the first one. Pressing the left button records the item under the cursor, moving past
 * the system drag distance starts a Copy drag, and releasing the button, pressing Escape or the
 * end of the drag resets that state. Double-clicks and the list box's OnItemTransfer event send an
 * item through OnSendingItem instead. Selection is mirrored both ways between the list box and
 * each item's Selected flag.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Common.Logging.Interfaces;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Classes.TransferItems;
using MovieStudio.Interop.ThemeXml;
using Common.Logging.Classes;

namespace MovieStudio.Classes.AccordionItems
{
    public class DragDropSubThemesListBox : ISubItemListBox
    {
        /// <summary>
        /// Raised with the TransferObject of an item chosen by double-click or by the list box's
        /// own transfer request.
        /// </summary>
        public event ItemTransferHandler OnSendingItem;
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Bound as the list box's ItemsSource, so adding to or clearing this collection updates
        /// the list box.
        /// </summary>
        private ObservableCollection<IPreviewItem> listBoxItems = new ObservableCollection<IPreviewItem>();
        protected AccordionListbox.AccordionListbox m_ListBox;

        /// <summary>
        /// Must have a public constructor taking a ThemeItem and must implement
        /// IThemeItemBasedPreviewItem, otherwise createThemeBasedPreviewItem yields null.
        /// </summary>
        private Type m_PreviewItemType;
        /// <summary>
        /// Set on a left button press over an item and cleared by ResetState; a drag can only start
        /// while it is true.
        /// </summary>
        private bool m_bIsMouseDown;
        private IPreviewItem m_DraggedObject;
        /// <summary>
        /// True while DoDragDrop is running, so further mouse moves do not start a second drag.
        /// </summary>
        private bool m_bIsDragging;
        /// <summary>
        /// Click point in list box coordinates, used as the origin for the drag distance test.
        /// </summary>
        private Point m_ptEventStartPosition;

        public DragDropSubThemesListBox(AccordionListbox.AccordionListbox listBox, Type previewItemtype)
        {
            m_PreviewItemType = previewItemtype;
            m_bIsDragging = false;

            m_ListBox = listBox;
            m_ListBox.ItemsSource = listBoxItems;

            m_ListBox.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(m_ListBox_PreviewMouseMove);
            m_ListBox.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(m_ListBox_PreviewMouseLeftButtonDown);
            m_ListBox.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(m_ListBox_PreviewMouseLeftButtonUp);
            m_ListBox.PreviewQueryContinueDrag += new System.Windows.QueryContinueDragEventHandler(m_ListBox_PreviewQueryContinueDrag);
            m_ListBox.PreviewDragEnter += new System.Windows.DragEventHandler(m_ListBox_PreviewDragEnter);
            m_ListBox.PreviewDragLeave += new System.Windows.DragEventHandler(m_ListBox_PreviewDragLeave);
            // Registered with handledEventsToo set to true, so these handlers run even when the
            // list box or an item has already marked the event handled.
            m_ListBox.AddHandler(ListBoxItem.SelectedEvent, new RoutedEventHandler(ListBoxItemSelected), true);
            m_ListBox.AddHandler(ListBoxItem.UnselectedEvent, new RoutedEventHandler(ListBoxItemUnSelected), true);
            m_ListBox.AddHandler(ListBoxItem.MouseDoubleClickEvent, new RoutedEventHandler(ListBoxItemDoubleClicked), true);
            m_ListBox.OnItemTransfer += new AccordionListbox.AccordionListbox.ItemTransferHandler(m_ListBox_OnItemTransfer);
        }

        /// <summary>
        /// Does nothing when OnSendingItem has no subscriber, when sender is not a ListBoxItem,
        /// when its content is not an IPreviewItem, or when the factory returns null.
        /// </summary>
        void m_ListBox_OnItemTransfer(object sender)
        {
            log.Info("Themeslistbox - prepare item trasfer");
            if (OnSendingItem != null)
            {
                ListBoxItem lbi = sender as ListBoxItem;
                if (lbi != null)
                {
                    IPreviewItem pItem = lbi.Content as IPreviewItem;
                    if (pItem != null)
                    {
                        log.Info("Themeslistbox - start item trasfer");
                        TransferObject transferitem = TransferObjectFactory.createFromPreviewItem(pItem);
                        if (transferitem != null)
                        {
                            OnSendingItem(transferitem);
                        }
                        log.Info("Themeslistbox - end item trasfer");

                    }
                }
            }
        }

        private void ResetState()
        {
            m_bIsMouseDown = false;
            m_DraggedObject = null;
            m_bIsDragging = false;
        }

        private void DeinitializeAdorners()
        {
        }

        void m_ListBox_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Marking the preview event handled also marks the paired bubbling DragLeave handled,
            // so ordinary handlers on the list box and its items skip it; drag enter below works
            // the same way.
            e.Handled = true;
        }

        void m_ListBox_PreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        void m_ListBox_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Escape cancels the drag that DoDragDrop is running. Other keys and button changes
            // keep the default handling.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                ResetState();
                DeinitializeAdorners();
                e.Handled = true;
            }
        }

        void m_ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button ends any drag candidate, so a later move without a new press
            // starts nothing.
            ResetState();
        }

        void m_ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox)
            {
                // Cleared first so that a click on empty space or on a non-item leaves no item
                // behind from an earlier press.
                m_DraggedObject = null;
                Point ptClick = e.GetPosition((ListBox)sender);
                // Hit-tests at the click point and walks up from the visual hit to its
                // ListBoxItem, because the hit is usually a child element inside the item
                // template.
                HitTestResult hit = VisualTreeHelper.HitTest(this.m_ListBox, ptClick);
                if (hit != null)
                {
                    ListBoxItem lbi = utils.FindParent<ListBoxItem>(hit.VisualHit);
                    if (lbi != null)
                    {
                        IPreviewItem item = (IPreviewItem)lbi.Content;
                        if (item != null)
                        {
                            m_bIsMouseDown = true;
                            m_DraggedObject = item;
                            m_ptEventStartPosition = ptClick;
                        }
                    }
                }
            }
        }

        void m_ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if ((sender is ListBox) && (m_bIsMouseDown) && (m_DraggedObject != null))
            {
                Point ptCurrentPosition = e.GetPosition((ListBox)sender);
                if (!m_bIsDragging)
                {
                    // The drag starts once the pointer moves farther than the system minimum on
                    // either axis. For example, if both minimums are 4, a move of (3,3) stays a
                    // click and a move of (5,0) starts a drag.
                    if ((Math.Abs(ptCurrentPosition.X - m_ptEventStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                        (Math.Abs(ptCurrentPosition.Y - m_ptEventStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance))
                    {
                        DragStarted();
                    }
                }
            }
        }

        private void DragStarted()
        {
            log.Info("Themeslistbox - prepare dragging");
            // When the factory returns null, no drag starts and the state is not reset, so each
            // further move with the button held tries the factory again until the button is
            // released.
            TransferObject transferitem = TransferObjectFactory.createFromPreviewItem(m_DraggedObject);
            if (transferitem != null)
            {
                m_bIsDragging = true;

                // The payload is stored under TransferObject.DraggingId, the format key a drop
                // target must ask for to read it.
                DataObject da = new DataObject(TransferObject.DraggingId, transferitem);
                try
                {
                    log.Info("Themeslistbox - start dragging");
                    // DoDragDrop blocks until the drop completes or is cancelled, so ResetState
                    // below runs only after the whole drag is over.
                    System.Windows.DragDrop.DoDragDrop(this.m_ListBox, da, DragDropEffects.Copy);
                    log.Info("Themeslistbox - end dragging");
                }
                catch (Exception ex)
                {
                    // A failure inside the drag is only logged; the state is still reset
                    // afterwards.
                    log.Exception(ex);
                }
                ResetState();
            }
        }

        /// <summary>
        /// Mirrors an item's Selected flag into the list box. Multi-selection lists add or remove
        /// the item; single-selection lists replace SelectedItem when the item becomes selected.
        /// </summary>
        void previewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the "Selected" property are handled; other property changes of the
            // item are ignored.
            if (e.PropertyName.Equals("Selected"))
            {
                IPreviewItem Item = sender as IPreviewItem;
                if (m_ListBox.SelectionMode != SelectionMode.Single)
                {
                    if (Item.Selected == true)
                    {
                        m_ListBox.SelectedItems.Add(Item);
                    }
                    else
                    {
                        m_ListBox.SelectedItems.Remove(Item);
                    }
                }
                else if (Item.Selected == true)
                {
                    // In single mode, deselecting an item leaves SelectedItem as it is; the next
                    // item that becomes selected replaces it.
                    m_ListBox.SelectedItem = Item;
                }
            }
        }

        /// <summary>
        /// Direction from list box to item of the selection mirror: copies the selected state of a
        /// container into its IPreviewItem.
        /// </summary>
        void ListBoxItemSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                IPreviewItem pItem = item.Content as IPreviewItem;
                if (pItem != null)
                {
                    pItem.Selected = true;
                }
            }
        }

        void ListBoxItemUnSelected(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = e.OriginalSource as ListBoxItem;
            if (item != null)
            {
                IPreviewItem pItem = item.Content as IPreviewItem;
                if (pItem != null)
                {
                    pItem.Selected = false;
                }
            }
        }

        void ListBoxItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            // The double-clicked visual is mapped back to its ListBoxItem and handled as a
            // transfer request, the same path AccordionListbox.HandleClickItemEvent takes.
            m_ListBox_OnItemTransfer(utils.GetListBoxItemFromVisualItem(e.OriginalSource, m_ListBox));
        }

        public void Clear()
        {
            // Removes every item from the bound collection; call this before AddItemsFromTheme to
            // replace the list rather than append to it.
            listBoxItems.Clear();
        }

        public void AddItemsFromTheme(ThemeXml xml)
        {
            // Appends items in theme order, indexes 0 to ThemeItemCount - 1, and keeps any
            // existing items.
            for (int i = 0; i < xml.ThemeItemCount; i++)
            {
                ThemeItem ti = xml.GetThemeItem(i);
                AddThemeItem(ti);
            }
        }

        IThemeItemBasedPreviewItem createThemeBasedPreviewItem(ThemeItem themeItem)
        {
            object o = null;
            try
            {
                // Reflection picks the constructor of m_PreviewItemType that matches a single
                // ThemeItem argument. A missing or throwing constructor is logged and gives null,
                // and a type that does not implement the interface also gives null through the as
                // cast.
                o = Activator.CreateInstance(m_PreviewItemType, themeItem);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                o = null;
            }
            return o as IThemeItemBasedPreviewItem;
        }
        void AddThemeItem(ThemeItem item)
        {
            try
            {
                // A null result makes the subscription below throw; the catch logs it and skips
                // the item, so one bad ThemeItem does not stop the remaining ones.
                IThemeItemBasedPreviewItem previewItem = createThemeBasedPreviewItem(item);
                previewItem.PropertyChanged += new PropertyChangedEventHandler(previewItem_PropertyChanged);
                listBoxItems.Add(previewItem);
                // Count is 1 only right after the first item lands in an empty list, so only that
                // item gets selected; adding three items to an empty list selects index 0 once.
                if (m_ListBox.Items.Count == 1)
                {
                    SelectItem(0, true);
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        private void SelectItem(int nIndex, bool bEnsureItemVisible)
        {
            // Assigning the current index again would not raise SelectionChanged, so it is first
            // cleared. For example, SelectedIndex 0 with nIndex 0 goes 0 → -1 → 0.
            if (m_ListBox.SelectedIndex == nIndex && nIndex >= 0)//force Selection Changed event
            {
                m_ListBox.SelectedIndex = -1;
            }

            m_ListBox.SelectedIndex = nIndex;
            // Scrolls only when the new index actually selected an item.
            if (m_ListBox.SelectedItem != null)
            {
                m_ListBox.Dispatcher.Invoke(DispatcherPriority.Normal
                                            , new Action(
                                                    () =>
                                                    {
                                                        m_ListBox.ScrollIntoView(m_ListBox.SelectedItem);
                                                    }
                                                )
                                            );
            }
        }
    }
}
