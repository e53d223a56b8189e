using Common.Logging.Interfaces;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Output;
using MovieStudio.Output.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Common.FilesystemTreeview;

namespace MovieStudio.Output
{
	/// <summary>
	/// Seite zur Angabe der Ausgabedatei
	/// </summary>
	public partial class SelectOutputFilePage : BaseWizardPage, ITreeviewEventListener
	{
		public SelectOutputFilePage(OutputPageData data, WizardTitle.WizardTitleData wizardTitleData) : base(wizardTitleData)
		{
			InitializeComponent();

			m_data = data;

			this.DataContext = data;

			Loaded += new RoutedEventHandler(SelectOutputFilePage_Loaded);
		}

		/// <summary>
		/// Legt fest, ob der Dateiname eingegeben werden kann (wird bei Konverter ausgeblendet)
		/// </summary>
		/// <param name="bOutputFilenameVisible">true, wenn get angezeigt wird</param>
		public void SetOutputFilenameVisible(bool bOutputFilenameVisible)
		{
			if (bOutputFilenameVisible)
			{
				outputFilenameGrid.Visibility = Visibility.Visible;
			}
			else
			{
				outputFilenameGrid.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Lader
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SelectOutputFilePage_Loaded(object sender, RoutedEventArgs e)
		{
			// The tree control is created only once the page has loaded; loadDefaultFolder needs
			// it, so it must not run before this.
			m_FolderTreeControl = new FolderTreeControl(FileSystemTreeview, this);
		}

		/// <summary>
		/// Lädt den gespeicherten Ordnerpfad in das Treeview
		/// </summary>
		private void loadDefaultFolder()
		{
			// Falls back to the user's Videos folder when no stored folder exists, the stored URI
			// is not a file URI, or the folder is gone.
			global::Peru.Uri lastFolderUri = global::Peru.System.GetUserFilesFolder(global::Peru.System.UserFilesFolderTypes.USER_MYVIDEOFOLDER);
			string sUri = MainWindow.Instance.LoadString(GlobalDefines.REG_LASTFOLDER_OUTPUTTREEVIEW, "");
			if (!string.IsNullOrWhiteSpace(sUri))
			{
				global::Peru.Uri uri = new global::Peru.Uri(sUri);
				if (uri.Scheme.Equals("file"))
				{
					if (global::Peru.System.FolderExists(uri))
					{
						lastFolderUri = new global::Peru.Uri(sUri);
					}
				}					
			}

			// A folder that cannot be selected is only logged, so entering the page does not fail.
			try
			{
				m_FolderTreeControl.SelectFolder(lastFolderUri);
			}
			catch (Exception ex)
			{
				log.Exception(ex);
			}
		}

		/// <summary>
		/// Klick wird ignoriert
		/// </summary>
		/// <param name="treeviewItemEx"></param>
		public void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx)
		{
		}

		/// <summary>
		/// Ordner wurde im Treeview selektiert
		/// </summary>
		/// <param name="treeviewItemEx"></param>
		public void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx)
		{
			global::Peru.Uri uri = treeviewItemEx.uri;
			if (uri != null)
			{
				//weil output bei http:// nicht funktioniert, lokales Verzeichnis benutzen
				if (!uri.Scheme.Equals("file"))
				{
					Peru.FileSystems.FileSystemWin32 fileSystem = new Peru.FileSystems.FileSystemWin32();
					// Non-file URIs are mapped to a local file URI, since writing output to http
					// locations does not work.
					m_data.TargetDirectoryURI = fileSystem.ToFileUri(uri);
				}
				else
				{
					m_data.TargetDirectoryURI = uri;
				}
			}
		}


		/// <summary>
		/// Kann die Seite verlassen werden
		/// </summary>
		/// <param name="nextPage">false, wenn wir den Wizard verlassen für die letzte Seite gibt es eine andere Funktion</param>
		/// <returns>true, wenn die Seite nun verlassen werden kann</returns>
		public override bool CanLeavePage(bool nextPage)
		{
			// Going back is always allowed; checks apply only when moving forward.
			if (!nextPage)
			{
				return true;
			}
			if (!OnlyOutputFolder)
			{
				if (m_data.TargetDirectoryURI == null || string.IsNullOrWhiteSpace(m_data.Filename))
				{
					string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.filenameinvalid.caption", "Invalid output filename");
					string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.filenameinvalid.message", "Please select a directory and enter a valid export filename for your project.");
					MovieStudio.Dialogs.MessageDialog.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
				// The output path is built from the directory, the entered name and the extension
				// of the selected format profile.
				global::Peru.Uri outputFile = new global::Peru.Uri(m_data.TargetDirectoryURI, new global::Peru.Uri(MovieStudio.Classes.utils.GetFilename(m_data.Filename, m_data.SelectedMediaFormatProfile.Extension,0)));
				//prüfen, ob Schreibrechte bestehen
				if (!Interop.Moviestudio.Instance.WriteInDirectoryAllowed(outputFile))
				{
					string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.ReadOnlyMedium.caption", "Read-only medium selected");
					string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.ReadOnlyMedium.message", "The selected folder is on a read-only medium. Please select another folder for your project.");
					MovieStudio.Dialogs.MessageDialog.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
				// An existing file is overwritten only when the user answers Yes.
				if (global::Peru.System.FileExists(outputFile))
				{
					string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.filenameexists.caption", "Output file exists");
					string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.filenameexists.message", "The output file %OUTPUTFILE% exists. Should the file be overwritten?").Replace("%OUTPUTFILE%", global::Peru.Pathes.UriToNativePath(outputFile));
					if (MovieStudio.Dialogs.MessageDialog.Show(sMessage, sCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
					{
						return false;
					}
				}
			}
			else
			{
				// In folder-only mode only the directory and its write permission are checked.
				if (m_data.TargetDirectoryURI == null)
				{
					string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.filenameinvalid.caption", "Invalid output filename");
					string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.filenameinvalid.message", "Please select a directory and enter a valid export filename for your project.");
					MovieStudio.Dialogs.MessageDialog.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
				if (!Interop.Moviestudio.Instance.WriteInDirectoryAllowed(m_data.TargetDirectoryURI))
				{
					string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.ReadOnlyMedium.caption", "Read-only medium selected");
					string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.ReadOnlyMedium.message", "The selected folder is on a read-only medium. Please select another folder for your project.");
					MovieStudio.Dialogs.MessageDialog.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Error);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Liefert das Hilfethema
		/// </summary>
		public override string HelpTopic
		{
			get
			{
				return MovieStudio.Classes.GlobalDefines.HelpIDOutputWizardSelectFilePage;
			}
		}

		/// <summary>
		/// Nächste Seite
		/// </summary>
		public override Common.IWizardPage Next
		{
			get;
			set;
		}

		/// <summary>
		/// Wird aufgerufen, nachdem die Seite betreten wird aber bevor das Binding neu aufgesetzt ist
		/// </summary>
		/// <param name="nextPage"></param>
		public override void OnEnter(bool nextPage)
		{
			base.OnEnter(nextPage);
		}

		/// <summary>
		/// Wird aufgerufen, nachdem die Seite betreten wird und das Binding aktiviert ist
		/// </summary>
		/// <param name="nextPage"></param>
		public override void OnEntered(bool nextPage)
		{
			// The stored folder is restored here, after bindings are active, so the selection
			// updates the bound data.
			loadDefaultFolder();
		}

		/// <summary>
		/// Wird beim Verlassen aufgerufen
		/// </summary>
		/// <param name="nextPage"></param>
		public override void OnLeave(bool nextPage)
		{
			// Stores the chosen folder for the next visit; with no folder chosen nothing is stored.
			global::Peru.Uri uri = m_data.TargetDirectoryURI;
			if (uri != null)
			{
				MainWindow.Instance.StoreString(GlobalDefines.REG_LASTFOLDER_OUTPUTTREEVIEW, uri.ToString());
			}
		}

		/// <summary>
		/// Vorherige Seite
		/// </summary>
		public override Common.IWizardPage Prev
		{
			get;
			set;
		}

		/// <summary>
		/// Titel im Button
		/// </summary>
		[Common.Wizard.PageButtonCaptionOverride(Common.Wizard.PageButtonCaptionOverride.PageButtonTypeEnum.NextButton)]
		public string NextButtonOverrideText
		{
			get
			{
				return Ash_Lang2.Interop.Lang._("MovieStudio.SelectOutputFilePage.encodeButtonCaption", "Produce project");
			}
		}

        /// <summary>
        /// Nur Ausgabeverzeichnis angeben lassen und Dateiname nicht anzeigen
        /// </summary>
        public bool OnlyOutputFolder
        {
            get
            {
                return m_bOnlyOutputFolder;
            }
            set
            {
                // Folder-only mode hides both the file name input and the file size label.
                m_bOnlyOutputFolder = value;
                if (m_bOnlyOutputFolder)
                {
                    outputFilenameGrid.Visibility = Visibility.Collapsed;
                    filesizeLabel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    outputFilenameGrid.Visibility = Visibility.Visible;
                    filesizeLabel.Visibility = Visibility.Visible;
                }
            }
        }

		public override string WizardTitle
		{
			get
			{
				return Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.Wizard.Title", "Select output");
			}
		}

		public override string WizardDescription
		{
			get
			{
                if (OnlyOutputFolder)
                {
                    return Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.Wizard.DescriptionOnlyOutput", "Please select the output folder for your video file(s).");
                }
                else
                {
				    return Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectOutputFilePage.Wizard.Description", "Please select the output folder and filename for your video file.");
                }
			}
		}

		private OutputPageData m_data = null;

		/// <summary>
		/// Treeview-Manager
		/// </summary>
		private FolderTreeControl m_FolderTreeControl;

        private bool m_bOnlyOutputFolder = false;

		//innere Daten
		private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
	}
}
