/*
 * ListBox that forwards transfer requests through OnItemTransfer and can tell its preview items to
 * cancel their pending threads.
 */
using System.Windows.Controls;
using MovieStudio.Classes.AccordionItems;

namespace MovieStudio.Classes.AccordionListbox
{
    public class AccordionListbox : ListBox
    {
        public delegate void ItemTransferHandler(object sender);
        public event ItemTransferHandler OnItemTransfer;

        public AccordionListbox()
        {
        }

        /// <summary>
        /// Raises OnItemTransfer with sender passed through unchanged; with no subscriber the call
        /// does nothing. DragDropSubThemesListBox expects sender to be a ListBoxItem.
        /// </summary>
        public void HandleClickItemEvent(object sender)
        {
            if (OnItemTransfer != null)
            {
                OnItemTransfer(sender);
            }
        }

        /// <summary>
        /// Leaves the items in place and only cancels their pending work. A null ItemsSource and
        /// entries that are not IPreviewItem are skipped.
        /// </summary>
        public void ClearFileList()
        {
            if(this.ItemsSource != null)
            {
                foreach(object o in this.ItemsSource)
                {
                    if(o is IPreviewItem)
                    {
                        ((IPreviewItem)o).CancelPendingThreads();
                    }
                }
            }
        }
    }
}
