/*
 * Wraps a theme item as a transfer object, choosing its filter value from the theme type and
 * taking the item's default duration.
 */
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.Classes.TransferItems
{
    public class ThemeItemTransferObject : TransferObject
    {
        private ThemeItem m_ThemeItem;
        private double m_fDuration;

        public ThemeItemTransferObject(ThemeItem item) : base()
        {
            m_ThemeItem = item;
            // Background themes get the chained filter value, and every other theme type gets the
            // floating one.
            switch(m_ThemeItem.ThemeType)
            {
                case ThemeItem.ThemeTypeEnum.BACKGROUND:
                    m_nFilterValue = FilterChainedTransferredObject;
                    break;
                default:
                    m_nFilterValue = FilterFloatingTransferredObject;
                    break;
            }
            // The duration is read once here, so later changes to the item's DefaultDuration are
            // not seen through pictureDuration.
            m_fDuration = item.DefaultDuration;
        }
        public ThemeItem Item
        {
            get { return m_ThemeItem; }
        }
        public double pictureDuration
        {
            get { return m_fDuration; }
        }
    }
}
