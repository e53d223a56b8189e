using System;
using System.Windows.Controls;
using System.Linq;
using MovieStudio.Classes.ItemProcessor;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Classes.TimelineBridges.ItemProcessor
{
    /**
     * <summary>
     * Splits an item on the specified position. The second part is based on a clone of the first item.
     * </summary>
     */
    public class ItemSplitter : IItemProcessor
    {
        /**
         * <summary>
         * The time where the item will be splitted relatively to it's start time.
         * </summary>
         */
        private double m_fSplittingTime;

        /**
         * <summary>
         * The base item that will be splitted.
         * </summary>
         */
        private ItemData baseItem;

        /**
         * <summary>
         * Constructor.
         * </summary>
         * 
         * <param name="fTime">Initial value for <see cref="m_fSplittingTime"/>.</param>
         */
        public ItemSplitter(double fTime)
        {
            m_fSplittingTime = fTime;
        }

        /**
         * <inheritdoc />
         * 
         * <para>The actual splitting is done in <see cref="getResults"/>.</para>
         */
        public void process(ItemData item)
        {
            baseItem = item;
        }


        /**
         * <summary>
         * Returns the two parts of the splitted item.
         * </summary>
         * 
         * <param name="item1">The first part of the splitted item after 
         * this function call.</param>
         * 
         * <param name="item2">The second part of the splitted item after
         * this function call.</param>
         */
        public void getResults(out ItemData item1, out ItemData item2)
        {
            // Both parts start as deep clones of the same item, so each keeps every property not
            // touched below; process must have been called first or baseItem is null.
            item1 = baseItem.Clone(true);
            item2 = baseItem.Clone(true);

            VideoItemData vi1 = item1 as VideoItemData;
            VideoItemData vi2 = item2 as VideoItemData;
            if( vi1 != null )
            {
                // min startTime + splittingTime
                double fMarkTime = vi1.VideoStartTime + m_fSplittingTime;
                // Clamps the mark to the item's end, so a split time past the duration gives a
                // full first part and a zero-length second part.
                fMarkTime = Math.Min(fMarkTime, vi1.VideoStartTime + vi1.Duration);

                // min position on timeline of item + duration
                double fEndTime = vi1.VideoStartTime + vi1.Duration;

                // E.g. VideoStartTime 10, Duration 8, split 3: mark 13, first part lasts 3, second
                // starts 3 later on the timeline, reads from 13 and lasts 5.
                vi1.Duration = fMarkTime - vi1.VideoStartTime;

                // The second part sits directly after the first on the timeline, so both together
                // cover the original span.
                vi2.StartTime = vi1.StartTime + vi1.Duration;
                vi2.VideoStartTime = fMarkTime;
                vi2.Duration = fEndTime - fMarkTime;
            }
            else
            {
                // Non-video items have no source offset; here the split time is not clamped, so a
                // time past the duration gives a negative second duration. The second part
                // starts where the first ends.
                item1.Duration = m_fSplittingTime;
                item2.StartTime = item1.StartTime + item1.Duration;
                item2.Duration = item2.Duration - m_fSplittingTime;
            }
        }
    }
}
