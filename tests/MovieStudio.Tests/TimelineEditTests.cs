// Tests of trimming a timeline item by dragging its edge (job 23, ItemResizer) and of splitting a video (job 25, ItemSplitter).
using MovieStudio.Classes.ItemProcessor;
using MovieStudio.Classes.TimelineBridges.ItemProcessor;
using MovieStudio.Interop.ItemData;
using Xunit;

namespace MovieStudio.Tests
{
    public class TimelineEditTests
    {
        // The dragged edge gives the new source in-point (absolute, not added to the old one) and
        // length; a length dragged below zero becomes 0; items without a source in-point only
        // change their length.
        [Theory]
        [InlineData(true, 12.5, 4, 12.5, 4)]
        [InlineData(true, 3, -1, 3, 0)]
        [InlineData(false, 3, 4, 0, 4)]
        public void TrimSetsInPointAndLength(bool bVideo, double fStart, double fLength, double fExpectedInPoint, double fExpectedLength)
        {
            ItemData item;
            if (bVideo)
            {
                VideoItemData video = new VideoItemData();
                video.Init(new Peru.Uri("file:///videos/clip.avi"), 60);
                video.VideoStartTime = 10;
                item = video;
            }
            else
            {
                item = new PictureItemData();
                item.Duration = 30;
            }
            item.StartTime = 7;

            new ItemResizer(fStart, fLength).process(item);

            Assert.Equal(fExpectedLength, item.Duration);
            Assert.Equal(7, item.StartTime);
            if (bVideo)
            {
                Assert.Equal(fExpectedInPoint, ((VideoItemData)item).VideoStartTime);
            }
        }

        // The two parts cover the original span back to back on the timeline and in the source;
        // a split time past the end gives a full first part and an empty second one.
        [Theory]
        [InlineData(3, 3, 5)]
        [InlineData(20, 8, 0)]
        public void SplitGivesTwoNewClipsCoveringTheOriginal(double fSplit, double fExpectedFirst, double fExpectedSecond)
        {
            VideoItemData video = new VideoItemData();
            video.Init(new Peru.Uri("file:///videos/clip.avi"), 60);
            video.VideoStartTime = 10;
            video.Duration = 8;
            video.StartTime = 7;

            ItemSplitter splitter = new ItemSplitter(fSplit);
            splitter.process(video);
            splitter.getResults(out ItemData first, out ItemData second);

            Assert.Equal(new double[] { 7, 10, fExpectedFirst }, new[] { first.StartTime, ((VideoItemData)first).VideoStartTime, first.Duration });
            Assert.Equal(new double[] { 7 + fExpectedFirst, 10 + fExpectedFirst, fExpectedSecond }, new[] { second.StartTime, ((VideoItemData)second).VideoStartTime, second.Duration });
            Assert.NotEqual(video.UniqueId, first.UniqueId);
            Assert.NotEqual(first.UniqueId, second.UniqueId);
        }
    }
}
