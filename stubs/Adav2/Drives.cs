// Stand-in for the maker's disc-burning device library (Adav2): the drives, each holding a blank disc.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// Lists the writer drives. There is no hardware: the list holds a DVD writer with a blank
    /// DVD+R and a Blu-ray writer with a blank BD-R, so both the DVD and the Blu-ray path can run.
    /// </summary>
    public static class DriveManager
    {
        private static readonly List<Drive> m_drives = new List<Drive>();

        public static ReadOnlyCollection<Drive> Drives
        {
            get
            {
                return m_drives.AsReadOnly();
            }
        }

        public static void UpdateDrives()
        {
            if (m_drives.Count == 0)
            {
                // 2295104 and 12219392 sectors of 2048 bytes: a single-layer DVD+R and BD-R.
                m_drives.Add(new Drive("DVD writer", MediumType.mtDVDPlusR, 4700372992L, new double[] { 2.4, 4, 8, 16 }));
                m_drives.Add(new Drive("Blu-ray writer", MediumType.mtBluRayR, 25025314816L, new double[] { 2, 4, 6 }));
            }
        }
    }

    /// <summary>
    /// A writer drive that always holds a blank disc of one medium type.
    /// </summary>
    public class Drive
    {
        private readonly MediumType m_mediumType;
        private readonly long m_capacityBytes;
        private readonly double[] m_writeSpeeds;
        private Disc m_disc;

        internal Drive(string name, MediumType mediumType, long capacityBytes, double[] writeSpeeds)
        {
            Name = name;
            m_mediumType = mediumType;
            m_capacityBytes = capacityBytes;
            m_writeSpeeds = writeSpeeds;
        }

        public string Name { get; }

        public bool HasDisc
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The disc in the drive, read again after ClearDisc.
        /// </summary>
        public Disc Disc
        {
            get
            {
                if (m_disc == null)
                {
                    m_disc = new Disc(m_mediumType, m_capacityBytes, m_writeSpeeds);
                }
                return m_disc;
            }
        }

        /// <summary>
        /// The drive object handed to the video encoder: the drive itself.
        /// </summary>
        public Drive ADAVDriveObject
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Drops the cached disc state.
        /// </summary>
        public void ClearDisc()
        {
            m_disc = null;
        }
    }

    /// <summary>
    /// A blank, writable disc.
    /// </summary>
    public class Disc
    {
        private readonly double[] m_writeSpeeds;

        internal Disc(MediumType mediumType, long capacityBytes, double[] writeSpeeds)
        {
            MediumType = mediumType;
            CapacityBytes = capacityBytes;
            m_writeSpeeds = writeSpeeds;
        }

        public bool IsWritable
        {
            get
            {
                return true;
            }
        }

        public MediumType MediumType { get; }

        public long CapacityBytes { get; }

        /// <summary>
        /// The disc's write speeds as multiples of its medium's 1x speed (the unit src asks for).
        /// </summary>
        public ReadOnlyCollection<double> GetWriteSpeeds(DriveSpeedUnits unit)
        {
            return new ReadOnlyCollection<double>(m_writeSpeeds);
        }
    }
}
