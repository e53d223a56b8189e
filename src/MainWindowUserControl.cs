/*
 * Runs the timeline editing page of a wizard. The first Loaded event builds the video, audio,
 * transition, overlay and theme lists, which send items into timelinePanel, then wires the preview
 * bridge and keyboard shortcuts and fades the content in after a one-second timer. Each timeline
 * change not made by undo or redo pushes a cloned snapshot onto a bounded linked-list undo stack,
 * and Undo and Redo move along that list and rebuild the timeline from the chosen node. OnEnter
 * fills the timeline from the page data unless LoadProject ran since the last entry. OnLeave
 * stores the tree folders and, when going forward, writes the items back to the page data and
 * saves the last project.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

using Common;

using Common.FilesystemTreeview;
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionItems;
using MovieStudio.Classes.TimelineBridges;
using MovieStudio.Interfaces;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;

using Peru;
using System.ComponentModel;
using MovieStudio.Output.Classes;

namespace MovieStudio
{
	public partial class MainWindowUserControl : MovieStudio.Controls.BaseWizardPage
	{
		/// <summary>
		/// Set by LoadProject and read and cleared by InitProjectState on the next entry, so a
		/// project loaded before entering is not replaced by the page data.
		/// </summary>
		bool m_bProjectLoaded;
		/// <summary>
		/// Set by every timeline change and cleared by LoadProject, SaveProject and the first
		/// Loaded setup; HasUnsavedChanges reports it.
		/// </summary>
		bool m_bHasUnsavedChanges = false;
		
		// now is the time to encapsulate user control hell ...
		IFolderTreeControl m_FolderTreeControlVideo;
		IFolderTreeControl m_FolderTreeControlAudio;
		IFileListBox m_FileListBoxVideo;
		IFileListBox m_FileListBoxAudio;
		IFileListBox m_TransitionsListBox;
		IFileListBox m_OverlaysListBox;
		/// <summary>
		/// Also used to resolve theme display names; it stays null until createAccordionItems runs,
		/// and until then both name getters return an empty string.
		/// </summary>
		private MainThemeItemFileListbox m_ThemesMainItemsListBox;
		private DragDropSubThemesListBox m_ThemesSubItemsListBox;
		
		
		/// <summary>
		/// The same objects as the folder tree controls, held through ITreeviewActionHandler; the
		/// casts in createAccordionItems throw if FolderTreeControl does not implement it.
		/// </summary>
		ITreeviewActionHandler m_VideoFolderTreeControlActionHandler;
		ITreeviewActionHandler m_AudioFolderTreeControlActionHandler;
		MenuItemData m_MenuItemData;
			
		
		// views
		Treeview_FileList_EventBridge m_VideoItemsbridge;
		Treeview_FileList_EventBridge m_AudioItemsbridge;
		/// <summary>
		/// Created in createPreviewItems during the first Loaded event; timelinePanel_OnItemAction
		/// uses it without a null check, so item actions and CanLeavePage need the page to have
		/// loaded first.
		/// </summary>
		TimelinePreviewEditorBridge m_TimelineBridge;

		/// <summary>
		/// Held weakly so this page does not keep the wizard alive; the Wizard setter must run
		/// before OnEnter or OnLeave read the property.
		/// </summary>
		WeakReference m_wizard;
		/// <summary>
		/// Shared with the wizard: InitProjectState reads ItemDatas on entry and OnLeave writes the
		/// timeline items back when going forward.
		/// </summary>
		OutputPageData m_data;

		/// <summary>
		/// True only while Undo or Redo rebuild the timeline, so the change events they cause do
		/// not push a new snapshot, which would also drop the redo states after the current node.
		/// </summary>
		bool m_bInUndoRedoAction;
		/// <summary>
		/// WPF can raise Loaded more than once for the same control, so this flag keeps the lists,
		/// handlers and shortcut bindings from being created twice.
		/// </summary>
		bool m_bHandlersRegistered;
		/// <summary>
		/// Mirrors the preview bridge's OnSkippingAllowedChanged; the frame-step buttons and Goto
		/// do nothing while it is false.
		/// </summary>
		bool m_bSkippingAllowed = true;
		/// <summary>
		/// Oldest snapshot first, newest last; each node holds clones of every timeline item, and
		/// pushState caps the count at GlobalDefines.MaximalUndoStackSize.
		/// </summary>
		LinkedList<ItemData[]> m_aUndoStack = new LinkedList<ItemData[]>();
		/// <summary>
		/// Node of the snapshot currently shown; nodes after it are redo states. Whenever the stack
		/// holds nodes this is set, because pushState always ends by pointing it at the last node.
		/// </summary>
		LinkedListNode<ItemData[]> m_aUndoStackPosition;

		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		
		
		/// <summary>
		/// Only stores the page data and hooks Loaded and SizeChanged; the lists, preview and
		/// shortcuts are built in the first Loaded event.
		/// </summary>
		public MainWindowUserControl(OutputPageData data)
			: base(null)
		{
			InitializeComponent();
			
			m_data = data;			
			m_bInUndoRedoAction = false;

			Loaded += new RoutedEventHandler(MainWindowUserControl_Loaded);
			SizeChanged += new SizeChangedEventHandler(MainWindowUserControl_SizeChanged);
		}

		void MainWindowUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// A height change under one pixel counts as a width-only resize: going from 600.0 to
			// 600.4 high gives 0.4, so bDontCollapse is true and the open accordion item stays
			// selected.
			bool bDontCollapse = (Math.Abs(e.PreviousSize.Height - e.NewSize.Height) < 1.0);
			resizeAccordionItems(bDontCollapse);
		}
		
		void MainWindowUserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if (m_bHandlersRegistered == false)
			{
				// From here to the end of the block the setup runs once per control instance.
				createAccordionItems();
				createPreviewItems();
			    HandleAddShortCuts();

				// Skips the feature query in the XAML designer, where the interop singleton is not
				// consulted.
				if (DesignerProperties.GetIsInDesignMode(this) == false && Interop.Moviestudio.Instance.GetFeatures().ShowMainWindowSplitter == false)
				{
					mainSplitter.Visibility = Visibility.Collapsed;
				}
				
				
				// Attached after the lists exist; from now on every timeline change marks unsaved
				// changes, pushes an undo snapshot and recomputes the display settings.
				timelinePanel.OnItemsChanged += new MovieStudio.TimelinePanel.TimelinePanel.ItemsChangedHandler(timelinePanel_OnItemsChanged);
				
                SwitchListboxViewDataContext vcontext = new SwitchListboxViewDataContext();
                // The handler is attached before SelectedStyle is assigned so the change
                // notification for the first style reaches updateFileListboxStyle.
                vcontext.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(videoListboxDataContext_PropertyChanged);
                switchVideoViewListBox.DataContext = vcontext;
                vcontext.SelectedStyle = vcontext.Styles[0]; // initialize unser view style

                SwitchListboxViewDataContext acontext = new SwitchListboxViewDataContext();
                // The audio list gets its own context, so its view style is switched independently
                // of the video list.
                acontext.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(audioListboxDataContext_PropertyChanged);
                switchAudioViewListBox.DataContext = acontext;
                acontext.SelectedStyle = acontext.Styles[0]; // initialize unser view style

				// Nothing done during setup counts as a user edit, so the page starts with no
				// unsaved changes.
				m_bHasUnsavedChanges = false;

				// ok, thats nasty, but is nessecary to update the layout >_<
				this.fadeInGrid.Opacity = 0.01;
				// A one-shot timer: the tick handler stops it before starting the fade-in, so the
				// storyboard begins once, about a second after the first load.
				DispatcherTimer t = new DispatcherTimer();
				t.Interval = TimeSpan.FromSeconds(1.0);
				t.Tick += delegate(object s2, EventArgs e2)
							{
								DispatcherTimer t2 = (DispatcherTimer)s2;
								t2.Stop();
								this.fadeInGrid.BeginStoryboard(MainWindow.Instance.DefaultFadeInStoryboard);
							};
				t.Start();
			}
			
			// Set after the block, so later Loaded events skip setup and do not add duplicate
			// handlers or command bindings.
			m_bHandlersRegistered = true;
		}



        /// <summary>
        /// Runs on every entry to the page. Page data is only loaded into the timeline when no
        /// project was loaded through LoadProject since the last entry; then the undo history
        /// starts over with that timeline, else it keeps the snapshot LoadProject stored.
        /// </summary>
        private void InitProjectState()
        {
            if (m_bProjectLoaded == false)
            {
                // A null or empty ItemDatas both give an empty timeline, still passed through
                // setState so the old items are removed.
                if (m_data.ItemDatas != null && m_data.ItemDatas.Count > 0)
                {
                    this.setState(m_data.ItemDatas.ToArray());
                }
                else
                {
                    this.setState(new ItemData[0]);
                }
                // The change handler is not attached on the first entry, so the starting snapshot
                // is pushed here; from a null position pushState drops whatever setState pushed.
                m_aUndoStackPosition = null;
                this.pushState();
            }

            // Cleared on every entry, so only a LoadProject call made before the next entry keeps
            // that entry from reloading the page data.
            m_bProjectLoaded = false;
        }

        private void updateDisplaySettings()
        {

            // Compose VideoPreview settings from the item datas
            List<ItemData> aAllItems = timelinePanel.GetAllItems();
            // Only VideoItemData entries contribute; pictures, text and effects are ignored, and
            // an empty timeline passes an empty array to GetOptimalSettings.
            List<VideoPreviewItem> aPreviewItems = new List<VideoPreviewItem>();
            foreach (ItemData item in aAllItems)
            {
                VideoItemData videoData = item as VideoItemData;
                if (videoData != null)
                {
                    // A cached preview item is reused by URI; on a miss a new one is created and
                    // initialized at once without a progress display, which blocks until its data
                    // is read.
                    VideoPreviewItem previewItem = VideoPreviewItemCache.Instance.GetCachedItem(videoData.URI);
                    if (previewItem == null)
                    {
                        previewItem = new VideoPreviewItem(videoData.URI);
                        previewItem.EnsureItemInitializedNoProgress();
                    }
                    aPreviewItems.Add(previewItem);

                }
            }
            // The chosen settings go to the main window, and this runs after each timeline change,
            // after LoadProject and when leaving the page forward.
            MainWindow.Instance.Settings = utils.GetOptimalSettings(aPreviewItems.ToArray());

			
        }

        private void timelinePanel_OnItemsChanged()
        {

            // Any change, including those caused by Undo, Redo or setState, counts as unsaved.
            m_bHasUnsavedChanges = true;
            
            // if in undo/redo mode, there already is state, so do not touch it!
            if (m_bInUndoRedoAction == false)
            {
                // Skipped during undo and redo because pushState first removes every node after
                // the current position, which would erase the redo history.
                this.pushState();
            }

            updateDisplaySettings();
        }    




        /// <summary>
        /// Only a SelectedStyle change restyles the audio list; other property names are ignored.
        /// </summary>
        private void audioListboxDataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedStyle"))
            {
                updateFileListboxStyle(sender, this.AudiofilesListbox);
            }
        }

        /// <summary>
        /// Same as the audio handler but applied to the video file list.
        /// </summary>
        private void videoListboxDataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedStyle"))
            {
                updateFileListboxStyle(sender, this.VideofilesListbox);
            }
        }

        private void updateFileListboxStyle(object sender, ListBox listBox)
        {
            // The cast throws if the sender is anything other than a SwitchListboxViewDataContext;
            // both callers pass the context they subscribed to.
            SwitchListboxViewDataContext context = (SwitchListboxViewDataContext)sender;
            // A null style or a blank Stylename leaves the list as it is; PanelStyleName is not
            // checked and FindResource throws if either key is missing from the resources.
            if (context.SelectedStyle != null &&
                string.IsNullOrWhiteSpace(context.SelectedStyle.Stylename) == false)
            {
                listBox.ItemTemplate = (System.Windows.DataTemplate)FindResource(context.SelectedStyle.Stylename);
                listBox.ItemsPanel = (ItemsPanelTemplate)FindResource(context.SelectedStyle.PanelStyleName);
                listBox.UpdateLayout();
            }
        }



		
		public MenuItemData MenuItemData
		{
			set
			{
				m_MenuItemData = value;
			}
		}
		
		public void ShowEditorPanel()
		{
			// Plays a storyboard from this control's own resources; the cast throws if the key
			// holds something other than a Storyboard.
			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["ShowEditorPanel"]);
		}
		
		public void HideEditorPanel()
		{
			BeginStoryboard((System.Windows.Media.Animation.Storyboard)Resources["HideEditorPanel"]);
		}
		

		/// <summary>
		/// binds a video file to the timeline
		/// the file is inspected for fps and duration.
		/// 
		/// </summary>
		/// <param name="videoUri"></param>
		private long AddVideo(Peru.Uri videoUri)
		{
            // Returns the UniqueId of the data of the video item added to the timeline.
            long nItemId = 0;
			
			// The source is opened only to read Duration, and the using block disposes it even if
			// setVideoUri or AddItem throws before the explicit Close.
			using (Interop.Video.VideoSource videoSource = new Interop.Video.VideoSource(videoUri))
			{
                if (videoSource.IsOpened == false)
                {
                    videoSource.Open();
                }
                
                MovieStudio.TimelineControls.VideoItem videoItem = new MovieStudio.TimelineControls.VideoItem();				
                videoItem.setVideoUri(videoUri, videoSource.Duration);
				timelinePanel.AddItem(new MovieStudio.TimelinePanel.TimelineBaseItem(videoItem, videoItem.Data));

                nItemId = videoItem.Data.UniqueId;

                videoSource.Close();
			}

            return nItemId;
		}

        private long AddImage(Peru.Uri uri, double fDuration)
        {
            PictureItem pictureItem = new PictureItem(uri, fDuration);
            // The id is read from the item's data before the item is handed to the timeline; the
            // duration is whatever the caller passes.
            long nItemId = pictureItem.Data.UniqueId;
            
            timelinePanel.AddItem(new MovieStudio.TimelinePanel.TimelineBaseItem(pictureItem, pictureItem.Data));

            return nItemId;
        }

        private void AddTextItem(long nId, string sText,
                                double fPosition, double fDuration,
                                double va, double ha)
        {
            // The text item is tied to another item through ReferenceId and starts at fPosition;
            // va and ha are passed straight into the content alignment.
            TextItem textItem = new TextItem(sText, fDuration);

            MovieStudio.Interop.ItemData.TextItemData td = textItem.Data;


            td.ReferenceId = nId;
            td.StartTime = fPosition;
            
            Interop.ItemData.MovieStudioRect rPos = new Interop.ItemData.MovieStudioRect();
            // x and y of 0.1 with width and height of 0.8 put the far edges at 0.1 + 0.8 = 0.9,
            // leaving a margin of 0.1 on every side.
            rPos.x = 0.1;
            rPos.y = 0.1;
            rPos.w = 0.8;
            rPos.h = 0.8;
            
            td.TargetRect = rPos;
            
            Interop.ItemData.MovieStudioAlign cAlign = new Interop.ItemData.MovieStudioAlign();
            cAlign.hAlign = ha;
            cAlign.vAlign = va;
            td.ContentAlign = cAlign;

            // Fixed styling: 72-point Arial in opaque yellow (red 1, green 1, blue 0, alpha 1).
            td.FontSize = 72;
            
            
            Interop.ItemData.MovieStudioColor color = new Interop.ItemData.MovieStudioColor();
            color.a = 1.0;
            color.r = 1.0;
            color.g = 1.0;
            color.b = 0;
            
            td.FontColor = color;
            td.FontFamily = "Arial";

            
            
            timelinePanel.AddItem(new MovieStudio.TimelinePanel.TimelineBaseItem(textItem, textItem.Data));
        }

        private void createPreviewItems()
        {
            // The preview gets the skin, the effects folder and the grid that hosts its item
            // editors; this must precede the bridge, which receives the preview.
            Preview.Init(MainWindow.Instance.GetPreviewSkinPathUri(),
                         MainWindow.Instance.GetEffectsBaseFolder(),
                         ItemEditorGrid);

            // The bridge ties the timeline to the preview, the play button and the volume and zoom
            // sliders, and reports play state, play time and skipping permission back through the
            // events below.
            m_TimelineBridge = new TimelinePreviewEditorBridge(timelinePanel,
                                                                Preview,
                                                                btnPlayStop,
                                                                volumeSlider ,
                                                                zoomSlider);

            m_TimelineBridge.OnPlayStateChanged += m_TimelineBridge_OnPlayStateChanged;
            m_TimelineBridge.OnPlayTimeChanged += m_TimelineBridge_OnPlayTimeChanged;
            m_TimelineBridge.OnSkippingAllowedChanged += m_TimelineBridge_OnSkippingAllowedChanged;
            // Item commands raised by the timeline are routed through timelinePanel_OnItemAction,
            // whose return value tells the timeline whether the action was allowed.
            timelinePanel.OnItemAction += timelinePanel_OnItemAction;

            
            // Re-sets the cursor to where it already is, with the same true flag setState uses, so
            // the display updates once the bridge is attached.
            timelinePanel.SetCursorPosition(timelinePanel.GetCursorPosition(), true);
        }

        private void m_TimelineBridge_OnPlayStateChanged(bool bPlaying, bool bEditorActive)
        {
            // The four step buttons are enabled only when nothing plays and no item editor is
            // open: playing false with the editor active still disables them.
            btn15Prev.IsEnabled = (bPlaying == false && bEditorActive == false);
            btn1Prev.IsEnabled = (bPlaying == false && bEditorActive == false);
            btn1Next.IsEnabled = (bPlaying == false && bEditorActive == false);
            btn15Next.IsEnabled = (bPlaying == false && bEditorActive == false);
        }
		
		private void createAccordionItems()
		{

            // Video and image files share one list; its tree, list and last-folder key form a
            // chain: the tree's selection reaches the list through the event bridge, and the list
            // sends items to the timeline.
            m_FileListBoxVideo = new DragDropFileListbox(this.VideofilesListbox,
                                                        new SimpleDirParser(),
                                                        new Filetypes[] { Filetypes.Image, Filetypes.Video },
                                                        GlobalDefines.PREVIEWITEMTYPE_VIDEO,
                                                        GlobalDefines.REG_LASTFOLDER_VIDEOITEMTREEVIEW);
			
			m_VideoItemsbridge = new Treeview_FileList_EventBridge(m_FileListBoxVideo);
			
			m_FolderTreeControlVideo = new FolderTreeControl(FileSystemTreeviewVideo, m_VideoItemsbridge);
            
            // Throws InvalidCastException if FolderTreeControl does not implement
            // ITreeviewActionHandler.
            m_VideoFolderTreeControlActionHandler = (ITreeviewActionHandler)m_FolderTreeControlVideo;
            
            
            // Dropping or sending an item from the list places it at the timeline cursor position
            // nearest to it.
            m_FileListBoxVideo.OnSendingItem += 
                new ItemTransferHandler(timelinePanel.AddItemAtNearestCursorPosition);

            // The tree starts at the user's video folder unless a stored last folder can be used,
            // as decided in InitTreeviewPath.
            InitTreeviewPath(m_FolderTreeControlVideo, 
                             GlobalDefines.REG_LASTFOLDER_VIDEOITEMTREEVIEW,
                             Peru.System.UserFilesFolderTypes.USER_MYVIDEOFOLDER);



            // audio tab
            m_FileListBoxAudio = new DragDropFileListbox(this.AudiofilesListbox,
                                                        new SimpleDirParser(),
                                                        new Filetypes[] {Filetypes.Audio},
                                                        GlobalDefines.PREVIEWITEMTYPE_AUDIO,
                                                        GlobalDefines.REG_LASTFOLDER_AUDIOITEMTREEVIEW);
			
			// The audio tab repeats the video chain with audio files only, its own last-folder key
			// and the music folder as default.
			m_AudioItemsbridge = new Treeview_FileList_EventBridge(m_FileListBoxAudio);
			
			m_FolderTreeControlAudio = new FolderTreeControl(this.FileSystemTreeviewMusic, m_AudioItemsbridge);
			
			m_AudioFolderTreeControlActionHandler =  (ITreeviewActionHandler)m_FolderTreeControlAudio;

            m_FileListBoxAudio.OnSendingItem +=
                    new ItemTransferHandler(timelinePanel.AddItemAtNearestCursorPosition);

			InitTreeviewPath(m_FolderTreeControlAudio, 
			                 GlobalDefines.REG_LASTFOLDER_AUDIOITEMTREEVIEW,
			                 Peru.System.UserFilesFolderTypes.USER_MYMUSICFOLDER);

            // transition tab
            IDirParser parser = new EffectsDirParser(EffectsDirParser.EffectType.et_Transition);
            // Transitions and overlays pass an empty last-folder key because they have no folder
            // tree; transitions are listed from the effects base folder.
            m_TransitionsListBox = new DragDropFileListbox(this.TransitionsListbox,
                                                           parser,
                                                           new Filetypes[] { Filetypes.TRANSITION },
                                                           GlobalDefines.PREVIEWITEMTYPE_EFFECT,
                                                           "");

            m_TransitionsListBox.SetCurrentFolderUri(MainWindow.Instance.GetEffectsBaseFolder());
            m_TransitionsListBox.OnSendingItem +=
                    new ItemTransferHandler(timelinePanel.AddItemAtNearestCursorPosition); 
            
            // overlay tab
            OverlayFactory overlayParser = new OverlayFactory();
            m_OverlaysListBox = new DragDropFileListbox(this.OverlaysListbox,
                                                        overlayParser,
                                                        new Filetypes[] { Filetypes.OVERLAY },
                                                        GlobalDefines.PREVIEWITEMTYPE_OVERLAY,
                                                        "");
            m_OverlaysListBox.OnSendingItem +=
                    new ItemTransferHandler(timelinePanel.AddItemAtNearestCursorPosition); 
            // The overlay entries are produced by the factory only after the list box that uses it
            // has been constructed.
            overlayParser.CreateItems();
            
            // Create the ThemeItem.SubItems before createing the main item list
            m_ThemesSubItemsListBox = new DragDropSubThemesListBox(this.ThemesSubItemsListbox, GlobalDefines.PREVIEWITEMTYPE_THEMEITEM);
            
            // Now create the main items
            IDirParser themesMainParser = new ThemesDirParser();
            // The main theme list receives the sub-item list so it can fill it; that is why the
            // sub-item list has to be built first.
            m_ThemesMainItemsListBox = new MainThemeItemFileListbox(this.ThemesMainListbox,
                                                                    m_ThemesSubItemsListBox,
                                                                    themesMainParser,
                                                                    new Filetypes[] { Filetypes.THEME },
                                                                    GlobalDefines.PREVIEWITEMTYPE_MAINTHEME);
            
            // Themes are listed from the themes base folder rather than a user-chosen folder.
            m_ThemesMainItemsListBox.SetCurrentFolderUri(MainWindow.Instance.GetThemesBaseFolder());
            
            
            
            // Only the theme sub-items send items to the timeline; the main theme list has no
            // OnSendingItem handler here.
            m_ThemesSubItemsListBox.OnSendingItem +=
                    new ItemTransferHandler(timelinePanel.AddItemAtNearestCursorPosition); 
            
        
	        // The handler attached here has an empty body.
	        this.accordeonGrid.SizeChanged += new SizeChangedEventHandler(accordeonGrid_SizeChanged);
		}

        void accordeonGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }


		public string GetThemeDisplayNameFromThemeItemDataSubtitle(ThemeItemDataSubtitle themeItem)
		{
			
			// Returns an empty string when called before the first Loaded event has built the
			// theme lists.
			if (m_ThemesMainItemsListBox != null)
			{
				// The item stores its URI relative to the theme folder; the theme list keys by the full URI.
				return m_ThemesMainItemsListBox.GetThemeDisplayNameFromThemeItemUri(new Peru.Uri(Interop.Moviestudio.Instance.ThemeBaseURI, themeItem.URI));
			}
			
			return "";
		}

        public string GetThemeDisplayNameFromThemeItem(Interop.ThemeXml.ThemeItem themeItem)
        {
            if (m_ThemesMainItemsListBox != null)
            {
                // Joins the theme's display name and the item's localized name with a hyphen:
                // theme "Travel" and item "Intro" give "Travel-Intro".
                return m_ThemesMainItemsListBox.GetThemeDisplayNameFromThemeItemUri(themeItem.ThemeItemURI) + "-" + themeItem.LocalizedName;
            }

            return "";
        }





		private void InitTreeviewPath(IFolderTreeControl treeControl,
		                              string sLastFolderKey,
		                              Peru.System.UserFilesFolderTypes defaultFolderType)
		{
			// Starts from the operating system's user folder of the given type, for example My
			// Videos or My Music.
			Peru.Uri initialFolder = Peru.System.GetUserFilesFolder(defaultFolderType);

            // After a crash in the last run the stored folder is ignored and the default is used.
            if (MainWindow.Instance.HadCrashLastTime == false)
            {
                string sFolderFromRegistry = MainWindow.Instance.LoadString(sLastFolderKey, "");
                if (string.IsNullOrWhiteSpace(sFolderFromRegistry) == false)
                {
                    Peru.Uri lastfolder = new Peru.Uri(sFolderFromRegistry);
                    // The stored value is used only when it is a file URI whose folder still
                    // exists; anything else keeps the default.
                    if (lastfolder.Scheme.Equals("file") && Peru.System.FolderExists(lastfolder))
                    {
                        initialFolder = new Peru.Uri(sFolderFromRegistry);
                    }
                }
            }

            // A failure to select the folder is logged and swallowed, so page setup continues with
            // whatever the tree shows.
            try
            {
			    treeControl.SelectFolder(initialFolder);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
		}


        // returns true if the item action is allowed
        private bool timelinePanel_OnItemAction(ItemData item, double fTimeOnItem, MainCommands command)
        {
            // Only itemaddeffect switches the preview into video-effect editing; every other
            // command, including none, uses normal mode.
            VideoPreviewEx.VideoEditorMode previewEditorMode = VideoPreviewEx.VideoEditorMode.vem_Normal;

            switch (command)
            {
                case MainCommands.itemaddeffect:
                    previewEditorMode = VideoPreviewEx.VideoEditorMode.vem_VideoEffect;
                    break;

            }

            // The bridge can refuse the action, for example while it is busy; then nothing is
            // changed and false goes back to the caller.
            if (m_TimelineBridge.CheckForItemActionAllowed(previewEditorMode, item, fTimeOnItem) == false)
            {
                return false;
            }
            
            
            // pair of old/new items to replace
            MovieStudio.TimelinePanel.utils.ReplaceItem ItemsToReplace = null;

            List<ItemData> ItemsToDelete = null;
            
            
            ItemData selectedItem        = item;
            
            switch (command)
            {
                case MainCommands.itemdelete:
                    {
                        // deleteItem ignores the list passed in and works on the timeline's
                        // selected items, not on item.
                        ItemsToDelete = this.deleteItem(ItemsToDelete);
                        selectedItem  = null;
                        break;
                    }
                case MainCommands.itemsplitting:
                {
                    // The split and start/end dialogs only fill ItemsToReplace; the timeline is
                    // changed later, once the editor mode has been set.
                    splitItem(item, fTimeOnItem, ref ItemsToReplace);                                     
                    selectedItem = null;                
                    break;
                }
                case MainCommands.itemstartend:
                {
                    changeItemStartEnd(item, fTimeOnItem, ref ItemsToReplace);
                    selectedItem = null;                
                    break;
                }
                case MainCommands.itemnormalize:
                {
                    // Normalizing only queues background work and changes no items; selectedItem
                    // is cleared here as for the other item commands.
                    NormalizeItem(item);                                                 
                    selectedItem = null;                
                    break;
                }
                
                case MainCommands.itemaddeffect:
                    break;
            }
            
            
            // setup editor mode here
            // pass item only if vem_Normal
            if (m_TimelineBridge.SetEditorMode( previewEditorMode, selectedItem))
            {
                // Replacement and deletion are bracketed in one update, and happen only if the
                // bridge accepted the new editor mode.
                timelinePanel.BeginUpdate();

                // modify timeline
                if (ItemsToReplace != null)
                {
                    timelinePanel.ReplaceItem(ItemsToReplace, true);
                }
                
                if (ItemsToDelete != null)
                {
                    timelinePanel.DeleteItems(ItemsToDelete);
                }
                
                
                timelinePanel.EndUpdate();
            }

            // Returns true once the action was allowed, even if a dialog was cancelled or
            // SetEditorMode returned false.
            return true;
        }


        /// <summary>
        /// Only video items are normalized, and only while their context reports progress exactly
        /// 0.0, so repeating the command does not queue a second worker while progress is above
        /// zero.
        /// </summary>
        internal void NormalizeItem(ItemData item)
        {
            VideoItemData videoData = item as VideoItemData;
            if (videoData != null)
            {
                VideoItemDataDataContext itemContext = timelinePanel.GetDataContextFromItemData(item) as VideoItemDataDataContext;
                if (itemContext != null &&
                    itemContext.NormalizeAnalyzerProgress == 0.0)
                {
                    TimelineControls.Classes.VideoItemDataNormalizeWorker worker =
                        new TimelineControls.Classes.VideoItemDataNormalizeWorker(itemContext);
                    Classes.ItemPreviewResolver.Instance.EnqueueItem(worker);
                }
            }
        }

        private static void changeItemStartEnd(ItemData item, double fTimeOnItem, ref MovieStudio.TimelinePanel.utils.ReplaceItem ItemsToReplace)
        {
            // The dialog edits a Clone(true) copy, so cancelling leaves the original item and
            // ItemsToReplace untouched.
            ItemCuttingStartEndDialog itemCutterDialog = new ItemCuttingStartEndDialog();
            
            // always force owner so the dialog is centered to the owner
            itemCutterDialog.Owner = MainWindow.Instance;
            
            
            // create copy of item for editing
            ItemData editItem = item.Clone(true);

            bool bConfirmed = itemCutterDialog.HandleShowModal(editItem, fTimeOnItem);
            if (bConfirmed)
            {
                // On confirmation the original is paired with its edited copy, and
                // timelinePanel_OnItemAction swaps them in one replace.
                ItemsToReplace = new MovieStudio.TimelinePanel.utils.ReplaceItem(item);
                ItemsToReplace.NewItems.Add(editItem);
            }
        }



        private List<ItemData> deleteItem(List<ItemData> ItemsToDelete)
        {
            // Works on the current timeline selection; a null or empty selection returns null
            // without asking.
            ItemsToDelete = timelinePanel.GetSelectedItems();
            
            if (ItemsToDelete != null && ItemsToDelete.Count > 0)
            {
                // The strings come from the language table, with the English text as fallback when
                // the key has no translation.
                string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.MainWindowUserControl.DeleteItem.Title",
                                                           "Remove items");
                string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.MainWindowUserControl.DeleteItem.Message",
                                                           "Remove the selected items from the timeline?");
                MessageBoxResult result = Dialogs.MessageDialog.Show(sMessage, sCaption, 
                                                                MessageBoxButton.YesNo, 
                                                                MessageBoxImage.Question);                        
                // Only an explicit Yes returns the list; No returns null and nothing is deleted.
                if (result == MessageBoxResult.Yes)
                {
                    return ItemsToDelete;
                }
            }
            return null;
        }

        private static void splitItem(ItemData item, double fTimeOnItem, ref MovieStudio.TimelinePanel.utils.ReplaceItem ReplaceItems)
        {
            ItemSplittingDialog itemSplitterDialog = new ItemSplittingDialog();
            
            // always force owner so the dialog is centered to the owner
            itemSplitterDialog.Owner = MainWindow.Instance;
            
            // The dialog returns the split time; zero or a negative value means no split, so a
            // split at exactly 0.0 is treated like a cancel.
            double fSplitTime = itemSplitterDialog.HandleShowModal(item, fTimeOnItem);
            
            if (fSplitTime > 0)
            {
                ReplaceItems = new MovieStudio.TimelinePanel.utils.ReplaceItem(item);

                // executing spliting now
                Classes.TimelineBridges.ItemProcessor.ItemSplitter splitter = new Classes.TimelineBridges.ItemProcessor.ItemSplitter(fSplitTime);
                splitter.process(item);

                ItemData newItemData1; ItemData newItemData2;
                splitter.getResults(out newItemData1, out newItemData2);
                
                ReplaceItems.NewItems.Add(newItemData1);
                
                ReplaceItems.NewItems.Add(newItemData2);
            }
        }
        
        public void HandleMainCommand(MainCommands command)
        {
            switch (command)
            {
                case MainCommands.itemdelete:
                    {
                        // Delete goes through the item-action path with no item and time 0.0, so
                        // the preview bridge still gets to refuse it.
                        timelinePanel_OnItemAction(null, 0.0, MainCommands.itemdelete);
                        break;
                    }
                case MainCommands.undo:
                    {
                        this.Undo();
                        break;
                    }
                case MainCommands.redo:
                    {
                        this.Redo();
                        break;
                    }
                    
                // After a window state change the selected accordion item may collapse, as for any
                // resize that changes the height.
                case MainCommands.WindowStateChanged:
                    {
                        resizeAccordionItems(false);
                        break;
                    }
                    
               // Commands without a case here are ignored, including load, save and help, which
               // ExecuteMainCommand sends to the main window.
               case MainCommands.panelzoomminus:
                    timelinePanel.ZoomMinus();
                    break;
                case MainCommands.panelzoomplus:
                    timelinePanel.ZoomPlus();
                    break;
                case MainCommands.panelzoomfit:
                    timelinePanel.ZoomFit();
                    break;
                    
            }
        }
        
        
        private void resizeAccordionItems(bool bDontCollapse)
        {
            // collapse selected item on resize changes.

            // I have searched long to find out, why resizing the accordion panel
            // causes items to collapse/expand and finally came to the conclusion, that
            // its because of the item being selected.
            
            // bug? or intended behavior?
            
            if (accordeonPanel.SelectedItem != null && bDontCollapse == false)
            {
                ((AccordionItem)accordeonPanel.SelectedItem).IsSelected = false;
            }
            
            // resize the accordeon panel so we will be able to drag items over the
            // null space (which occures when resizing the acccordion control upwards
            
            // Update width to scrollviewer content presenter width to prevent the dragdrop
            // adorner from being clipped on the right side
            for (DependencyObject visObj = VisualTreeHelper.GetParent(accordeonPanel);
                                    visObj != null;
                                    visObj = VisualTreeHelper.GetParent(visObj))
            {
                // Walks up the visual tree to the nearest ScrollContentPresenter and copies its
                // width to the accordion; if none is found the width stays as it is.
                ScrollContentPresenter presenter = visObj as ScrollContentPresenter;
                if (presenter != null)
                {
                    accordeonPanel.Width = presenter.ActualWidth;
                    break;
                }
            }
        }

        
        public void pushState()
        {
            // remove all items above the current position
            while(m_aUndoStack.Last != m_aUndoStackPosition)
            {
                // Drops every redo state after the current node; with a null position this empties
                // the whole stack, as InitProjectState and LoadProject rely on.
                m_aUndoStack.RemoveLast();
            }

            // items must be cloned, so no editing is possible
            List<ItemData> aAllItems = timelinePanel.GetAllItems();
            // Each item is cloned, so later edits on the timeline do not change the stored
            // snapshot.
            List<ItemData> aState = new List<ItemData>();
            foreach (ItemData item in aAllItems)
            {
                aState.Add(item.Clone(false));
            }


            m_aUndoStack.AddLast(aState.ToArray());
            
            // keep track of the size
            while (m_aUndoStack.Count > GlobalDefines.MaximalUndoStackSize)
            {
                // The oldest snapshots go first: with a cap of 3 and the stack A, B, C, pushing D
                // leaves B, C, D.
                m_aUndoStack.RemoveFirst();
            }
            
            // reset stack position
            m_aUndoStackPosition = m_aUndoStack.Last;
        }
        
        
        public void Redo()
        {
            // With nothing stored there is no position to move from, so it returns before reading
            // m_aUndoStackPosition.
            if (m_aUndoStack.Count == 0)
            {
                return;
            }
            
            // next state available?
            if (m_aUndoStackPosition.Next == null)
            {
                return;
            }
            
            // With stack A, B, C positioned at A, Redo moves to B and shows it; at C it returns
            // without change.
            m_aUndoStackPosition = m_aUndoStackPosition.Next;
            
            ItemData[] state = m_aUndoStackPosition.Value;
            
            // The flag stops the change events fired by setState from pushing the restored
            // snapshot as a new state.
            m_bInUndoRedoAction = true;
            
            
            setState(state);
            
            m_bInUndoRedoAction = false;
        }
        
        
        public void Undo()
        {
            if (m_aUndoStack.Count == 0)
            {
                return;
            }
            
            
            // previous state available?
            if (m_aUndoStackPosition.Previous == null)
            {
                // At the oldest snapshot there is nothing earlier, so Undo does nothing.
                return;
            }
            
            // With stack A, B, C positioned at C, Undo shows B and leaves C in place for Redo.
            m_aUndoStackPosition = m_aUndoStackPosition.Previous;
            
            ItemData[] state = m_aUndoStackPosition.Value;
            
            m_bInUndoRedoAction = true;
            
            
            setState(state);
            
            m_bInUndoRedoAction = false;
        }
        
        /// <summary>
        /// Adds copies of the stored ItemData objects to the timeline, so later edits leave the
        /// stored snapshot as it is.
        /// </summary>
        private void setState(ItemData[] state)
        {
            timelinePanel.BeginUpdate();
                        
                        
            // The timeline is cleared and rebuilt inside one update, from clones, so the stored
            // snapshot never becomes a live item.
            timelinePanel.RemoveAllItems();
                
            foreach (ItemData item in state)
            {
                timelinePanel.AddItem(item.Clone(false));
            }
            
            // The cursor moves by 0.01 to refresh the display, from 5.00 to 5.01 for example, so
            // each undo or redo shifts it slightly.
            timelinePanel.EndUpdate();
            
            // to update ui			
            timelinePanel.SetCursorPosition(timelinePanel.GetCursorPosition() + 0.01, true);
        }
		
		public void ExecuteMainCommand(MainCommands command)
		{
			// Every command is logged by name before it is routed.
			log.Info("MainCommand : " + command.ToString());
            // Load, save and help are program-wide and handled by the main window; the rest stay here.
            if (command == MainCommands.loadproject || command == MainCommands.saveproject || command == MainCommands.helpcontents)
                MainWindow.Instance.HandleMainCommand(command);
            else
                HandleMainCommand(command);
		}

        private void HandleAddShortCuts()
        {
            // Each gesture becomes a routed command named by the string, and ShortCutsExecuted
            // picks the action by that name; F5, the arrow keys and Ctrl+A have no case there and
            // do nothing.
            AddShortCut(new KeyGesture(Key.F1), "F1");
            AddShortCut(new KeyGesture(Key.F5), "F5");
            AddShortCut(new KeyGesture(Key.Right), "Right");
            AddShortCut(new KeyGesture(Key.Left), "Left");
            AddShortCut(new KeyGesture(Key.Up), "Up");
            AddShortCut(new KeyGesture(Key.Down), "Down");
            AddShortCut(new KeyGesture(Key.Delete), "Delete");
            AddShortCut(new KeyGesture(Key.Z, ModifierKeys.Control), "Z");
            AddShortCut(new KeyGesture(Key.Y, ModifierKeys.Control), "Y");
            AddShortCut(new KeyGesture(Key.O, ModifierKeys.Control), "O");
            AddShortCut(new KeyGesture(Key.S, ModifierKeys.Control), "S");
            // The main-keyboard and numeric-keypad plus and minus get separate commands sharing
            // the names Plus and Minus, so both keys zoom.
            AddShortCut(new KeyGesture(Key.OemPlus, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.OemMinus, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.Add, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.Subtract, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.B, ModifierKeys.Control), "B");
            AddShortCut(new KeyGesture(Key.A, ModifierKeys.Control), "A");
        }


        private void AddShortCut(KeyGesture Gesture, string sName)
        {
            // A new command is made for each call and bound on this control, so the gestures take
            // effect when command routing reaches this control.
            RoutedCommand KeyUp = new RoutedCommand(sName, typeof(MainWindow));
            KeyUp.InputGestures.Add(Gesture);
            CommandBinding KeyUpBinding = new CommandBinding(KeyUp, ShortCutsExecuted);
            this.CommandBindings.Add(KeyUpBinding);
        }

        private void ShortCutsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command name set in AddShortCut is what identifies the shortcut.
            string sKey = ((RoutedCommand)e.Command).Name;
            
            switch (sKey)
            {
                case "F1":
                    ExecuteMainCommand(MainCommands.helpcontents);
                    break;
                
                case "Delete":
                    ExecuteMainCommand(MainCommands.itemdelete);
                    break;
                    
                case "O":
                    ExecuteMainCommand( MainCommands.loadproject );
                    break;

                case "S":
                    ExecuteMainCommand( MainCommands.saveproject );
                    break;

                
                case "Plus":
                    ExecuteMainCommand(MainCommands.panelzoomplus);
                    break;
                    
                case "Minus":
                    ExecuteMainCommand(MainCommands.panelzoomminus);       
                    break;
                case "B":
                    ExecuteMainCommand(MainCommands.panelzoomfit);       
                    break;

                case "Y":
                    ExecuteMainCommand(MainCommands.redo);
                    break;

                case "Z":
                    ExecuteMainCommand(MainCommands.undo);
                    break;


            }
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // Brings the accordion's layout up to date before the item-action check.
            this.accordeonPanel.UpdateLayout();

            // Asks the preview bridge through the item-action path with no item; if it refuses,
            // the page stays, and if it agrees the editor returns to normal mode with no item.
            if (timelinePanel_OnItemAction(null, 0.0, MainCommands.none) == false)
            {
                return false;
            }

            // Only going forward requires items; going back is allowed with an empty timeline.
            if (nextPage)
            {
                List<ItemData> aItems = timelinePanel.GetAllItems();
                if (aItems.Count == 0)
                {
                    // imported items must add at least something to the timeline..
                    string sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.MainWindowUserControl.NoItems.Caption", "Timeline is empty");
                    string sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.MainWindowUserControl.NoItems.Message", "Please add at least one item to the timeline.");

                    MovieStudio.Dialogs.MessageDialog.Show(sMessage,
                                    sCaption,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Returns the help id for this editor page.
        /// </summary>
        public override string HelpTopic
        {
            get { return GlobalDefines.HelpIDMainEditorPage; }
        }
        
        public override Common.IWizardPage Next
        {
            get;
            set;
        }
        
        public override Common.IWizardPage Prev
        {
            get;
            set;
        }
        
        
        /// <summary>
        /// The Wizard property must already be set here, because its getter reads the weak
        /// reference.
        /// </summary>
        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            Wizard.HideTitle(true);
            Wizard.ShowNavigationControl(true);
            
            // Runs after the title and navigation are set up, and decides whether the timeline is
            // filled from the page data.
            InitProjectState();
        }

        public override void OnEntered(bool nextPage)
        {
            // Auto-save is allowed only while this page is shown; OnLeave turns it off first.
            MainWindow.Instance.AutoSaveAllowed = true;
        }



        /// <summary>
        /// Writes each tree's selected folder under the same key InitTreeviewPath reads; a tree not
        /// yet built, no selection or no main window skips that tree.
        /// </summary>
        private void StoreTreeviewFolders()
        {
            if (m_FolderTreeControlVideo != null)
            {
                Peru.Uri uri = m_FolderTreeControlVideo.GetSelectedFolder();
                if (uri != null)
                {
                    string sVideoFolder = uri.ToString();
                    if (MainWindow.Instance != null)
                    {
                        MainWindow.Instance.StoreString(GlobalDefines.REG_LASTFOLDER_VIDEOITEMTREEVIEW, sVideoFolder);
                    }
                }
            }

            if (m_FolderTreeControlAudio != null)
            {
                Peru.Uri uri = m_FolderTreeControlAudio.GetSelectedFolder();
                if (uri != null)
                {
                    string sAudioFolder = uri.ToString();
                    if (MainWindow.Instance != null)
                    {
                        MainWindow.Instance.StoreString(GlobalDefines.REG_LASTFOLDER_AUDIOITEMTREEVIEW, sAudioFolder);
                    }
                }
            }
        }

        public override void OnLeave(bool nextPage)
        {
            MainWindow.Instance.AutoSaveAllowed = false;
            
            StoreTreeviewFolders();

            
            
            // Clears any cursor override left by the page, for example during a drag.
            Mouse.OverrideCursor = null;
            Wizard.ShowTitle(true);                      
            
            // Only going forward writes the timeline back to the page data and saves the last
            // project; going back leaves both as they are.
            if (nextPage == true)
            {
                this.updateDisplaySettings();
                
                m_data.ItemDatas = this.timelinePanel.GetAllItems();
                
                // A failed save is logged and not passed on, so leaving the page goes ahead
                // anyway.
                try
                {
                    MainWindow.Instance.saveProjectToURI(Interop.Moviestudio.Instance.LastProjectUri,
                                                         MainWindow.ProjectSaveType.st_LastProjectStore);
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }
            
            
            // The preview is stopped whichever way the page is left.
            Preview.Stop();
        }
        
        
        public Common.Wizard.Interfaces.IWizard Wizard
        {
        	// Returns null once the wizard has been collected, and throws if the setter never ran
        	// because m_wizard is then null.
        	get { return (Common.Wizard.Interfaces.IWizard)m_wizard.Target;}
        	set { m_wizard = new WeakReference(value);}
        }

        internal void LoadProject(List<ItemData> aItemDatas, Peru.ValueStore valueStore)
        {
            // Makes the next OnEnter keep this project instead of reloading the page data.
            m_bProjectLoaded = true;

            timelinePanel.BeginUpdate();

            timelinePanel.RemoveAllItems();
            
            foreach (ItemData item in aItemDatas)
            {            
                // The given item objects are added as they are, not cloned, so the caller's list
                // and the timeline share them.
                timelinePanel.AddItem(item);
            }
            
            timelinePanel.EndUpdate();

            // Whatever the change events pushed while the timeline was rebuilt is discarded,
            // leaving one snapshot of the loaded project.
            m_aUndoStack.Clear();
            m_aUndoStackPosition = null;
            
            this.pushState();

            updateDisplaySettings();

            // Cleared last, after the rebuild and the settings update, so the loaded project
            // starts with no unsaved changes.
            m_bHasUnsavedChanges = false;
        }

        internal void SaveProject(out List<ItemData> aItemDatas, out Peru.ValueStore valueStore)
        {
            // get name for project type tag in the output file
            valueStore = Peru.ValueStore.CreateEmptyXmlValueStore();            
            // The value store only carries the project type tag; the items are returned
            // separately.
            valueStore.StoreString(GlobalDefines.ProjectTypeKey, GlobalDefines.ProjectType_CreateMovie);
            
            
            // get all movie items to transfer to the next page
            aItemDatas = timelinePanel.GetAllItems();


            // The flag is cleared here, although this method itself writes nothing; the caller
            // saves the returned data.
            m_bHasUnsavedChanges = false;
        }

        public override string WizardTitle
        {
            // Localized title with English fallback.
            get { return Ash_Lang2.Interop.Lang._("MovieStudio.MainWindowUserControl.Title", "Create movie"); }
        }

        public override string WizardDescription
        {
            get { return string.Empty; }
        }
        public bool HasUnsavedChanges()
        {
            return m_bHasUnsavedChanges;
        }

		internal void StopPreview()
		{
			Preview.Stop();
		}

        private void Prev15_Click(object sender, RoutedEventArgs e)
        {
            if (m_bSkippingAllowed)
            {
                // Each button steps the timeline by a fixed frame count, here 15 back; while
                // skipping is not allowed the click does nothing.
                timelinePanel.SkipXFrames(-15, true);
            }
        }

        private void Prev1_Click(object sender, RoutedEventArgs e)
        {
            if (m_bSkippingAllowed)
            {
                timelinePanel.SkipXFrames(-1, true);
            }
        }

        private void Next1_Click(object sender, RoutedEventArgs e)
        {
            if (m_bSkippingAllowed)
            {
                timelinePanel.SkipXFrames(1, true);
            }
        }

        private void Next15_Click(object sender, RoutedEventArgs e)
        {
            if (m_bSkippingAllowed)
            {
                timelinePanel.SkipXFrames(15, true);
            }
        }

        private int ParseTextbox(TextBox tb)
        {
            decimal d;
            // Uses the current culture; a fraction is truncated toward zero, so "12.7" gives 12,
            // and text that does not parse, including an empty box, gives 0.
            if (Decimal.TryParse(tb.Text, out d))
            {
                // Decimal.ToInt32 throws OverflowException for values outside the int range.
                return Decimal.ToInt32(d);
            }
            return 0;
        }

        private void Goto_Click(object sender, RoutedEventArgs e)
        {
            if (m_bSkippingAllowed == false)
            {
                // we are in item editor not allowing to skip/cut/zoom
                return;
            }
            
            // Hours, minutes and seconds add up to seconds, and the edFrame box is read as
            // milliseconds: 1, 2, 3 and 500 give 3600 + 120 + 3 + 0.5 = 3723.5.
            double fTime = ParseTextbox(edHour) * 60 * 60;
            fTime += ParseTextbox(edMinute) * 60;
            fTime += ParseTextbox(edSecond);
            fTime += ParseTextbox(edFrame) / 1000.0;

            timelinePanel.GotoTime(fTime);
        }

        void m_TimelineBridge_OnSkippingAllowedChanged(bool bAllowed)
        {
            // Called by the preview bridge, for example when an item editor opens or closes.
            m_bSkippingAllowed = bAllowed;
        }

        private void Textbox_PreviewKeyDown2(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // The last argument is passed to utils.CheckKeyDownTimeEdit with the key event and the
            // box; the handler below passes 3 instead.
            utils.CheckKeyDownTimeEdit(e, tb,  2);
        }

        private void Textbox_PreviewKeyDown3(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            utils.CheckKeyDownTimeEdit(e, tb,  3); // add 3rd char for miliseconds
        }

        void m_TimelineBridge_OnPlayTimeChanged(double fTime)
        {
            // Keeps the time boxes in step with the playing position.
            HandleUpdateTimes(fTime);
        }

        private void HandleUpdateTimes(double fTime)
        {
            // Inverse of Goto_Click: 3723.5 gives i = 3723 and 500 ms, then 1 hour, 123 remaining,
            // 2 minutes and 3 seconds.
            int i = (int)Math.Truncate(fTime);
            // The fraction is truncated to whole milliseconds, and hours are not wrapped at 24.
            edFrame.Text = ((int)((fTime - i) * 1000.0)).ToString();
            edHour.Text = (i / (60 * 60)).ToString();
            i = i % (60 * 60);
            edMinute.Text = (i / 60).ToString();
            edSecond.Text = (i % 60).ToString();
        }

        private void mainSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Dragging the splitter resizes the accordion without collapsing the selected item.
            resizeAccordionItems(true);
        }



    }
}
