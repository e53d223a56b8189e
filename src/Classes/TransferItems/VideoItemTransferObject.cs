/*
 * Transfer object carrying a video preview item. videoUri and videoDuration are read from that
 * item on every access rather than stored here, so they follow later changes to the item.
 */
using System;
using MovieStudio.Classes.AccordionItems;

namespace MovieStudio.Classes.TransferItems
{
    public class VideoItemTransferObject : TransferObject
    {
        private VideoPreviewItem m_item;

        public VideoItemTransferObject(VideoPreviewItem item)
        {
            m_nFilterValue = FilterChainedTransferredObject;
            m_item = item;
        }

        public VideoPreviewItem Videoitem
        {
            get
            {
                return m_item;
            }
        }

        public Peru.Uri videoUri
        {
            get
            {
                return m_item.Uri;
            }
        }

        public double videoDuration
        {
            get
            {
                return m_item.Duration;
            }
        }
    }
}
