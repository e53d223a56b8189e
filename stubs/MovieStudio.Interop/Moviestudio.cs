// Stand-in for the program's native engine host: startup, devices and help (a plain page beside the exe) are plain stand-ins; settings, paths, project files, features and file extensions work for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;

namespace MovieStudio.Interop
{
    /// <summary>
    /// The engine host, one per process. Settings are kept in a plain "key=value" file in the
    /// user's application-data folder and written on every store; the data folders (themes,
    /// effects, profile.xml) are the ones shipped beside the exe.
    /// </summary>
    public class Moviestudio
    {
        private static readonly Moviestudio s_instance = new Moviestudio();

        private readonly object m_settingsLock = new object();
        private Dictionary<string, string> m_settings;
        private readonly string m_userFolder;
        private readonly string m_dataFolder;
        private readonly object m_license = new object();

        private Moviestudio()
        {
            m_userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MovieStudio");
            m_dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        }

        public static Moviestudio Instance
        {
            get { return s_instance; }
        }

        /// <summary>The user's application-data folder of the program.</summary>
        internal string UserFolder
        {
            get { return m_userFolder; }
        }

        /// <summary>
        /// nFlag 0 = normal start, 1 = movie utility for sUtilityFile, 2 = burn utility. 0 = go on.
        /// </summary>
        public int OnBeforeStartup(int nFlag, string sUtilityFile)
        {
            return 0;
        }

        /// <summary>The stand-in engine writes no log of its own, so the log manager is not used.</summary>
        public void OnAddProxyLogManager(IntPtr logManager)
        {
        }

        /// <summary>The stand-in installs no crash handler. 0 = ok.</summary>
        public int OnInitCrashhandler(string sCrashLogFile, string sAppName, string sExtra)
        {
            return 0;
        }

        /// <summary>Creates the user folders (application data, video cache, preview skin).</summary>
        public bool Init()
        {
            Directory.CreateDirectory(m_userFolder);
            Directory.CreateDirectory(Path.Combine(m_userFolder, "videocache"));
            Directory.CreateDirectory(Path.Combine(m_userFolder, "previewskin"));
            return true;
        }

        /// <summary>The stand-in engine has no GUI of its own to set up.</summary>
        public void InitGUI(string sAppName, string sProductNumber, string sVersionShort, bool bBetaOrTrial, string sRegistryKey, string sLangFullId)
        {
        }

        /// <summary>The stand-in renders without a 3D device, so this is always true.</summary>
        public bool Check3DDevice()
        {
            return true;
        }

        /// <summary>The stand-in plays no sound, so this is always true.</summary>
        public bool CheckAudioDevice()
        {
            return true;
        }

        public bool OnWindowShown(Window mainWindow)
        {
            return true;
        }

        /// <summary>Nothing to release; may run any number of times. Paths still answer afterwards.</summary>
        public void Deinit()
        {
        }

        /// <summary>
        /// Opens the help page beside the exe (help\&lt;language id&gt;.html; en-us.html for a language
        /// without one) at the topic's anchor in the system's default program.
        /// </summary>
        public void ShowHelp(string sLangFullId, string sHelpTopicId)
        {
            Peru.Debug.OutputDebugString("ShowHelp language " + sLangFullId + " topic " + sHelpTopicId + "\n");
            string sFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "help");
            string sPage = Path.Combine(sFolder, sLangFullId + ".html");
            if (!File.Exists(sPage))
            {
                sPage = Path.Combine(sFolder, "en-us.html");
            }
            Process.Start(new ProcessStartInfo(new Uri(sPage).AbsoluteUri + "#" + sHelpTopicId) { UseShellExecute = true });
        }

        /// <summary>The stand-in does not hook Windows autoplay.</summary>
        public void StartCancelAutoplay()
        {
        }

        public void StopCancelAutoplay()
        {
        }

        /// <summary>
        /// True if a file can be created in the folder (or, for a file, its parent folder).
        /// </summary>
        public bool WriteInDirectoryAllowed(Peru.Uri fileOrFolder)
        {
            string sPath = Peru.Pathes.UriToNativePath(fileOrFolder);
            string sFolder = Directory.Exists(sPath) ? sPath : Path.GetDirectoryName(sPath);
            try
            {
                string sTestFile = Path.Combine(sFolder, Guid.NewGuid().ToString("N") + ".tmp");
                using (new FileStream(sTestFile, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>An opaque handle handed to the burner; it carries no key.</summary>
        public object License
        {
            get { return m_license; }
        }

        /// <summary>Default texts of the first (0) and second (1) theme background.</summary>
        public string getBackgroundText(int nIndex)
        {
            switch (nIndex)
            {
                case 0:
                    return "My Movie";
                case 1:
                    return "The End";
                default:
                    return string.Empty;
            }
        }

        public Features GetFeatures()
        {
            return new Features();
        }

        /// <summary>The usual extensions of the type, with the dot, lower-case; null for types that are not files with an extension.</summary>
        public FileExtensions GetFileExtensions(Filetypes type)
        {
            switch (type)
            {
                case Filetypes.Video:
                    return new FileExtensions(FileExtensions.VideoExtensions);
                case Filetypes.Audio:
                    return new FileExtensions(FileExtensions.AudioExtensions);
                case Filetypes.Image:
                    return new FileExtensions(FileExtensions.ImageExtensions);
                case Filetypes.ProjectFile:
                    return new FileExtensions(FileExtensions.ProjectExtensions);
                default:
                    return null;
            }
        }

        // Settings

        public string LoadString(string sKey, string sDefault)
        {
            lock (m_settingsLock)
            {
                string sValue;
                return GetSettings().TryGetValue(sKey, out sValue) ? sValue : sDefault;
            }
        }

        public void StoreString(string sKey, string sValue)
        {
            lock (m_settingsLock)
            {
                GetSettings()[sKey] = sValue ?? string.Empty;
                WriteSettings();
            }
        }

        public int LoadInt(string sKey, int nDefault)
        {
            int nValue;
            return int.TryParse(LoadString(sKey, null), out nValue) ? nValue : nDefault;
        }

        public void StoreInt(string sKey, int nValue)
        {
            StoreString(sKey, nValue.ToString());
        }

        private string SettingsFile
        {
            get { return Path.Combine(m_userFolder, "settings.txt"); }
        }

        private Dictionary<string, string> GetSettings()
        {
            if (m_settings == null)
            {
                m_settings = new Dictionary<string, string>();
                if (File.Exists(SettingsFile))
                {
                    foreach (string sLine in File.ReadAllLines(SettingsFile, Encoding.UTF8))
                    {
                        int nPos = sLine.IndexOf('=');
                        if (nPos > 0)
                        {
                            m_settings[sLine.Substring(0, nPos)] = sLine.Substring(nPos + 1);
                        }
                    }
                }
            }
            return m_settings;
        }

        private void WriteSettings()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> pair in m_settings)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }
            Directory.CreateDirectory(m_userFolder);
            File.WriteAllLines(SettingsFile, lines, Encoding.UTF8);
        }

        // Paths

        /// <summary>Set by the app before Init.</summary>
        public Peru.Uri TempBaseURI { get; set; }

        public Peru.Uri ThemeBaseURI
        {
            get { return FolderUri(Path.Combine(m_dataFolder, "themes")); }
        }

        public Peru.Uri EffectBaseURI
        {
            get { return FolderUri(Path.Combine(m_dataFolder, "effects")); }
        }

        /// <summary>The folder that holds profile.xml.</summary>
        public Peru.Uri ProfileBaseURI
        {
            get { return FolderUri(m_dataFolder); }
        }

        /// <summary>A folder for the preview window's skin; the stand-in preview draws none.</summary>
        public Peru.Uri PreviewSkinUri
        {
            get { return FolderUri(Path.Combine(m_userFolder, "previewskin")); }
        }

        public Peru.Uri VideoCacheBaseURI
        {
            get { return FolderUri(Path.Combine(m_userFolder, "videocache")); }
        }

        public Peru.Uri AutosaveURI
        {
            get { return Peru.Pathes.NativePathToUri(Path.Combine(m_userFolder, "autosave.msproj")); }
        }

        public Peru.Uri LastProjectUri
        {
            get { return Peru.Pathes.NativePathToUri(Path.Combine(m_userFolder, "lastproject.msproj")); }
        }

        private static Peru.Uri FolderUri(string sFolder)
        {
            return Peru.Pathes.NativePathToUri(sFolder + Path.DirectorySeparatorChar);
        }

        // Projects

        /// <summary>False if the file cannot be read as a project.</summary>
        public bool LoadProject(Peru.Uri uri, out List<ItemData.ItemData> items, out Peru.ValueStore commonValues)
        {
            return ProjectFile.Load(uri, out items, out commonValues);
        }

        public void SaveProject(Peru.Uri uri, List<ItemData.ItemData> items, Peru.ValueStore commonValues)
        {
            ProjectFile.Save(uri, items, commonValues);
        }
    }

    /// <summary>
    /// The edition switches of this product: all three modules, the theme wizard and every effect
    /// are on. These are not a licence check.
    /// </summary>
    public class Features
    {
        public bool EnableCreateMovieModule
        {
            get { return true; }
        }

        public bool EnableCutCommercialsModule
        {
            get { return true; }
        }

        public bool EnableConverterModule
        {
            get { return true; }
        }

        public bool EnableThemeCreationWizard
        {
            get { return true; }
        }

        /// <summary>Shows the marketing bar after a successful encode.</summary>
        public bool EnableMarketingButtons
        {
            get { return true; }
        }

        public bool ShowMainWindowSplitter
        {
            get { return true; }
        }

        /// <summary>True: messages use the program's own dialog instead of the system message box.</summary>
        public bool DisableSystemMessageBox
        {
            get { return true; }
        }

        public long EffectFilterFeatures
        {
            get { return FeatureStructDefines.nEffectFilterAll; }
        }
    }

    /// <summary>Bits of Features.EffectFilterFeatures, one per filter effect.</summary>
    public static class FeatureStructDefines
    {
        public const long nEffectFilterNormalize = 1L << 0;
        public const long nEffectFilterSpeed = 1L << 1;
        public const long nEffectFilterVolume = 1L << 2;
        public const long nEffectFilterRotation = 1L << 3;
        public const long nEffectFilterFlip = 1L << 4;
        public const long nEffectFilterColor = 1L << 5;
        public const long nEffectFilterSharpen = 1L << 6;
        public const long nEffectFilterOldMovie = 1L << 7;
        public const long nEffectFilterGreyscale = 1L << 8;
        public const long nEffectFilterSepia = 1L << 9;
        public const long nEffectFilterInverse = 1L << 10;

        internal const long nEffectFilterAll = (1L << 11) - 1;
    }

    /// <summary>File categories of the app's file lists and filters.</summary>
    public enum Filetypes
    {
        Video,
        Audio,
        Image,
        ProjectFile,
        THEME,
        TRANSITION,
        OVERLAY,
        camstudio_cursor,
    }

    /// <summary>A list of file extensions, with the dot, lower-case.</summary>
    public class FileExtensions : IEnumerable<string>, IDisposable
    {
        internal static readonly string[] VideoExtensions =
        {
            ".avi", ".mp4", ".m4v", ".mov", ".wmv", ".asf", ".mpg", ".mpeg", ".m2v", ".vob",
            ".ts", ".mts", ".m2ts", ".mkv", ".flv", ".3gp", ".dv",
        };

        internal static readonly string[] AudioExtensions =
        {
            ".mp3", ".wav", ".wma", ".ogg", ".m4a", ".aac", ".flac", ".aif", ".aiff",
        };

        internal static readonly string[] ImageExtensions =
        {
            ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff",
        };

        internal static readonly string[] ProjectExtensions =
        {
            ".msproj",
        };

        private readonly string[] m_extensions;

        internal FileExtensions(string[] extensions)
        {
            m_extensions = extensions;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return ((IEnumerable<string>)m_extensions).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Text layout of the renderer.</summary>
    public static class Utils
    {
        /// <summary>
        /// The text box of a text item in pixels of an image of the given size. A free text item
        /// uses its target rectangle; the stand-in lays out no themed text, so a themed text item
        /// gets the whole image.
        /// </summary>
        public static ItemData.MovieStudioRect GetTextBoundingBox(int nImageWidth, int nImageHeight, ItemData.ReferenceItemData textItem)
        {
            ItemData.TextItemData text = textItem as ItemData.TextItemData;
            if (text != null)
            {
                ItemData.MovieStudioRect target = text.TargetRect;
                return new ItemData.MovieStudioRect(target.x * nImageWidth, target.y * nImageHeight, target.w * nImageWidth, target.h * nImageHeight);
            }
            return new ItemData.MovieStudioRect(0, 0, nImageWidth, nImageHeight);
        }
    }
}
