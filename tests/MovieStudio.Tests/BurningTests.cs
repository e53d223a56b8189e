// Tests of the disc checks before burning (AdavHandler) and of the burner's start and stop.
using System.Linq;
using Adav2.Interop;
using Adav2.Interop.Types;
using MovieStudio.Adav;
using MovieStudio.Adav.classes;
using Xunit;

namespace MovieStudio.Tests
{
    public class BurningTests
    {
        // The drive page and the DVD / Blu-ray encoders accept only a disc of the chosen format.
        [Theory]
        [InlineData(MediumType.mtDVDPlusR, true, true)]
        [InlineData(MediumType.mtBluRayR, true, false)]
        [InlineData(MediumType.mtBluRayR, false, true)]
        public void DiscMustMatchTheChosenFormat(MediumType medium, bool bDvd, bool bAccepted)
        {
            DriveManager.UpdateDrives();
            Drive drive = DriveManager.Drives.First(d => d.Disc.MediumType == medium);
            MediumType[] validTypes = bDvd ? AdavHandler.GetBurnDVDTypes() : AdavHandler.GetBurnBlurayTypes();

            System.Exception error = Record.Exception(() => AdavHandler.CheckWritableDisc(drive, validTypes));

            if (bAccepted)
            {
                Assert.Null(error);
            }
            else
            {
                Assert.Equal("invalid disc type for dvd burning: " + medium, error?.Message);
            }
        }

        // Every module's burning data starts the burner once; the extended start (no drive found)
        // restarts it once; the exit stops it, and the next module starts it again.
        [Fact]
        public void BurnerStartsOnceRestartsExtendedAndStartsAgainAfterStop()
        {
            AdavHandler handler = AdavHandler.Instance;
            handler.Deinit();

            new BurningData();
            ADAV basic = ADAV.ADAVObject;
            new BurningData();
            Assert.NotNull(basic);
            Assert.Same(basic, ADAV.ADAVObject);

            handler.InitExtended();
            ADAV extended = ADAV.ADAVObject;
            handler.InitExtended();
            Assert.NotSame(basic, extended);
            Assert.Same(extended, ADAV.ADAVObject);

            handler.Deinit();
            Assert.Null(ADAV.ADAVObject);
            new BurningData();
            Assert.NotNull(ADAV.ADAVObject);
        }
    }
}
