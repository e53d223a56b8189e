/*
 * Drives application start-up and shutdown around the native Moviestudio.Instance singleton, which
 * holds the shared paths and settings. App_BeforeStartup turns the command line into a mode flag
 * and an optional file and hands both to the native OnBeforeStartup. App_AfterStartup then passes
 * the log manager over, sets the animation frame rate and runs doOnStartup, which registers
 * languages, starts the crash handler, creates the temp folder, initializes the native side and
 * picks the UI language, in that order. After that it either runs a registration check and ends
 * the process with an exit code, or checks the environment and returns false at the first failed
 * check. OnExit undoes this: native teardown, temp cleanup and the resolver pools, with the native
 * singleton last.
 */
using Adav2.Interop;
using Ash_Inet;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Microsoft.Win32;
using MovieStudio.Adav;
using MovieStudio.Classes;
using MovieStudio.Classes.Valueconverter;
using MovieStudio.Dialogs;
using MovieStudio.Interop;
using MovieStudio.Properties;
using MovieStudio.Windows.Background;
using Peru;
using System;
using System.Linq;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using MovieStudio.Interop.EffectXml;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : AshApplication
    {
        /// <summary>
        /// Set by App_BeforeStartup only for "-open &lt;path&gt;", and only when that file exists;
        /// otherwise it stays empty.
        /// </summary>
        public String Openfile
        {
            get;
            set;
        }
        /// <summary>
        /// Starts empty; nothing in this class assigns it later.
        /// </summary>
        public String AutoStoreFile
        {
            get;
            set;
        }
        /// <summary>
        /// True when the first argument equals GlobalDefines.CheckFullVersionParameterName,
        /// ignoring case; App_AfterStartup then runs the registration check and ends the process
        /// instead of continuing into the environment checks.
        /// </summary>
        public bool CheckRegistrationState 
        {
            get;
            set;
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Created by showSplash and closed in OnExit if it exists.
        /// </summary>
        private SplashDialog m_splash;

        public App()
        {
            // Both handlers return bool: App_BeforeStartup parses the arguments and
            // App_AfterStartup runs the checks, with the defaults below already in place before
            // either runs.
            this.BeforeStartup += App_BeforeStartup;
            this.AfterStartup += new AshApplication.AshStartupEventHandler(App_AfterStartup);

            Openfile = string.Empty;
            AutoStoreFile = string.Empty;
            CheckRegistrationState = false;
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        /// <summary>
        /// Order matters: native Adav teardown comes first, then the splash, the autosave file and
        /// the whole temp folder created in initDllMainApp, then both preview pools (Deinit joins
        /// their threads), and Moviestudio.Instance.Deinit last, because the steps before it still
        /// read AutosaveURI and TempBaseURI from it.
        /// </summary>
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);
            AdavHandler.Instance.Deinit();

            if (m_splash != null)
            {
                m_splash.Close();
            }

            if (Peru.System.FileExists(Moviestudio.Instance.AutosaveURI))
            {
                Peru.System.DeleteFile(Moviestudio.Instance.AutosaveURI);
            }
            Peru.System.DeleteNonEmptyFolder(Moviestudio.Instance.TempBaseURI);

            ItemPreviewResolver.Instance.Deinit();
            ItemPreviewResolver.InstancePriority.Deinit();

            Moviestudio.Instance.Deinit();
        }

        /// <summary>
        /// The first argument is compared ignoring case. Example: "-i holiday clip.mp4" arrives as
        /// three args, and the loop joins the rest with spaces and cuts the trailing one, giving
        /// nflag 1 and "holiday clip.mp4". "-i" alone gives "Open with " plus the application name,
        /// and "-u" gives nflag 2. "-open &lt;path&gt;" leaves nflag 0 but still passes the path
        /// on. Any other argument, or none, keeps nflag 0 and an empty string.
        /// </summary>
        private bool App_BeforeStartup(object sender, System.Windows.StartupEventArgs e)
        {
            string utilityfile = "";
            int nflag = 0; //0=Movie Studio, 1=Show movie utility, 2=Burn movie utility

            if (e.Args.Count() > 0)
            {
                if (e.Args[0].ToLower().Equals("-i"))
                {
                    nflag = 1;
                    for (int i = 1; i < e.Args.Count(); ++i)
                    {
                        utilityfile = utilityfile + e.Args[i] + " ";
                    }
                    if (utilityfile.Length > 0)
                    {
                        utilityfile = utilityfile.Substring(0, utilityfile.Length - 1);
                    }
                    else
                    {
                        utilityfile = "Open with " + Codeman.ApplicationName;
                    }
                }
                else if (e.Args[0].ToLower().Equals("-u"))
                {
                    nflag = 2;
                }
                else if (e.Args[0].ToLower().Equals("-open") && e.Args.Length >= 2)
                {
                    utilityfile = e.Args[1];
                    // The native path is converted to a Peru URI before the existence check, since
                    // Peru.System takes that form.
                    if (Peru.System.FileExists(Peru.Pathes.NativePathToUri(utilityfile)))
                    {
                        Openfile = utilityfile;
                    }
                }
                else if (e.Args[0].ToLower().Equals(GlobalDefines.CheckFullVersionParameterName.ToLower()))
                {
                    CheckRegistrationState = true;
                }


            }

            //init dll
            int nResult = Moviestudio.Instance.OnBeforeStartup(nflag, utilityfile);
            // A nonzero code from the native side is logged and reported as failure by returning
            // false.
            if (nResult != 0)
            {
                log.Warning("BeforeStartup error: " + nResult);
                return false;
            }
            return true;
        }

        public bool IsRegisteredMovieStudioProInstalled()
        {
            return false;
        }

        private bool App_AfterStartup(object sender, System.Windows.StartupEventArgs e)
        {
            // The global log manager pointer is handed to the native side before any other native
            // call in this method.
            Moviestudio.Instance.OnAddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());

            // Changes the default DesiredFrameRate of every Timeline, so animations that set no
            // frame rate of their own run at GlobalDefines.TimelineFramerate; WPF throws if
            // metadata for the same type is overridden twice, so this must run only once per
            // process.
            System.Windows.Media.Animation.Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(System.Windows.Media.Animation.Timeline),
                new System.Windows.FrameworkPropertyMetadata { DefaultValue = GlobalDefines.TimelineFramerate });


            // Runs before both branches below, so the registration check and every error dialog
            // have languages, the crash handler and native init in place.
            doOnStartup();


            // InitGUI first receives the product data, with a flag that is true when the numeric
            // VersionState is 5 or less. The process then exits with code 1 when
            // RegistrationManagerIsFullVersion reports a full version, and with 0 when it does not
            // or when it throws, so the exit code carries the result.
            if (CheckRegistrationState)
            {
                Moviestudio.Instance.InitGUI(
                    Codeman.ApplicationName,
                    Codeman.ProductNumber,
                    Codeman.UpdateVersionShort,
                    (int)Codeman.VersionState <= 5,
                    Codeman.WindowsRegistryKey,
                    Ash_Lang2.AshLangManager.CurrentLanguage.FullID
                    );

                try
                {
                    if (AshInetManager.RegistrationManagerIsFullVersion())
                    {
                        Moviestudio.Instance.Deinit();
                        System.Environment.Exit(1);
                    }
                    else
                    {
                        Moviestudio.Instance.Deinit();
                        System.Environment.Exit(0);
                    }
                }
                catch (Exception)
                {
                    Moviestudio.Instance.Deinit();
                    System.Environment.Exit(0);
                }
                return false;
            }


            CDriveInformation.LogDrivesInformation();

            if (IsRegisteredMovieStudioProInstalled())
            {
                // Lang._ takes a key and a default text; the placeholders in the text are then
                // filled with the successor product name and the application name.
                string caption = Lang._("MovieStudio.MainWindow.MovieStudioProInstalled.title", "%SUCCESSORNAME% found").Replace("%SUCCESSORNAME%", "Pelmerel Movie Studio Pro");
                string message = Lang._("MovieStudio.MainWindow.MovieStudioProInstalled.Description", "%APPNAME% has found an existing installation of %SUCCESSORNAME% and has been deactivated. Please use your licensed copy of %SUCCESSORNAME%.").Replace("%APPNAME%", Codeman.ApplicationName).Replace("%SUCCESSORNAME%", "Pelmerel Movie Studio Pro");
                MessageDialog.Show(message, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                Moviestudio.Instance.Deinit();
                return false;
            }

            // The checks run in the order graphics, audio, Windows Media Player. The first failure
            // shows a localized error, deinitializes the native side and returns false, so the
            // later checks are skipped.
            if (!Moviestudio.Instance.Check3DDevice())
            {
                string sCaption = Lang._("MovieStudio.App.graphics.Caption", "Graphics card not valid");
                string sMessage = Lang._("MovieStudio.App.graphics.Message", "Your graphics card needs at least Pixel- and Vertex-Shader 2.0 support in order to function properly. Please update your graphics drivers or upgrade your graphics card to a newer version.");
                MessageDialog.Show(sMessage, sCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Moviestudio.Instance.Deinit();
                return false;
            }
            if (!Moviestudio.Instance.CheckAudioDevice())
            {
                string sCaption = Lang._("MovieStudio.App.audio.Caption", "No sound card detected");
                string sMessage = Lang._("MovieStudio.App.audio.Message", "You need a sound card for %APPNAME% to work propertly.").Replace("%APPNAME%", Codeman.ApplicationName);
                MessageDialog.Show(sMessage, sCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Moviestudio.Instance.Deinit();
                return false;
            }

            WindowsMediaPlayerChecker mediaPlayerChecker = new WindowsMediaPlayerChecker();
            int major = mediaPlayerChecker.GetMajorVersionNumber();
            // A major version of 9 or lower fails; 10 and above pass.
            if (major < 10)
            {
                string sCaption = Lang._("MovieStudio.App.WMPMissing.Caption", "Windows Media Player");
                string sMessage = Lang._("MovieStudio.App.WMPMissing.Message", "Windows Media Player is missing on your system or is older than Windows Media Player 10. Please install at least Windows Media Player 10 for WMV encoding.");
                MessageDialog.Show(sMessage, sCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Moviestudio.Instance.Deinit();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the splash, using the trial look when VersionState is Trial_Limited or Trial_Full,
        /// and keeps pumping messages with DoEvents until the fade-in event clears bInProgress.
        /// doOnStartup runs from that event handler, so this method returns only after the fade-in
        /// event has fired.
        /// </summary>
        private void showSplash()
        {
            m_splash = new SplashDialog(Codeman.VersionState == Codeman.VersionStates.Trial_Limited || Codeman.VersionState == Codeman.VersionStates.Trial_Full);
            bool bInProgress = true;
            m_splash.OnFadeInComplete += new SplashDialog.OnFadeInCompletedEventHandler((SplashDialog sender) =>
            {
                bInProgress = false;
                doOnStartup();
            });
            m_splash.ShowSplash();

            while (bInProgress)
            {
                base.DoEvents();
            }
        }

        private void doOnStartup()
        {
            //Languages had to be initialized first, because errors which occur after this point will be logged in the log file and therefore need the lang id.
            initLangs();

            // A nonzero result is logged and Shutdown is requested.
            int nResult = initCrashhandler();
            if (nResult != 0)
            {
                log.Warning("initCrashhandler error: " + nResult);
                this.Shutdown();
            }

            // Throws when native init fails; doOnStartup does not catch it.
            initDllMainApp();

            // Comes after native init because the stored language is read through
            // Moviestudio.Instance.LoadString.
            setCurrentLanguage();
        }

        private void initDllMainApp()
        {
            // The folder is the system temp path plus the application name, as in
            // "<temp>/<ApplicationName>/"; it is converted to native form and back, so TempBaseURI
            // holds the form that NativePathToUri produces.
            Peru.Uri temp = Peru.Pathes.NativePathToUri(System.IO.Path.GetTempPath());
            Peru.Uri tempFolder = new Peru.Uri(temp, new Peru.Uri(Codeman.ApplicationName + "/"));
            tempFolder = Peru.Pathes.NativePathToUri(Peru.Pathes.UriToNativePath(tempFolder));
            Peru.System.CreateFolder(tempFolder, false);
            // TempBaseURI is set before Init, and OnExit later deletes this folder together with
            // its content.
            Moviestudio.Instance.TempBaseURI = tempFolder;
        
            log.Info("MovieStudio App startup");

            bool bResult = Moviestudio.Instance.Init();
            if (!bResult)
            {
                log.Warning("Error on InitStartup");
                throw new Exception("error during init_startup");
            }

        }

        /// <summary>
        /// The system language ID, or "en-us" when it is empty, is passed as the default to
        /// LoadString under REG_CURRENT_LANGUAGE. The resulting ID sets both the UI language
        /// manager and the product language of Ash_Inet.
        /// </summary>
        private void setCurrentLanguage()
        {
            string sLangID = LangID2.Interop.LanguageID.SystemLanguageID.FullID;
            if (sLangID.Length == 0)
            {
                sLangID = "en-us";
            }
            sLangID = Moviestudio.Instance.LoadString(GlobalDefines.REG_CURRENT_LANGUAGE, sLangID);
            LangID2.Interop.LanguageID langID = new LangID2.Interop.LanguageID(sLangID);

            log.Info("PoApp setting the current language to " + sLangID);
            AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID(sLangID);
            Ash_Inet.Ash_Inet2.ainet_SetProductLang(langID.FullID);
        }

        /// <summary>
        /// Returns the native result unchanged; doOnStartup treats any value other than 0 as
        /// failure.
        /// </summary>
        private int initCrashhandler()
        {
            log.Info("initializing photooptimizer crashhandler");
            string sCrashLogFilename = CreateCrashlogFilenameForLibrary("moviestudio_shared.dll");
            return Moviestudio.Instance.OnInitCrashhandler(sCrashLogFilename, "MovieStudio", "");
        }

        /// <summary>
        /// Registers six language file groups under LanguagePath, each by file prefix and group
        /// name; this is why it comes first in doOnStartup.
        /// </summary>
        private void initLangs()
        {
            log.Info("initializing languages");
            AshLangManager.Add(LanguagePath, "peru-", "peru");
            AshLangManager.Add(LanguagePath, "amf2-", "amf2");
            AshLangManager.Add(LanguagePath, "portal-", "portal");
            AshLangManager.Add(LanguagePath, "MovieStudio-", "MovieStudio");
            AshLangManager.Add(LanguagePath, "CommonCS-", "CommonCS");
            AshLangManager.Add(LanguagePath, "MovieStudioCS-", "MovieStudioCS");
        }

        /// <summary>
        /// This property and the ones below only forward to Moviestudio.Instance, so they return
        /// whatever the native side holds at the time of the call.
        /// </summary>
        public Peru.Uri VideoCacheBaseUri
        {
            get
            {
                return Moviestudio.Instance.VideoCacheBaseURI;
            }
        }

        public Peru.Uri TempBaseUri
        {
            get
            {
                return Moviestudio.Instance.TempBaseURI;
            }
            set
            {
                // Replacing the value also changes the folder that OnExit deletes.
                Moviestudio.Instance.TempBaseURI = value;
            }
        }

        public Peru.Uri PreviewSkinUri
        {
            get
            {
                return Moviestudio.Instance.PreviewSkinUri;
            }
        }

        public Peru.Uri EffectsBaseUri
        {
            get
            {
                return Moviestudio.Instance.EffectBaseURI;
            }
        }

        public Peru.Uri ThemesBaseUri
        {
            get
            {
                return Moviestudio.Instance.ThemeBaseURI;
            }
        }

        public Peru.Uri ProfileUri
        {
            get
            {
                // Builds a new URI for profile.xml under ProfileBaseURI on each call.
                return new Peru.Uri(Moviestudio.Instance.ProfileBaseURI, new Peru.Uri("profile.xml"));
            }
        }
    }
}
