/*
 * Supplies player start and end times, a count of cuts, and GetCut to fetch a single cut by index.
 */
using MovieStudio.TimelinePanel;

namespace MovieStudio.Classes
{
    public interface ICuttingDataProvider
    {
        double VideoStartTimeForPlayer { get; }
        double VideoEndTimeForPlayer { get; }

        int CuttingCounts { get; }

        AdvCuttingTimelinePanel.Cutting GetCut(int nIndex);
    }
}
