// Tests of trimming a timeline item by dragging its edge (ItemResizer) and of splitting a video or picture (ItemSplitter).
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
        // a split time past the end gives a full first part and an empty second one. A picture's
        // second part also starts where the first ends.
        [Theory]
        [InlineData(true, 3, 3, 5)]
        [InlineData(true, 20, 8, 0)]
        [InlineData(false, 3, 3, 5)]
        public void SplitGivesTwoNewClipsCoveringTheOriginal(bool bVideo, double fSplit, double fExpectedFirst, double fExpectedSecond)
        {
            VideoItemData video = new VideoItemData();
            video.Init(new Peru.Uri("file:///videos/clip.avi"), 60);
            video.VideoStartTime = 10;
            ItemData item = bVideo ? (ItemData)video : new PictureItemData();
            item.Duration = 8;
            item.StartTime = 7;

            ItemSplitter splitter = new ItemSplitter(fSplit);
            splitter.process(item);
            splitter.getResults(out ItemData first, out ItemData second);

            Assert.Equal(new double[] { 7, fExpectedFirst }, new[] { first.StartTime, first.Duration });
            Assert.Equal(new double[] { 7 + fExpectedFirst, fExpectedSecond }, new[] { second.StartTime, second.Duration });
            if (bVideo)
            {
                Assert.Equal(new double[] { 10, 10 + fExpectedFirst }, new[] { ((VideoItemData)first).VideoStartTime, ((VideoItemData)second).VideoStartTime });
            }
            Assert.NotEqual(item.UniqueId, first.UniqueId);
            Assert.NotEqual(first.UniqueId, second.UniqueId);
        }
    }
}
