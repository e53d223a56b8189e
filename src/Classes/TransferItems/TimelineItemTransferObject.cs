/*
 * Wraps a dragged timeline item as a drag payload, translating the item's own filter bits and data
 * type into TransferObject flags that drop targets can test.
 */
using MovieStudio.Interop.ItemData;
using MovieStudio.TimelinePanel;

namespace MovieStudio.Classes.TransferItems
{
    public class TimelineItemTransferObject : TransferObject
    {
        public TimelineItemTransferObject(TimelineBaseItem item)
        {
            m_DraggedObject   = item;
            m_nFilterValue    = 0;
            // Each flag is a distinct bit added at most once, so the sum equals a bitwise OR, e.g.
            // a chained transition gives 1 + 4 = 5.
            if((m_DraggedObject.FilterValue & TimelineBaseItem.FilterChainedItemData) > 0) 
                m_nFilterValue += FilterChainedTransferredObject;
            if (m_DraggedObject.Data is TransitionItemData)
                m_nFilterValue += FilterTransitionTransferredObject;
            if ((m_DraggedObject.FilterValue & TimelineBaseItem.FilterReferenceItemData) > 0) 
                m_nFilterValue += FilterFloatingTransferredObject;

        }
        public TimelineBaseItem TimelineItem
        {
            get { return m_DraggedObject; }
        }
        private TimelineBaseItem m_DraggedObject;
    }
}
