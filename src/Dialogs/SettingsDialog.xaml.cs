/*
 * Modal settings dialog for the autosave interval, the autosave switch, cache cleanup and
 * background worker threads. HandleShowModal loads the stored integer settings into bindable
 * properties, binds the dialog to itself, registers F1 and shows the dialog. The settings are
 * written back only when the dialog returns true. Every close, whether by OK or Abort, first
 * passes through CheckSettings, which keeps the window open while autosave is on with an interval
 * outside 1 to 30.
 */
using Peru;
namespace MovieStudio.Dialogs
{
    using Ash_Lang2.Interop;
    using Common;
    using MovieStudio.Classes;
    using MovieStudio.Controls;
    using MovieStudio.Interop;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : BaseWindow, INotifyPropertyChanged
    {
        #region Construction

        public SettingsDialog()
        {
            InitializeComponent();
            // Makes the main window the owner of this dialog; HandleShowModal later centers the
            // dialog on that same window.
            this.Owner = MainWindow.Instance;
            this.Loaded += new RoutedEventHandler(SettingsDialog_Loaded);
            this.Closing += new System.ComponentModel.CancelEventHandler(SettingsDialog_Closing);
        }

        /// <summary>
        /// Setting DialogResult closes the window and raises Closing, so this check blocks both OK
        /// and Abort until the interval is valid.
        /// </summary>
        private void SettingsDialog_Closing(object sender, CancelEventArgs e)
        {
            if( !CheckSettings() )
                e.Cancel = true;
        }

        private void SettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            string sTitle = Lang._("MovieStudio.Settingsdialog.Title", "Settings");

            this.Title = sTitle;
            wizardtitle.Data.Title = sTitle;
            // %PROGRAMNAME% in the localized text is replaced by the application name.
            wizardtitle.Data.Description = Lang._("MovieStudio.Settingsdialog.Description", "You can set common %PROGRAMNAME% settings in this dialog.").Replace("%PROGRAMNAME%", Codeman.ApplicationName);

        }

        #endregion Construction

        #region Public

        /// <summary>
        /// The values are loaded before DataContext is set, so bindings first read the stored
        /// settings. Returns true only when the dialog was confirmed with OK.
        /// </summary>
        public bool HandleShowModal()
        {
            LoadSettings();
            this.DataContext = this;
            InitShortCuts();
            CenterOnParent(MainWindow.Instance);

            // ShowDialog returns bool?, and comparing it with true turns null as well as false
            // into false.
            bool bResult = ShowDialog() == true;
            if( bResult )
            {
                StoreSettings();
            }//if

            // update background worker state from the stored setting, which Cancel leaves as it was
            if( MainWindow.Instance.LoadInt(GlobalDefines.REG_DISABLE_THREADS, 0) != 0 )
                ItemPreviewResolver.Instance.DisableWorker();
            else
                ItemPreviewResolver.Instance.EnableWorker();

            return bResult;
        }//HandleShowModal()

        private void InitShortCuts()
        {
            AddShortCut(new KeyGesture(Key.F1), "F1");
            OnExecuteShortCut += new ExecuteShortCutHandler(SettingsDialog_OnExecuteShortCut);
        }

        private void SettingsDialog_OnExecuteShortCut(string sCommand)
        {
            switch( sCommand )
            {
                case "F1" :
                    MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDSettings);
                    break;
            }

        }

        #endregion Public

        #region Private


        private bool CheckValues()
        {
            return true;
        }//CheckValues()

        private void LoadSettings()
        {
            // Cache cleanup starts unchecked on every load, so it must be chosen again each time
            // the dialog is opened.
            CleanupCacheData = false;
            // Clamps the stored interval to 1..30, with a default of 5. For example, a stored 45
            // becomes 30 and a stored 0 becomes 1.
            AutosaveEveryXMinutes = Math.Max(1, Math.Min(MainWindow.Instance.LoadInt(GlobalDefines.REG_AUTOSAVE_EVERY_X_MINUTE, 5), 30));
            // Stored integers are read as flags, where any nonzero value means true. Autosave
            // defaults to on and thread disabling defaults to off.
            AutosaveEnabled = MainWindow.Instance.LoadInt(GlobalDefines.REG_AUTOSAVE_ENABLED, 1) != 0;
            DisableBackgroundWorkerThreads = MainWindow.Instance.LoadInt(GlobalDefines.REG_DISABLE_THREADS, 0) != 0;
        }//LoadSettings()

        private void StoreSettings()
        {
            // The interval is clamped again before storing, because CheckSettings tests it only
            // while autosave is enabled. UpdateProjectAutoSave then applies the new values.
            MainWindow.Instance.StoreInt(GlobalDefines.REG_AUTOSAVE_EVERY_X_MINUTE, Math.Min(30, Math.Max(1, AutosaveEveryXMinutes)));
            MainWindow.Instance.StoreInt(GlobalDefines.REG_AUTOSAVE_ENABLED, AutosaveEnabled == true ? 1 : 0);
            MainWindow.Instance.StoreInt(GlobalDefines.REG_DISABLE_THREADS, DisableBackgroundWorkerThreads == true ? 1 : 0);
            MainWindow.Instance.UpdateProjectAutoSave();

            // The comparison with true treats a null check state the same as false.
            if (CleanupCacheData == true)
            {
                VideoPreviewItemCache.Instance.CleanupCache();
            }
 

        }//StoreSettings()

        #endregion Private

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private bool? m_bCleanupCacheData;
        public bool? CleanupCacheData
        {
            get { return m_bCleanupCacheData; }
            set
            {
                m_bCleanupCacheData = value;
                firePropertyChanged("CleanupCacheData");
            }
        }

        private bool? m_bDisableBackgroundWorkerThreads;
        public bool? DisableBackgroundWorkerThreads
        {
            get { return m_bDisableBackgroundWorkerThreads; }
            set
            {
                m_bDisableBackgroundWorkerThreads = value;
                firePropertyChanged("DisableBackgroundWorkerThreads");
            }
        }

        private bool? m_bAutoSaveEnabled;
        public bool? AutosaveEnabled
        {
            get { return m_bAutoSaveEnabled; }
            set
            {
                m_bAutoSaveEnabled = value;
                firePropertyChanged("AutosaveEnabled");
            }
        }

        private int m_nAutoSaveEveryXMinutes;
        public int AutosaveEveryXMinutes
        {
            get { return m_nAutoSaveEveryXMinutes; }
            set
            {
                m_nAutoSaveEveryXMinutes = value;
                firePropertyChanged("AutosaveEveryXMinutes");
            }
        }

        /// <summary>
        /// The name strings must match the property names exactly, or bound targets will not
        /// update.
        /// </summary>
        private void firePropertyChanged(string sName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
        }
        #endregion

        #region Event Handler

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // CheckValues always returns true, so the real validation happens in the Closing
            // handler.
            if( !CheckValues() ) return;
            this.DialogResult = true;
        }//OKButton_Click()

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }//AbortButton_Click()

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDSettings);
        }


        #endregion Event Handler



        /// <summary>
        /// Passes the key event to utils.CheckKeyDownTimeEdit. The sender is cast with as, so a
        /// sender that is not a TextBox arrives as null.
        /// </summary>
        void Textbox_PreviewKeyDown2(object sender, KeyEventArgs e)
        {
            System.Windows.Controls.TextBox oTextbox = sender as System.Windows.Controls.TextBox;
            utils.CheckKeyDownTimeEdit(e, oTextbox, 2);
        }//Textbox_PreviewKeyDown2()

        /// <summary>
        /// With autosave disabled, any interval passes. With it enabled, a value such as 0 or 31
        /// shows the message and returns false, which cancels the close. The %MIN% and %MAX%
        /// placeholders are filled with the same 1 and 30 that LoadSettings and StoreSettings clamp
        /// to.
        /// </summary>
        private bool CheckSettings()
        {
            // check min|max value of autosave value
            if( AutosaveEnabled == true )
            {
                if( AutosaveEveryXMinutes < 1 || AutosaveEveryXMinutes > 30 )
                {
                    string sCaption = Lang._("MovieStudio.App.Settings.AutoSaveValue.Caption", "Inavlid time value");
                    string sMessage = Lang._("MovieStudio.App.Settings.AutoSaveValue.Message", "Please select a value between %MIN% and %MAX% minutes for the autosave intervall.").Replace("%MIN%", "1").Replace("%MAX%", "30");
                    MessageDialog.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
            }
            return true;
        }

    }
}
