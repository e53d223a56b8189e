// Stand-in for the maker's disc-burning device library (Adav2): data disc projects and their writer.
using System.Collections.Generic;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// <summary>
    /// A data disc to be written: settings, target disc and the disc's file tree (VirtualDisc).
    /// </summary>
    public class DataDiscProject
    {
        public DataDiscProject()
        {
            VirtualDisc = new DataDisc();
        }

        public WriteModes WriteMode { get; set; }

        public ADAVUDFVersions UDFVersion { get; set; }

        public DataDisc VirtualDisc { get; }

        /// <summary>
        /// There is no device to aim at, so the target disc is not kept.
        /// </summary>
        public void SetDestDisc(Disc disc)
        {
        }

        /// <summary>
        /// There is no device to slow down, so the speed is not kept.
        /// </summary>
        public void SetWriteSpeed(double speed, DriveSpeedUnits unit)
        {
        }
    }

    /// <summary>
    /// The contents of a data disc: its title and root folder.
    /// </summary>
    public class DataDisc
    {
        public DataDisc()
        {
            RootFolder = new Folder();
        }

        public string Title { get; set; }

        public Folder RootFolder { get; }
    }

    /// <summary>
    /// A folder on a data disc: files (by native path and name on disc) and subfolders.
    /// </summary>
    public class Folder
    {
        private readonly List<KeyValuePair<string, string>> m_files = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, Folder>> m_folders = new List<KeyValuePair<string, Folder>>();

        public void AddFile(string nativePath, string fileName)
        {
            m_files.Add(new KeyValuePair<string, string>(nativePath, fileName));
        }

        public Folder CreateFolder(string name)
        {
            Folder folder = new Folder();
            m_folders.Add(new KeyValuePair<string, Folder>(name, folder));
            return folder;
        }

        internal int CountFiles()
        {
            int count = m_files.Count;
            foreach (KeyValuePair<string, Folder> current in m_folders)
            {
                count += current.Value.CountFiles();
            }
            return count;
        }
    }

    /// <summary>
    /// Writes a data disc project. There is no device: Write reports progress once per file of the
    /// project (or once at the end when it has none) and completes.
    /// </summary>
    public class DiscWriter
    {
        private readonly DataDiscProject m_project;

        public DiscWriter(DataDiscProject project)
        {
            m_project = project;
        }

        public event ProgressCallbackHandler ProgressCallback;

        /// <summary>
        /// Whether the disc is closed after writing.
        /// </summary>
        public bool FinalizePolicy { get; set; }

        public void Write()
        {
            int count = m_project.VirtualDisc.RootFolder.CountFiles();
            if (count == 0)
            {
                ProgressCallback?.Invoke(this, 1.0);
                return;
            }
            for (int i = 1; i <= count; i++)
            {
                ProgressCallback?.Invoke(this, (double)i / count);
            }
        }
    }
}
