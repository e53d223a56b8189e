/*
 * Writes one log entry per drive the system reports. Ready drives get label, type, file system
 * format, total size and free space in megabytes. Drives that are not ready get only their name
 * and type. An exception on one drive is logged, and the loop moves on to the next drive.
 */
using System.IO;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MovieStudio.Classes
{
    public class CDriveInformation
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// extra info zu drives erzeugen (Ticket #1038)
        /// </summary>
        public static void LogDrivesInformation()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                try
                {
                    // VolumeLabel, DriveFormat and the size properties throw on a drive that is
                    // not ready, for example an empty optical drive, so only ready drives query
                    // them.
                    if (d.IsReady == true)
                    {
                        log.Info(
                            "Name: " + d.Name +
                            "\nLabel: " + d.VolumeLabel +
                            "\nType: " + d.DriveType +
                            "\nFormat: " + d.DriveFormat +
                            "\nTotal size (MB): " + (d.TotalSize / 1024 / 1024) +
                            "\nFree space (MB): " + (d.AvailableFreeSpace / 1024 / 1024));
                    }
                    else
                    {
                        log.Info("Name: " + d.Name + "\nType: " + d.DriveType);
                    }
                }
                catch (System.Exception e)
                {
                    // One failing drive does not stop the report for the remaining drives.
                    log.Exception(e);
                }
            }
        }
    }
}
