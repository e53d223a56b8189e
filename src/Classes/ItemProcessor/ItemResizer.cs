using System;
using System.Windows.Controls;
using System.Linq;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Classes.ItemProcessor
{
    /**
     * <summary>
     * Resizes an item relatively to its initial size.
     * </summary>
     */
    public class ItemResizer : IItemProcessor
    {
        private double m_fDuration;
        private double m_fStart;

        /**
         * <summary>
         * Constructor.
         * </summary>
         * 
         * <param name="fStart">Initial value for <see cref="m_fStart"/>.</param>
         * <param name="fDuration">Initial value for <see cref="m_fDuration"/>.</param>
         */
        public ItemResizer(double fStart, double fDuration)
        {
            m_fStart = fStart;
            m_fDuration = fDuration;
        }

        /**
         * <inheritdoc />
         */
        public void process(ItemData item)
        {
            VideoItemData vi = item as VideoItemData;
            if (vi != null)
            {
                // The start is set as an absolute source position, not added to the current
                // VideoStartTime.
                vi.VideoStartTime = m_fStart;
            }
            
            // Negative durations are clamped to zero; the start value is used unchecked.
            item.Duration = Math.Max(0, m_fDuration);
        }
    }
}
