/*
 * Holds one overlay's type, text and duration for transfer. The constructor fixes all three
 * values, and the getters only read them back. The inherited filter value is also set in the
 * constructor.
 */
using MovieStudio.Classes.AccordionItems;

namespace MovieStudio.Classes.TransferItems
{
    public class OverlayItemTransferObject : TransferObject
    {
        // text
        private string m_sText;

        // duration
        private double m_fDuration;

        // type
        private OverlayPreviewItem.OverlayType mType;

        public OverlayItemTransferObject(OverlayPreviewItem.OverlayType Type, string sText, double fDuration)
        {
            m_fDuration = fDuration;
            m_sText = sText;
            // This value comes from the base class and is not a constructor argument, so every
            // instance of this type carries the same filter value.
            m_nFilterValue = FilterFloatingTransferredObject;
            mType = Type;
        }

        // text
        public string Text
        {
            get { return m_sText; }
        }

        // duration
        public double Duration
        {
            get { return m_fDuration; }
        }

        // type
        public OverlayPreviewItem.OverlayType Type
        {
            get { return mType; }
        }
    }
}
