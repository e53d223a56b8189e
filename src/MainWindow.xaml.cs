/*
 * Hosts the main WPF window as a shell that swaps feature modules in and out. After content first
 * renders, it runs crash and autosave checks, starts the native layer and shows a startup dialog.
 * The dialog's choice puts one wizard into contentControl and makes it m_activeModule.
 * HandleMainCommand handles project, settings, language and help commands itself, sends prefixed
 * commands to the native Ash_Inet2 layer and forwards the rest to the active module. Projects load
 * and save as an item list plus a ValueStore through Moviestudio.Instance, and m_currentProjectURI
 * tracks the user's own file while autosave and last-project copies record that path in the
 * settings store.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Drawing;
using System.Collections.Generic;
using LangID2.Interop;
using Ash_Inet;
using MovieStudio.Classes;
using Peru;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common;
using MovieStudio.Dialogs;
using MovieStudio.Convert;
using MovieStudio.CutCommercial;
using System.Windows.Threading;
using System.Threading;
using MovieStudio.Controls;
using System.Linq;
using MovieStudio.Interfaces;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using ItemData = MovieStudio.Interop.ItemData;

using MovieStudio.Interop;
using System.Windows.Media;

namespace MovieStudio
{
    public partial class MainWindow : AshWindowBase
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set in MainWindow_ContentRendered before the crash prompt clears the crash logs, so it
        /// still reports a crash after that cleanup.
        /// </summary>
        public bool HadCrashLastTime { get; set; }

        public DisplaySettings Settings { get; set; }

        /// <summary>
        /// Menu item data created in the constructor; it feeds both CMainMenuFactory and the
        /// create-movie user control.
        /// </summary>
        MenuItemData m_MenuItemData;
        /// <summary>
        /// Process-wide handle returned by Instance; the constructor overwrites it, so the most
        /// recently constructed window wins.
        /// </summary>
        static MainWindow g_MainWindow = null;

        public static MainWindow Instance
        {
            get { return g_MainWindow; }
        }

        System.Windows.Interop.WindowInteropHelper m_ashInetWindowInteropHelper;
        /// <summary>
        /// Guards the one-time startup sequence in the deferred ContentRendered callback.
        /// </summary>
        bool m_bShownHandled = false;

        FilterEffectsProvider m_FilterEffectsProvider = null;
        TransitionDetailProvider m_TransitionDetailProvider = null;

        /// <summary>
        /// Null when autosave is disabled; replaced on each UpdateProjectAutoSave call.
        /// </summary>
        private DispatcherTimer m_autoSaveTimer = null;
        /// <summary>
        /// Defaults to false, and the autosave tick writes nothing until this is set to true.
        /// </summary>
        public bool AutoSaveAllowed = false;

        /// <summary>
        /// The wizard currently hosted in contentControl, or null while the startup window is up;
        /// most project and command handling goes through it.
        /// </summary>
        private IMainWindowModule m_activeModule;
        /// <summary>
        /// Path of the user's own project file, or null when the project has no save path yet, in
        /// which case saveProject falls back to a Save As dialog.
        /// </summary>
        private Peru.Uri m_currentProjectURI;
        /// <summary>
        /// Set only by the two create-movie paths; ShowStartupWindow calls OnLeave on it before
        /// clearing it.
        /// </summary>
        internal MainWindowUserControl m_mainWindowUserControl;
        public bool bScreenResolutionChecked;

        public MainWindow()
        {
            bScreenResolutionChecked = false;

            // Assigned before InitializeComponent, so Instance is already non-null while the XAML
            // loads and constructs child controls.
            g_MainWindow           = this;

            InitializeComponent();
            m_MenuItemData = new MenuItemData();
            m_MenuItemData.Init();

            HadCrashLastTime = false;

            // Geometry restore happens on Loaded, and startup dialogs are deferred until
            // ContentRendered, after the first frame is drawn.
            this.ContentRendered += new EventHandler(MainWindow_ContentRendered);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closed += new EventHandler(MainWindow_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            this.StateChanged += new EventHandler(MainWindow_StateChanged);
        }

        public bool CheckForRegisteredMovieStudioPro()
        {
            string message = Lang._("MovieStudio.MainWindow.MovieStudioProInstalled.title", "%SUCCESSORNAME% found");
            message = message.Replace("%SUCCESSORNAME%", "Pelmerel Movie Studio Pro");

            message = Lang._("MovieStudio.MainWindow.MovieStudioProInstalled.Description", "%APPNAME% has found an existing installation of %SUCCESSORNAME% and has been deactivated. Please use your licensed copy of %SUCCESSORNAME%.");
            message = message.Replace("%APPNAME%", Codeman.ApplicationName);
            message = message.Replace("%SUCCESSORNAME%", "Pelmerel Movie Studio Pro");

            return true;
        }

        /// <summary>
        /// Blocks the calling UI thread until the action finishes on a separate STA thread, while
        /// pumping UI events so the progress storyboard keeps animating. Any exception thrown by
        /// the action is logged and swallowed, so the caller cannot tell success from failure.
        /// </summary>
        public void RunLongOperationWithEndlessProgress(Action action)
        {
            Thread thr = new Thread(
                new ThreadStart(
                    () =>
                    {
                        try
                        {
                            action.Invoke();
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex);
                        }
                    }
                )
            );

            // STA lets the action create COM or WPF objects that require a single-threaded
            // apartment.
            thr.SetApartmentState(ApartmentState.STA);
            thr.Priority = ThreadPriority.Normal;
            thr.Start();

            // Started only after the worker is running; the matching end storyboard is queued once
            // the Join loop below returns.
            BeginStoryboard((Storyboard)this.Resources["beginLengthyProgress"]);

            // poll in the 50 miliseconds rate for the thread state,
            // until it will be terminated  
            while (!thr.Join(50))
            {
                // this statement allows the progress indicator to progress,
                // by allowing to UI thread to handle all events of the progress 
                // indicator moves, while long operatio is running
                if (Application.Current != null)
                {
                    ((AshApplication)Application.Current).DoEvents();
                }
            }

            // stop and hide the progress indicator when the long operation is complete 
            Dispatcher.BeginInvoke((System.Action)delegate
            {
                BeginStoryboard((Storyboard)this.Resources["endLengthyProgress"]);
            }, new object[] { });
        }

        /// <summary>
        /// Returns true when it is fine to proceed: there is no module, there are no unsaved
        /// changes, or the user answered Yes. A Yes answer also runs the save command before
        /// returning. A No answer returns false, and callers such as MainWindow_Closing, newProject
        /// and the load methods then abort.
        /// </summary>
        private bool EnsureChangesSaved()
        {
            if (m_activeModule != null)
            {
                if (m_activeModule.HasUnsavedChanges())
                {
                    if (MessageBoxResult.Yes == MessageDialog.Show(Lang._("Moviestudio.MainWindow.ChangesLossWarning", "There are unsaved changes.\nDo you really want to quit?"), Codeman.ApplicationName, MessageBoxButton.YesNo))
                    {
                        HandleMainCommand(MainCommands.saveproject);
                        return true;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Closing is cancelled in two cases: the user declines in EnsureChangesSaved, or the
        /// active module reports that it could not abort its running processes.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!EnsureChangesSaved())
            {
                e.Cancel = true;
                return;
            }

            if (m_activeModule != null)
            {
                if (!m_activeModule.AbortRunningProcesses())
                {
                    e.Cancel = true;
                }
            }
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Routed through HandleMainCommand; this command has no case of its own there, so it
            // reaches the active module through the default branch.
            HandleMainCommand(MainCommands.WindowStateChanged);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // m_bWasVisible is set only in MainWindow_ContentRendered, so a window closed before
            // it ever rendered does not overwrite the stored geometry.
            if (m_bWasVisible)
            {
                storeWindowPosition();
            }
        }
        private bool m_bWasVisible = false;

        public void ShowMarketingBar(bool bShow)
        {
            if (bShow)
            {
                this.marketingBar.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.marketingBar.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public Storyboard DefaultFadeInStoryboard
        {
            // TryFindResource yields null when the key is missing, and the cast then passes the
            // null through instead of throwing.
            get { return (Storyboard)this.TryFindResource("defaultFadeInStoryboard"); }
        }

        public Storyboard DefaultFadeOutStoryboard
        {
            get { return (Storyboard)this.TryFindResource("defaultFadeOutStoryboard"); }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // restoreWindowPostition runs here, before the first render, so the window appears
            // directly at its stored size and place.
            ShowMarketingBar(false);

            restoreWindowPostition();

            base.Title = Codeman.ApplicationName;
            CheckFirstStart();

            // The last flag is true for any version state ordered before Stable.
            Moviestudio.Instance.InitGUI(Codeman.ApplicationName,
                                         Codeman.ProductNumber,
                                         Codeman.UpdateVersionShort,
                                         (Codeman.VersionState < Codeman.VersionStates.Stable),
                                         Codeman.WindowsRegistryKey,
                                         AshLangManager.CurrentLanguage.FullID);
            // clear cache
            MovieStudio.Classes.VideoPreviewItemCache.Instance.CleanupCacheOldItems();

            // The handler fires every time ShowStartupWindow plays fadeOutMainForm; it fades the
            // image back in and shows the large create-movie icon.
            var sb = (Storyboard)this.Resources["fadeOutMainForm"];
            sb.Completed += new EventHandler(board_Completed);
        }

        /// <summary>
        /// The autosave timer tick.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">the event</param>
        private void m_autoSaveTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped for the duration of the save and restarted afterwards, so the
            // next autosave comes a full interval after this one finishes rather than on a fixed
            // clock.
            var tmr = (DispatcherTimer)sender;
            tmr.Stop();
            
            Peru.Debug.OutputDebugString("autosavetimer tick\n");
           
            if (this.AutoSaveAllowed)
            {
                try
                {
                    // Writes the project to the fixed autosave location. In AutoStore mode
                    // saveProjectToURI keeps m_currentProjectURI unchanged and records it in
                    // REG_STORE_AUTOSAVE, so a later restore can find the user's real file.
                    this.saveProjectToURI(Moviestudio.Instance.AutosaveURI, ProjectSaveType.st_AutoStore);
                }
                catch (Exception ex)
                {
                    // Errors are logged only, and the tick falls through to restarting the timer.
                    log.Exception(ex);
                }
            }

            tmr.Start();
        }

        /// <summary>
        /// Updates the project autosave timer.
        /// </summary>
        internal void UpdateProjectAutoSave()
        {
            // Any previous timer is stopped and dropped first, so calling this again after
            // settings change never leaves two timers running.
            if (this.m_autoSaveTimer != null)
                this.m_autoSaveTimer.Stop();
            this.m_autoSaveTimer = null;

            // Autosave is on by default, because a missing setting reads as 1.
            if (MainWindow.Instance.LoadInt(MovieStudio.Classes.GlobalDefines.REG_AUTOSAVE_ENABLED, 1) != 0)
            {
                this.m_autoSaveTimer = new DispatcherTimer();
                int min = Math.Max(1, Math.Min(MainWindow.Instance.LoadInt(MovieStudio.Classes.GlobalDefines.REG_AUTOSAVE_EVERY_X_MINUTE, 5), 30));//limit duration: 1..30 minutes
                // Example: a stored value of 0 becomes 1 minute (60 s), 45 becomes 30 minutes
                // (1800 s), and a missing value gives the default 5 minutes (300 s).
                this.m_autoSaveTimer.Interval = TimeSpan.FromSeconds(min * 60);
                this.m_autoSaveTimer.Tick += new EventHandler(this.m_autoSaveTimer_Tick);
                this.m_autoSaveTimer.Start();
            }
        }

        private void board_Completed(object sender, EventArgs e)
        {
            BeginStoryboard((Storyboard)this.Resources["FadeInImage"]);
            CurrentModuleImageSource = utils.getImageSourceFromResourceFile("/Resources/icon_createmovie_large.png",false);
        }

        void storeWindowPosition()
        {
            // The maximized flag and the bounds are both written unconditionally;
            // restoreWindowPostition reapplies the bounds first and the maximized state last.
            var isMaximized = this.WindowState == WindowState.Maximized;
            StoreInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_MAXIMIZED, isMaximized ? 1 : 0);
            {
                // Bounds are truncated to whole device-independent units when stored.
                StoreInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_POSITION_X, (int)Left);
                StoreInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_POSITION_Y, (int)Top);
                StoreInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_SIZE_W, (int)Width);
                StoreInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_SIZE_H, (int)Height);
            }
        }

        /// <summary>
        /// Default bounds, used when nothing is stored, are 80% of the primary screen's working
        /// area and centred in it. Example: a 1920x1040 working area at 0,0 gives 1536x832 at
        /// x=(1920-1536)/2=192 and y=(1040-832)/2=104.
        /// </summary>
        void restoreWindowPostition()
        {
            var width = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width * 0.8);
            var height = (int)(System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height * 0.8);
            var x = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - width) / 2;
            var y = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top + (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - height) / 2;

            var bMaximized = LoadInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_MAXIMIZED, 0) != 0;
            var posX = LoadInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_POSITION_X, x);
            var posY = LoadInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_POSITION_Y, y);
            var sizeW = LoadInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_SIZE_W, width);
            var sizeH = LoadInt(MovieStudio.Classes.GlobalDefines.REG_LAST_WINDOW_SIZE_H, height);

            // The loaded values go through correctWindowCoordinates by reference, so that method
            // may adjust any of them before they are applied.
            correctWindowCoordinates(ref posX, ref posY, ref sizeW, ref sizeH);
            Width = sizeW;
            Height = sizeH;
            Left = posX;
            Top = posY;
            // Maximizing after the bounds are set makes those bounds the normal-state size the
            // window returns to when restored.
            if (bMaximized) WindowState = WindowState.Maximized;
        }

        bool CheckFirstStart()
        {
            // Returns true only the first time it ever runs, because a missing value reads as 1
            // and 0 is written straight back.
            bool bRes = LoadInt(MovieStudio.Classes.GlobalDefines.REG_FIRSTSTART, 1) != 0;
            StoreInt(MovieStudio.Classes.GlobalDefines.REG_FIRSTSTART, 0);

            return bRes;
        }

        public void SendReport(string sThoughts, string sSpecialTitle, bool bForceAllFiles)
        {
            // Files from any earlier report are cleared first. Logs are attached only when forced
            // or when crash logs exist: forcing attaches all logs and all crashes, otherwise only
            // the current log and all crashes are attached.
            Ash_Inet2.ainet_ProblemReportClearFiles();
            if ((bForceAllFiles) || ((App)App.Current).HasCrashLogs())
            {
                string[] saFiles;
                if (bForceAllFiles) saFiles = ((App)App.Current).GetLogFileList_AllLogsAndAllCrashes();
                else saFiles = ((App)App.Current).GetLogFileList_ActualLogAndAllCrashes();
                foreach (string sFile in saFiles)
                {
                    Ash_Inet2.ainet_ProblemReportAddFile(sFile);
                }
            }
            m_ashInetWindowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
            // EnsureHandle creates the Win32 window handle if it does not exist yet, so the native
            // send always gets a valid owner window.
            IntPtr hwnd = m_ashInetWindowInteropHelper.EnsureHandle();
            Ash_Inet2.ainet_ProblemReportSend(hwnd);
        }

        void setCurrentLanguage()
        {
            // Precedence runs from the system language, to "en-us" if that ID is empty, to any
            // language stored in the settings store, which overrides both.
            string sCurLang = LanguageID.SystemLanguageID.FullID;
            if (sCurLang.Length == 0) sCurLang = "en-us";
            sCurLang = Moviestudio.Instance.LoadString(MovieStudio.Classes.GlobalDefines.REG_CURRENT_LANGUAGE, sCurLang);

            var language = new LanguageID(sCurLang);
            log.Info("PoApp setting the current language to " + sCurLang);
            AshLangManager.CurrentLanguage = new LanguageID(sCurLang);
            Ash_Inet2.ainet_SetProductLang(language.FullID);
        }

        void OnChangeLanguage()
        {
            // Anzeigen der Liste mit allen unterstuetzten Sprachen. 
            string sFileName = "MovieStudioCS";
            string sFullLanguage = "";
            string sLanguage = "";
            LanguageDialog dlg = new LanguageDialog(sFileName, sFullLanguage, sLanguage);
            dlg.CenterOnParent(this);
            dlg.Header = new Controls.HeaderUserControl();
            // After the modal dialog closes, whatever AshLangManager.CurrentLanguage now holds is
            // persisted and sent to the native layer, then the menu is rebuilt so its captions use
            // that language.
            dlg.HandleShowModal();
            // Neue Sprache im Registry setzen
            StoreString(MovieStudio.Classes.GlobalDefines.REG_CURRENT_LANGUAGE, AshLangManager.CurrentLanguage.FullID);
            Ash_Inet2.ainet_SetProductLang(AshLangManager.CurrentLanguage.FullID);

            // update main menu language
            InitMainMenu();
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
            // Captured before the deferred block below can clean up the crash logs.
            HadCrashLastTime = ((App)App.Current).HasCrashLogs();

            m_bWasVisible = true;

            // Deferred through the dispatcher so the window has finished rendering before any
            // message boxes or the startup window appear.
            Dispatcher.BeginInvoke((System.Action)delegate
            {
                bool bFoundCrashAndAutostore = false;
                try
                {
                    if (((App)App.Current).HasCrashLogs())
                    {
                        string msg = Lang._("MovieStudio.Crash.Text", "%APPNAME% had a problem and crashed during the last session.\n\nTo help us diagnose and fix the problem, you can send us a crash report.\n\nDo you want to send a problem report now?");
                        msg = msg.Replace("%APPNAME%", Codeman.ApplicationName);
                        if (MessageBoxResult.Yes == MessageDialog.Show(msg, Lang._("MovieStudio.Crash.Caption", "Crash detected"), MessageBoxButton.YesNo, MessageBoxImage.Error))
                            Instance.SendReport("crash detected after restart", "Crash Report %APPNAME%", false);

                        ((App)App.Current).CleanupLastCrashes();
                        // Despite the name, this is true whenever crash logs existed; the autosave
                        // restore below is offered only after such a crash.
                        bFoundCrashAndAutostore = true;
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }

                if (!m_bShownHandled)
                {
                    // Accepting hands the autosave path to App.AutoStoreFile, and handleOpenFile
                    // picks it up inside ShowStartupWindow.
                    if (bFoundCrashAndAutostore && Peru.System.FileExists(Moviestudio.Instance.AutosaveURI))
                    {
                        string sTitle = Lang._("MovieStudio.Mainwindow.Autosavefound.Title", "Autosave file found");
                        string sMsg = Lang._("MovieStudio.Mainwindow.Autosavefound.Message", "An autosave file was found. Would you like to restore your last session?");
                        if (MessageBoxResult.Yes == MessageDialog.Show(sMsg, sTitle, MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            ((App)App.Current).AutoStoreFile = Pathes.UriToNativePath(Moviestudio.Instance.AutosaveURI);
                        }
                    }
                    // Without an autosave file, the stored original path for autosaves is cleared
                    // so a later autosave restore cannot pick up a stale path.
                    if (!Peru.System.FileExists(Moviestudio.Instance.AutosaveURI))
                        this.StoreString(MovieStudio.Classes.GlobalDefines.REG_STORE_AUTOSAVE, "");

                    // Order matters: autosave is armed, then the native layer is started, and only
                    // on success are the menu and the startup window set up; on failure the window
                    // closes.
                    UpdateProjectAutoSave();
                    m_bShownHandled = true;

                    // init moviestudioDLL
                    if (!Moviestudio.Instance.OnWindowShown( Instance ))
                    {
                        CloseApp();
                        return;
                    }

                    // init mainMenu 
                    InitMainMenu();

                    // show startup dialog
                    ShowStartupWindow();
                }
            }, new object[] { });
        }

        /// <summary>
        /// Consumes the pending file names from App, clearing both fields, so returning to the
        /// startup window later does not reopen them. An autosave file takes precedence over
        /// Openfile and loads in AutoStore mode. Example: Openfile "a.xml" with an empty
        /// AutoStoreFile does a normal load of a.xml. Returns false if nothing is pending, the file
        /// is missing or the load fails.
        /// </summary>
        private bool handleOpenFile()
        {
            string sFilename = ((App)App.Current).Openfile;
            ((App)App.Current).Openfile = string.Empty;

            string sAutoSafeFile = ((App)App.Current).AutoStoreFile;
            ((App)App.Current).AutoStoreFile = String.Empty;

            ProjectSaveType saveType = ProjectSaveType.st_Normal;
            if (sAutoSafeFile.Length > 0) saveType = ProjectSaveType.st_AutoStore;

            string sFile = sAutoSafeFile.Length > 0 ? sAutoSafeFile : sFilename;
            if (!string.IsNullOrWhiteSpace(sFile))
            {
                var uri = Pathes.NativePathToUri(sFile);
                if (Peru.System.FileExists(uri))
                {
                    return loadProjectFromURI(uri, saveType);
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the shell: default display settings, the fade-out animation, then, if visible,
        /// the current module is aborted and left before the references are cleared. A pending file
        /// load skips the dialog; otherwise the StartupWindow's choice picks the next module, and
        /// choosing nothing closes the app.
        /// </summary>
        public void ShowStartupWindow()
        {
            Mouse.OverrideCursor = null;
            ShowMarketingBar(false);
            initSettings();
            Moviestudio.Instance.StopCancelAutoplay();
            BeginStoryboard((Storyboard)this.Resources["fadeOutMainForm"]);

            // A hidden window gets only the reset above and no startup dialog.
            if (!this.IsVisible)
                return;

            if (m_activeModule != null)
            {
                m_activeModule.AbortRunningProcesses();
            }
            if (m_mainWindowUserControl != null)
            {
                m_mainWindowUserControl.OnLeave(false);
            }

            m_mainWindowUserControl = null;
            m_activeModule = null;

            // A successful pending load has already installed a module, so the dialog is skipped.
            if (handleOpenFile()) return;

            StartupWindow sw = new StartupWindow();
            sw.CenterOnParent(this);

            switch (sw.Execute(Instance))
            {
                case StartupWindow.StartupWindowAction.None:
                    CloseApp();
                    break;
                case StartupWindow.StartupWindowAction.CreateMovie:
                    startCreateMovie();
                    break;
                case StartupWindow.StartupWindowAction.CreateMovieEx:
                    startCreateMovieEx();
                    break;
                case StartupWindow.StartupWindowAction.OpenProject:
                    loadProject(true);
                    break;
                case StartupWindow.StartupWindowAction.CutCommercials:
                    cutCommercials();
                    break;
                case StartupWindow.StartupWindowAction.ConvertFiles:
                    convertFiles();
                    break;
                case StartupWindow.StartupWindowAction.LoadLastProject:
                    loadLastProject();
                    break;
            }
        }

        private void initSettings()
        {
            // A fresh DisplaySettings object replaces the old one each time the startup window is
            // shown.
            Settings = new DisplaySettings();

            // default values
            Settings.FrameRateNum = 1;
            Settings.FrameRateDen = 25;
            Settings.Is169 = true;
            Settings.IsPal = true;


            // additional settings which are maybe defined later
            Settings.MaxVideoHeight = Int32.MaxValue;
            Settings.MaxVideoWidth = Int32.MaxValue;

        }

        /// <summary>
        /// Each module starter follows the same sequence: record the feature start, build the
        /// wizard, make it both m_activeModule and the displayed content, fade the form in and set
        /// the module icon.
        /// </summary>
        private void convertFiles()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESTUDIO_MODULE_CONVERT);
            ConvertWizard wizard = new ConvertWizard();
            m_activeModule = wizard;

            contentControl.Content = wizard;
            BeginStoryboard((Storyboard)this.Resources["fadeInMainForm"]);
            CurrentModuleImageSource = utils.getImageSourceFromResourceFile("/Resources/icon_convert.png",false);

        }

        private void cutCommercials()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESTUDIO_MODULE_CUT);
            CutCommercialsWizard wizard = new CutCommercialsWizard();
            m_activeModule = wizard;

            contentControl.Content = wizard;
            BeginStoryboard((Storyboard)this.Resources["fadeInMainForm"]);
            CurrentModuleImageSource = utils.getImageSourceFromResourceFile("/Resources/icon_cutcommercials.png", false);

        }

        private void startCreateMovie()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESTUDIO_MODULE_CREATEMOVIE);
            MainWindowWizard wizard = new MainWindowWizard();
            // Only this create-movie variant passes the shared menu item data to its user control.
            m_mainWindowUserControl = wizard.MainWindowUserControl;
            m_mainWindowUserControl.MenuItemData = m_MenuItemData;
            contentControl.Content = wizard;
            m_activeModule = wizard;

            BeginStoryboard((Storyboard)this.Resources["fadeInMainForm"]);
            CurrentModuleImageSource = utils.getImageSourceFromResourceFile("/Resources/icon_createmovie.png",false);
        }

        private void startCreateMovieEx()
        {
            Ash_Inet.AshInetManager.AnalyticsManagerStartFeature(Codeman.Features.MOVIESTUDIO_MODULE_CREATEMOVIE);
            MovieStudio.CreateMovie.CreateMovieWizard wizard = new MovieStudio.CreateMovie.CreateMovieWizard();
            m_mainWindowUserControl = wizard.MainWindowUserControl;
            m_activeModule = wizard;
            contentControl.Content = wizard;

            BeginStoryboard((Storyboard)this.Resources["fadeInMainForm"]);
            CurrentModuleImageSource = utils.getImageSourceFromResourceFile("/Resources/icon_createmovie.png", false);
        }

        public ImageSource CurrentModuleImageSource
        {
            get { return this.image.Source; }
            set { this.image.Source = value; }
        }

        /// <summary>
        /// Returns null when no resource with that name is found.
        /// </summary>
        public object loadResource(string sResourceName)
        {
            object oRes = null;
            oRes = this.TryFindResource(sResourceName);
            return oRes;
        }

        public void CloseApp()
        {
            this.Close();
        }

        public System.Windows.Controls.Menu WindowMainMenu
        {
            get { return this.MainMenu; }
        }

        public void InitMainMenu()
        {
            // Rebuilds the menu from scratch from m_MenuItemData; it is called again after a
            // language change.
            var factory = new CMainMenuFactory(m_MenuItemData);
            factory.Init(this.MainMenu);
        }

        public Peru.Uri GetPreviewSkinPathUri()
        {
            return ((App)System.Windows.Application.Current).PreviewSkinUri;
        }


        public Peru.Uri GetEffectsBaseFolder()
        {
            return ((App)System.Windows.Application.Current).EffectsBaseUri;
        }

        public Peru.Uri GetThemesBaseFolder()
        {
            return ((App)System.Windows.Application.Current).ThemesBaseUri;
        }

        /// <summary>
        /// Media types are checked by looking up the lower-cased extension in each requested type's
        /// cached extension list. Example: "clip.MP4" with Filetypes.Video matches if ".mp4" or
        /// "mp4", whichever form the cache holds, is in the Video list. ProjectFile is checked only
        /// when no media type was requested, and then just against ".xml" without regard to case.
        /// </summary>
        public bool GuessCanHandleFile(Peru.Uri uri, params Filetypes[] filetype)
        {
            string sExt = Pathes.GetFileExtension(uri);

            if (filetype.Contains(Filetypes.Video) || filetype.Contains(Filetypes.Audio) || filetype.Contains(Filetypes.Image))
            {
                foreach (var ft in filetype)
                {
                    var l = FileExtensionCache.Instance.GetExtensions(ft);
                    if (l != null && l.Contains(sExt.ToLower()))
                        return true;
                }
            }
            else if (filetype.Contains(Filetypes.ProjectFile))
            {
                if (String.Compare(sExt, ".xml", true) == 0) return true;
            }

            return false;
        }

        /// <summary>
        /// These four accessors only delegate to the Moviestudio.Instance settings store.
        /// </summary>
        public int LoadInt(string sName, int nDefault)
        {
            return Moviestudio.Instance.LoadInt(sName, nDefault);
        }

        public void StoreInt(string sName, int nValue)
        {
            Moviestudio.Instance.StoreInt(sName, nValue);
        }

        public void StoreString(string sName, string sValue)
        {
            Moviestudio.Instance.StoreString(sName, sValue);
        }

        public string LoadString(string sName, string sDefault)
        {
            return Moviestudio.Instance.LoadString(sName, sDefault);
        }



        /// <summary>
        /// These scale getters return fixed values from GlobalDefines.
        /// </summary>
        public double GetVideoFileListItemScaleValue()
        {
            return GlobalDefines.VideoFileListScaleValue;
        }

        public double GetOverlayFileListItemScaleValue()
        {
            return GlobalDefines.OverlayFileListScaleValue;
        }

        public double GetEffectListItemScaleValue()
        {
            return GlobalDefines.EffectFileListScaleValue;
        }

        public double GetThemeMainListItemScaleValue()
        {
            return GlobalDefines.ThemeMainListScaleValue;
        }

        public double GetThemeSubListItemScaleValue()
        {
            return GlobalDefines.ThemeSubListScaleValue;
        }

        /// <summary>
        /// If changes are not cleared for loss or the last-project copy is missing, the startup
        /// window is shown again. A failed load shows an error first. The re-show is posted to the
        /// dispatcher so it runs after the current StartupWindow switch has returned.
        /// </summary>
        private void loadLastProject()
        {
            if (EnsureChangesSaved() && Peru.System.FileExists(Moviestudio.Instance.LastProjectUri))
            {
                m_currentProjectURI = null;

                // Loading in LastProjectStore mode replaces m_currentProjectURI with the original
                // path recorded in REG_STORE_LASTSAVE, so a save goes back to the user's file.
                if (!loadProjectFromURI(Moviestudio.Instance.LastProjectUri, ProjectSaveType.st_LastProjectStore))
                {
                    string sCap = Lang._("MovieStudio.loadProject.Error.Caption", "Error loading project");
                    string sMsg = Lang._("MovieStudio.loadProject.Error.Message", "Could not load project file:\n Invalid project file or missing files.");

                    MessageDialog.Show(sMsg, sCap, MessageBoxButton.OK, MessageBoxImage.Error);

                    Dispatcher.BeginInvoke((System.Action)(() => {
                        ShowStartupWindow();
                    }), new object[] { });
                }
            }
            else
            {
                Dispatcher.BeginInvoke((System.Action)(() => {
                    ShowStartupWindow();
                }), new object[] { });
            }
        }

        // handles the command MainCommands.loadproject
        private void loadProject(bool bReturnToStartupWindow)
        {
            // bReturnToStartupWindow is true from the startup dialog and false from the menu, so
            // cancelling from the menu leaves the current module in place.
            if (EnsureChangesSaved())
            {
                // Cleared even if the file dialog is cancelled, so the next save of the current
                // module asks for a file name.
                m_currentProjectURI = null;

                OpenFileDialog dlg = new OpenFileDialog();
                dlg.DefaultExt = GlobalDefines.MovieEditorProjectExtension;
                dlg.Filter = utils.GetFilterStringForProject();
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.Multiselect = false;

                if (dlg.ShowDialog() == true)
                {
                    var sFilename = dlg.FileName;
                    var uri = Pathes.NativePathToUri(sFilename);
                    if ( Peru.System.FileExists(uri) && !loadProjectFromURI(uri, ProjectSaveType.st_Normal))
                    {
                        string sCap = Lang._("MovieStudio.loadProject.Error.Caption", "Error loading project");
                        string sMsg = Lang._("MovieStudio.loadProject.Error.Message", "Could not load project file:\n Invalid project file or missing files.");

                        MessageDialog.Show(sMsg, sCap, MessageBoxButton.OK, MessageBoxImage.Error);

                        Dispatcher.BeginInvoke((System.Action)(() => {
                            ShowStartupWindow();
                        }), new object[] { });
                    }
                }
                else
                {
                    if (bReturnToStartupWindow)
                    {
                        Dispatcher.BeginInvoke((System.Action)(() => {
                            ShowStartupWindow();
                        }), new object[] { });
                    }
                }
            }
        }

        /// <summary>
        /// Returns false if any audio, video or picture item points to a file that does not exist.
        /// Other item types are not checked, and an empty list passes.
        /// </summary>
        private bool CheckProject(List<ItemData.ItemData> aItemDatas)
        {
            var brokenItems = false;

            for (int i = 0; i < aItemDatas.Count; i++)
            {
                var item = aItemDatas[i];

                if (item is ItemData.AudioItemData)
                {
                    ItemData.AudioItemData itemAudio = (ItemData.AudioItemData)item;
                    if (!Peru.System.FileExists(itemAudio.URI))
                        brokenItems = true;
                }
                else if (item is ItemData.VideoItemData)
                {
                    ItemData.VideoItemData itemVideo = (ItemData.VideoItemData)item;

                    if (!Peru.System.FileExists(itemVideo.URI))
                        brokenItems = true;
                }
                else if (item is ItemData.PictureItemData)
                {
                    ItemData.PictureItemData itemPic = (ItemData.PictureItemData)item;
                    if (!Peru.System.FileExists(itemPic.URI))
                        brokenItems = true;
                }
            }
            return !brokenItems;
        }


        /// <summary>
        /// Loads the item list and common values, validates the media files, then picks the module
        /// from the stored project type. An empty or unknown type falls back to the create-movie
        /// module. On a failed load or check, m_currentProjectURI stays null and nothing is
        /// switched.
        /// </summary>
        private bool loadProjectFromURI(Peru.Uri uri, ProjectSaveType saveUriType)
        {
            m_currentProjectURI = null;

            List<ItemData.ItemData> aItemDatas;
            ValueStore aCommonValues;
            if (Moviestudio.Instance.LoadProject(uri, out aItemDatas, out aCommonValues))
            {
                if (!CheckProject(aItemDatas))
                    return false;

                m_currentProjectURI = uri;

                string sProjectType = aCommonValues.LoadString(GlobalDefines.ProjectTypeKey, String.Empty);
                if (sProjectType.Equals(GlobalDefines.ProjectType_CutCommercials))
                {
                    this.cutCommercials();
                }
                else if (sProjectType.Equals(GlobalDefines.ProjectType_CreateMovieEx))
                {
                    this.startCreateMovieEx();
                }
                else if (sProjectType.Equals(GlobalDefines.ProjectType_Convert))
                {
                    this.convertFiles();
                }
                else
                {
                    this.startCreateMovie();
                }

                // The module must already be installed by one of the starters above before it
                // receives the items.
                m_activeModule.LoadProject(aItemDatas, aCommonValues);

                // For autosave and last-project copies, the path recorded at save time replaces
                // the copy's own path. Example: the user's project.xml is autosaved with
                // "project.xml" stored under REG_STORE_AUTOSAVE; restoring the autosave then makes
                // project.xml current. An empty stored value leaves the project without a path.
                switch (saveUriType)
                {
                    case ProjectSaveType.st_AutoStore:
                        {
                            var sUri = LoadString(GlobalDefines.REG_STORE_AUTOSAVE, "");
                            if (sUri.Length < 1)
                                m_currentProjectURI = null;
                            else
                                m_currentProjectURI = new Peru.Uri(sUri);
                        }
                        break;
                    case ProjectSaveType.st_LastProjectStore:
                        {
                            var sUri = LoadString(GlobalDefines.REG_STORE_LASTSAVE, "");
                            if (sUri.Length < 1)
                                m_currentProjectURI = null;
                            else
                                m_currentProjectURI = new Peru.Uri(sUri);
                        }
                        break;
                }


                return true;
            }
            return false;
        }

        public enum ProjectSaveType
        {
            st_Normal = 0,
            st_AutoStore = 1,
            st_LastProjectStore = 2
        }

        /// <summary>
        /// Serialises the active module's items and common values to uri; with no module it does
        /// nothing. st_Normal makes uri the current project path. The other two modes save a copy:
        /// they record the previous current path under their settings key and then restore it, so
        /// m_currentProjectURI is unaffected.
        /// </summary>
        public void saveProjectToURI(Peru.Uri uri, ProjectSaveType saveUriType)
        {
            if (m_activeModule == null) return;

            Peru.Uri oldProjectUri = m_currentProjectURI;
            // Set before the module's SaveProject call, so the module sees the target path while
            // it serialises.
            m_currentProjectURI = uri;
            ValueStore aCommonValues;
            List<ItemData.ItemData> aItemDatas;
            m_activeModule.SaveProject(out aItemDatas, out aCommonValues);
            Moviestudio.Instance.SaveProject(uri, aItemDatas, aCommonValues);

            switch (saveUriType)
            {
                case ProjectSaveType.st_AutoStore:
                    if (oldProjectUri == null)
                        StoreString(GlobalDefines.REG_STORE_AUTOSAVE, "");
                    else
                        StoreString(GlobalDefines.REG_STORE_AUTOSAVE, oldProjectUri.ToString());
                    break;
                case ProjectSaveType.st_LastProjectStore:
                    if (oldProjectUri == null)
                        StoreString(GlobalDefines.REG_STORE_LASTSAVE, "");
                    else
                        StoreString(GlobalDefines.REG_STORE_LASTSAVE, oldProjectUri.ToString());
                    break;
            }
            // restore oldURI in case of AutoStore and LastProjectStore
            if (saveUriType != ProjectSaveType.st_Normal)
                m_currentProjectURI = oldProjectUri;
        }

        /// <summary>
        /// An existing file is deleted first (the dialog has already confirmed overwriting). The
        /// second save writes the last-project copy; it must follow the normal save so that the new
        /// path is what it records under REG_STORE_LASTSAVE.
        /// </summary>
        private void saveProjectAs()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = GlobalDefines.MovieEditorProjectExtension;
            dlg.Filter = utils.GetFilterStringForProject();
            dlg.OverwritePrompt = true;

            if (dlg.ShowDialog() == true)
            {
                var sFilename = dlg.FileName;
                var uri = Pathes.NativePathToUri(sFilename);
                if (Peru.System.FileExists(uri))
                    Peru.System.DeleteFile(uri);
                saveProjectToURI(uri, ProjectSaveType.st_Normal);
                saveProjectToURI(Moviestudio.Instance.LastProjectUri, ProjectSaveType.st_LastProjectStore);
            }
        }

        private void saveProject()
        {
            // Without a path this goes through Save As; otherwise it does the same
            // normal-then-last-project pair of saves.
            if (m_currentProjectURI == null)
            {
                saveProjectAs();
            }
            else
            {
                saveProjectToURI(m_currentProjectURI, ProjectSaveType.st_Normal);
                saveProjectToURI(Moviestudio.Instance.LastProjectUri, ProjectSaveType.st_LastProjectStore);
            }
        }


        private void EditSettings()
        {
            var dlg = new Dialogs.SettingsDialog();
            dlg.HandleShowModal();
        }

        public void HandleMainCommand(MainCommands command)
        {
            // A command whose value has every bit of ainetprefix set belongs to the native
            // Ash_Inet2 menu. Offset 17 sends a problem report with all log files; any other
            // offset is passed as value minus prefix. Example: prefix + 3 is sent as item 3. If
            // the native side asks for it, the application shuts down.
            if (((uint)command & GlobalDefines.ainetprefix) == GlobalDefines.ainetprefix)
            {
                if ((uint)command == 17u + GlobalDefines.ainetprefix)
                {
                    MainWindow.Instance.SendReport("", "", true);
                }
                else
                {
                    System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(MainWindow.Instance);
                    IntPtr hwnd = wih.EnsureHandle();
                    if (Ash_Inet2.ainet_ProcessMenuItem(hwnd, (int)command - (int)GlobalDefines.ainetprefix) == Ash_Inet2.AinetResult.AINETRESULT_REQUEST_APP_CLOSE)
                        Application.Current.Shutdown();
                }
                return;
            }

            switch (command)
            {
                case MainCommands.loadproject: loadProject(false); break;
                case MainCommands.saveproject: saveProject(); break;
                case MainCommands.settings: EditSettings(); break;
                case MainCommands.saveprojectas: saveProjectAs(); break;
                case MainCommands.newproject: newProject(); break;
                case MainCommands.exitprogram: CloseApp(); break;
                case MainCommands.language: OnChangeLanguage(); break;
                case MainCommands.helpcontents: ShowHelp(GlobalDefines.HelpIDContents); break;
                case MainCommands.helpabout: ShowAboutDialog(); break;
                // Everything not handled here, including WindowStateChanged, is forwarded to the
                // active module if there is one.
                default:
                    if (m_activeModule != null)
                    {
                        m_activeModule.HandleMainCommand(command);
                    }
                    break;
            }
        }

        private void newProject()
        {
            if (EnsureChangesSaved())
            {
                m_currentProjectURI = null;
                // Clearing the path first means the next module starts as an unsaved project.
                ShowStartupWindow();
            }
        }

        public void ShowHelp(string sHelpTopic)
        {
            Moviestudio.Instance.ShowHelp(AshLangManager.CurrentLanguage.FullID, sHelpTopic);
        }

        public void ShowAboutDialog()
        {
            // The beta flag is true only for the Beta version state; the title and the product
            // text both show the name with the long version in brackets.
            AboutDialog aDlg = new AboutDialog(Codeman.VersionState == Codeman.VersionStates.Beta);
            aDlg.CenterOnParent(Instance);
            aDlg.Title = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
            aDlg.addFreeImageText();
            aDlg.addFfmpegText();
            aDlg.addFreeSfxText();
            aDlg.ProductText = Codeman.ApplicationName + " (" + Codeman.VersionLong + ")";
            aDlg.ProductCopyright = Codeman.ApplicationCopyright;
            aDlg.Header = new Controls.HeaderUserControl();
            aDlg.ShowDialog();
        }


        public TransitionDetailProvider GetTransitionDetailProvider()
        {
            // Created and initialised from the effects folder on first use, then reused for the
            // lifetime of the window.
            if (m_TransitionDetailProvider == null)
            {
                m_TransitionDetailProvider = new TransitionDetailProvider();
                m_TransitionDetailProvider.Init(MovieStudio.MainWindow.Instance.GetEffectsBaseFolder());
            }
            return m_TransitionDetailProvider;
        }

        public FilterEffectsProvider GetEffectsProvider()
        {
            if (m_FilterEffectsProvider == null)
            {
                m_FilterEffectsProvider = new FilterEffectsProvider();
                // Also receives the effect filter features that Moviestudio.Instance reports at
                // the time of the first call.
                m_FilterEffectsProvider.Init(MovieStudio.MainWindow.Instance.GetEffectsBaseFolder(), Moviestudio.Instance.GetFeatures().EffectFilterFeatures);
            }
            return m_FilterEffectsProvider;
        }



        public void ShowCodecError()
        {
            // Posted through the dispatcher, so the method returns at once and the error box
            // appears later on the UI thread.
            Dispatcher.BeginInvoke((System.Action)(() => {
                string sCap = Lang._("MovieStudio.CodecNotSupported.Caption", "Could not open video file");
                string sMsg = Lang._("MovieStudio.CodecNotSupported.Message", "The video file could not be opened.\nThe format is not supported because the codec is missing on your system or the file is corrupted.");

                MessageDialog.Show(sMsg, sCap, MessageBoxButton.OK, MessageBoxImage.Error);
            }), new object[] { });
        }
    }
}
