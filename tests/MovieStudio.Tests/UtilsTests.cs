// Tests of utils: the output file name, time texts, the output settings of a project without videos
// and the file dialog filters.
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionItems;
using MovieStudio.Interop;
using Xunit;

namespace MovieStudio.Tests
{
    public class UtilsTests
    {
        // The output page names the file utils.GetFilename(name, profile extension, 0).
        [Theory]
        [InlineData("My movie", "mp4", 0, "My movie.mp4")]
        [InlineData("My movie.mp4", ".mp4", 0, "My movie.mp4")]
        [InlineData("clip.mp4", "mp4", 2, "clip (2).mp4")]
        [InlineData("clip", ".avi", 3, "clip (3).avi")]
        public void OutputFileNameGetsTheExtensionOnceAndTheCounterBeforeIt(string sName, string sExtension, int nCounter, string sExpected)
        {
            Assert.Equal(sExpected, utils.GetFilename(sName, sExtension, nCounter));
        }

        // The timeline ruler and the cut summary show times as HH:MM:SS,mmm.
        [Theory]
        [InlineData(3725.5, "01:02:05,500")]
        [InlineData(0.9999, "00:00:00,999")]
        public void TimeTextSplitsHoursMinutesSecondsAndTruncatesMilliseconds(double fTime, string sExpected)
        {
            Assert.Equal(sExpected, utils.FormatTimeString(fTime));
        }

        // A timeline without video clips gets PAL 16:9 at 1/25 and no size limit.
        [Fact]
        public void ProjectWithoutVideosGetsPalWidescreenDefaults()
        {
            DisplaySettings settings = utils.GetOptimalSettings(new VideoPreviewItem[] { null });

            Assert.Equal(1, settings.FrameRateNum);
            Assert.Equal(25, settings.FrameRateDen);
            Assert.True(settings.IsPal);
            Assert.True(settings.Is169);
            Assert.Equal(int.MaxValue, settings.MaxVideoWidth);
            Assert.Equal(int.MaxValue, settings.MaxVideoHeight);
        }

        // The load and save dialogs offer the project extension.
        [Fact]
        public void ProjectFilterOffersTheProjectExtension()
        {
            Assert.EndsWith("|*.msproj", utils.GetFilterStringForProject());
        }

        // The Add dialog first offers all extensions of the asked types together, then one filter each.
        [Fact]
        public void FileTypeFilterListsAllExtensionsThenEachOne()
        {
            string[] parts = utils.GetFilterStringForFileTypes(new[] { Filetypes.Video, Filetypes.Image }).Split('|');

            Assert.Equal("All supported files", parts[0]);
            Assert.Contains("*.avi", parts[1].Split(';'));
            Assert.Contains("*.jpg", parts[1].Split(';'));
            Assert.Equal(parts[1].Split(';').Length, (parts.Length - 2) / 2);
            Assert.Contains("avi file (*.avi)", parts);
        }
    }
}
