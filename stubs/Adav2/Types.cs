// Stand-in for the maker's disc-burning device library (Adav2): the enums and the progress delegate.
namespace Adav2.Interop.Types
{
    public enum MediumType
    {
        mtDVDROM,
        mtDVDR,
        mtDVDPlusR,
        mtDVDPlusRDL,
        mtDVDRW,
        mtDVDPlusRW,
        mtDVDRAM,
        mtHDDVDROM,
        mtHDDVDR,
        mtBluRayROM,
        mtBluRayR,
    }

    public enum WriteModes
    {
        wmNormal,
    }

    public enum ADAVUDFVersions
    {
        udfvUDF25,
    }

    /// <summary>
    /// Units of a write speed: dsuMultiple1 counts multiples of the medium's own 1x speed,
    /// dsuXRatio_BluRay multiples of the Blu-ray 1x speed.
    /// </summary>
    public enum DriveSpeedUnits
    {
        dsuMultiple1,
        dsuXRatio_BluRay,
    }

    /// <summary>
    /// Write progress from 0 to 1.
    /// </summary>
    public delegate void ProgressCallbackHandler(global::Adav2.Interop.DiscWriter sender, double progress);
}
