/*
 * Wizard page where the user picks a theme, sees a rotating three-frame preview of it, and on
 * moving forward builds the timeline items for the output page. The first Loaded event builds the
 * theme list and scans the effects folder. Selecting a theme starts a background worker that
 * renders three still frames: the opening background, the first input file with a subtitle, and
 * the closing background. These go into a shared array that ThemePreviewImageSource reads from.
 * While the page is active, a two-second timer fades the image out, and the fade-out completion
 * advances the frame index and fades back in. Leaving stops the timer and stores the theme id in
 * ThemePageData; moving forward also runs CreateOutputDatas, which writes the assembled items into
 * OutputPageData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.ComponentModel;

using MovieStudio.Classes.AccordionItems;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Convert.Classes;
using MovieStudio.CreateMovie.Classes;
using MovieStudio.Interop.EffectXml;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.ThemeXml;
using MovieStudio.Output.Classes;

using Ash_Lang2.Interop;
using Common;
using MovieStudio.TimelineControls.Classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MovieStudio.Classes;
using MovieStudio.Dialogs;
using MovieStudio.Interop.Video;
using MovieStudio.Interop.StillPreview;

namespace MovieStudio.CreateMovie
{
    /// <summary>
    /// Interaktionslogik für SelectThemePage.xaml
    /// </summary>
    public partial class SelectThemePage : MovieStudio.Controls.BaseWizardPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Logger for this class; CreateOutputDatas and the preview worker log the exceptions they
        /// catch through it.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Created with the page and kept for its lifetime; ScanPath fills it on the first load,
        /// and CreateOutputDatas draws random transitions from it.
        /// </summary>
        private EffectManager m_EffectManager = EffectManager.CreateInstance();

        #region private members

        /// <summary>
        /// Set at the end of the first Loaded run and never cleared, so the list box and its
        /// selection handler are built once per page.
        /// </summary>
        private bool m_bHandlersRegistered;

        private MainThemeItemFileListbox m_ThemesMainItemsListBox;

        /// <summary>
        /// Created in OnEntered and stopped and set to null in OnLeave, which dereferences it and
        /// so relies on OnEntered having run first.
        /// </summary>
        private DispatcherTimer m_timer;
        private Storyboard m_fadeOutImage;
        private Storyboard m_fadeInImage;

        /// <summary>
        /// ConverterPageData supplies the input files, ThemePageData keeps the chosen theme id
        /// across visits, and OutputPageData receives the built item list.
        /// </summary>
        private ConverterPageData m_ConverterPageData;
        private ThemePageData m_ThemePageData;
        private OutputPageData m_OutputPageData;

        #endregion

        public SelectThemePage(Common.Wizard.Interfaces.IWizard wizard, ConverterPageData converterPageData, ThemePageData themePageData, OutputPageData data, MovieStudio.Controls.WizardTitle.WizardTitleData wizardTitleData)
            : base(wizardTitleData)
        {
            InitializeComponent();
            // Bindings resolve against the page itself, which is what the ThemePreviewImageSource
            // and WorkerRunning notifications are raised on.
            this.DataContext = this;
            
            m_ConverterPageData = converterPageData;
            m_ThemePageData = themePageData;
            m_OutputPageData = data;

            // The fade-out is a clone, so the Completed handler attaches to this page's copy and
            // not to the shared default storyboard; the fade-in uses the shared instance as is.
            m_fadeOutImage = MainWindow.Instance.DefaultFadeOutStoryboard.Clone();
            m_fadeOutImage.Completed += new EventHandler(m_fadeOutImage_Completed);
            m_fadeInImage = MainWindow.Instance.DefaultFadeInStoryboard;

            // Until the first Loaded event m_ThemesMainItemsListBox is null, which OnEntered
            // checks for and CanLeavePage and OnLeave dereference.
            this.Loaded += new RoutedEventHandler(SelectThemePage_Loaded);
        }

        void m_fadeOutImage_Completed(object sender, EventArgs e)
        {
            // Changing the frame here happens while the image is faded out, so the swap is not
            // visible; the fade-in then shows the new frame.
            UpdateThemePreviewImageIndex();
            image.BeginStoryboard(m_fadeInImage);
        }

        
        /// <summary>
        /// Runs on the first load only; later loads keep the theme list with its selection, the
        /// previews and the effect manager that is already filled.
        /// </summary>
        void SelectThemePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_bHandlersRegistered) return;

            //load themes
            IDirParser parser = new MovieStudio.Classes.AccordionItems.ThemesDirParser();
            
            // Lists only THEME files under the themes base folder; each selection is routed to
            // UpdateImages through OnItemSelected.
            m_ThemesMainItemsListBox = new MainThemeItemFileListbox(ThemesMainListbox, null, parser, 
                new MovieStudio.Interop.Filetypes[] { MovieStudio.Interop.Filetypes.THEME }, 
                GlobalDefines.PREVIEWITEMTYPE_MAINTHEME);
            m_ThemesMainItemsListBox.SetCurrentFolderUri(MainWindow.Instance.GetThemesBaseFolder());
            m_ThemesMainItemsListBox.OnItemSelected += new MainThemeItemFileListbox.ItemSelectedHandler(m_ThemesMainItemsListBox_OnItemSelected);

            //use same instance of effect manager
            if (!m_bHandlersRegistered && m_EffectManager != null)
            {
                //load effects
                m_EffectManager.ScanPath(MainWindow.Instance.GetEffectsBaseFolder());
            }

            // Gives every preview slot a blank frame of the right size before any theme has been
            // rendered.
            createDummyPreviewImages();

            m_bHandlersRegistered = true;
        }

        #region IWizardPage Members

        /// <summary>
        /// Moving forward with no theme selected shows a warning and stays on the page; moving back
        /// is always allowed. It reads the list box, which exists only after the first Loaded
        /// event.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            string sThemeTextId = m_ThemesMainItemsListBox.SelectedThemeTextId;
            if (nextPage && sThemeTextId == null)
            {
                string sCaption = Lang._("MovieStudio.CreateMovie.SelectThemePage.NoThemeSelected.Caption", "No theme selected");
                string sMessage = Lang._("MovieStudio.CreateMovie.SelectThemePage.NoThemeSelected.Message", "Please select a theme.");
                MessageDialog.Show(sMessage, sCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }

        public override string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDCreateMovieSelectThemePage;
            }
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

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
        }

        public override void OnEntered(bool nextPage)
        {
            // Auto-save is enabled only while this page is active; OnLeave turns it off again.
            MainWindow.Instance.AutoSaveAllowed = true;

            //be sure, theme data is up-to-date
            String sThemeTextId = m_ThemePageData.ThemeTextId;
            // The list exists once the page has been loaded; a project opened on the editor page
            // comes back here before that.
            if (!String.IsNullOrWhiteSpace(sThemeTextId) && m_ThemesMainItemsListBox != null)
            {
                m_ThemesMainItemsListBox.SelectedThemeTextId = sThemeTextId;
            }

            // Moves straight to the next frame, e.g. index 2 wraps to 0, instead of waiting for
            // the first timer tick.
            UpdateThemePreviewImageIndex();

            // A new timer is created on each entry; OnLeave stops it and drops the reference, so a
            // matched enter and leave leave no timer running.
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromSeconds(2);
            m_timer.Tick += new EventHandler(m_timer_Tick);
            m_timer.Start();
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            // Only starts the fade-out; the frame change happens in the storyboard's Completed
            // handler.
            image.BeginStoryboard(m_fadeOutImage);
        }

        /// <summary>
        /// Builds the output sequence: the theme's main-title background with music under it, then
        /// a picture or video item for each usable input file with random transitions around it,
        /// then the closing background with its own music. Files that report an error, or whose
        /// item creation throws, are skipped. The finished list replaces OutputPageData.ItemDatas
        /// in a single assignment.
        /// </summary>
        private void CreateOutputDatas(ThemeXml theme)
        {
            //Determine output datas
            Random rnd = new Random();
            List<ItemData> newOutputItems = new List<ItemData>();
            
            List<ThemeItem> lstMainTitleItems = new List<ThemeItem>();
            List<ThemeItem> lstSubtitleItems = new List<ThemeItem>();
            List<ThemeItem> lstPictureVideoItems = new List<ThemeItem>();
            List<ThemeItem> lstMusicItems = new List<ThemeItem>();

            // A null theme yields no background or music items; only file and transition items are
            // produced.
            if (theme != null)
            {
                for (int i = 0; i < theme.ThemeItemCount; i++)
                {
                    ThemeItem item = theme.GetThemeItem(i);
                    switch (item.ThemeType)
                    {
                        // Backgrounds positioned at MAINTITLE open the movie, and backgrounds at
                        // any other position are collected as closing backgrounds. Theme types
                        // other than the three in this switch are ignored.
                        case ThemeItem.ThemeTypeEnum.BACKGROUND:
                            if(item.ThemePosition == ThemeItem.ThemePositionEnum.MAINTITLE)
                                lstMainTitleItems.Add(item);
                            else
                                lstSubtitleItems.Add(item);
                            break;
                        case ThemeItem.ThemeTypeEnum.SUBTITLE:
                            lstPictureVideoItems.Add(item);
                            break;
                        case ThemeItem.ThemeTypeEnum.MUSIC:
                            lstMusicItems.Add(item);
                            break;
                    }
                }
            }

            //configure first background theme item
            if (lstMainTitleItems.Count > 0)
            {
                // Only the first main-title background is used, even if the theme defines several.
                ThemeItem background = lstMainTitleItems[0];
                ThemeBackgroundItem bgItem = new ThemeBackgroundItem(background);
                newOutputItems.Add(bgItem.Data);

                // Music is repeated from the first MUSIC item until the background's duration is
                // covered, each copy starting where the previous one ended and the last copy cut
                // short. Example: a 10 s background with 4 s music gives clips at 0–4, 4–8 and
                // 8–10.
                double dTotalDuration = bgItem.Data.Duration;
                double dStartTime = 0;
               
                bool bNoMusicAdded = false;
                while (!bNoMusicAdded && dTotalDuration > 0 && lstMusicItems.Count > 0)
                {
                    ThemeItem musicData = lstMusicItems[0];
                    ThemeMusicItem musicItem = new ThemeMusicItem(musicData);
                    // A music item shorter than 0.00001 ends the loop, since adding it would never
                    // reduce the remaining duration.
                    bNoMusicAdded = musicItem.Data.Duration < 0.00001;
                    if(!bNoMusicAdded) {
                        // Each clip is tied to the background through its UniqueId, and its start
                        // time counts from 0 for that background.
                        musicItem.Data.ReferenceId = bgItem.Data.UniqueId;

                        double dMusicLength = Math.Min(dTotalDuration, musicItem.Data.Duration);
                        musicItem.Data.Duration = dMusicLength;
                        musicItem.Data.StartTime = dStartTime;

                        newOutputItems.Add(musicItem.Data);

                        dStartTime += dMusicLength;
                        dTotalDuration -= dMusicLength;
                    }
                }
            }
            
            //configure pictures
            for (int i = 0; i < m_ConverterPageData.Files.Count; i++)
            {
                //first add a transition item
                if (i == 0 && m_EffectManager.GetTransitionCount() > 0)
                {
                    //first transition a random transition
                    int nRandomIndex = Math.Min(Math.Max(0, rnd.Next(m_EffectManager.GetTransitionCount())), m_EffectManager.GetTransitionCount() - 1);
                    // rnd.Next(n) gives 0..n-1, e.g. 0 to 4 for five transitions, and the clamp
                    // keeps the index within that range.
                    EffectXml xmlEffect = m_EffectManager.GetTransition(nRandomIndex);
                    // Before the first file only, an opening transition of the default length is
                    // added, even if that file later proves unusable.
                    TransitionItem transitionItem = new TransitionItem(GlobalDefines.DefaultTransitionItemLength, xmlEffect);
                    newOutputItems.Add(transitionItem.Data);
                }

                VideoPreviewItem currentItem = m_ConverterPageData.Files[i];
                // The item is initialized before Error, Uri and Duration are read; a file with an
                // error is skipped along with its trailing transition.
                currentItem.EnsureItemInitialized();
                if (currentItem.Error)
                {
                    continue;
                }

                try
                {
                    // Files the main window guesses to be images become picture items; everything
                    // else is treated as video with its stored duration.
                    if (MainWindow.Instance.GuessCanHandleFile(currentItem.Uri, MovieStudio.Interop.Filetypes.Image))
                    {
                        PictureItem item = new PictureItem(currentItem.Uri, currentItem.Duration);
                        newOutputItems.Add(item.Data);
                    }
                    else
                    {
                        MovieStudio.TimelineControls.VideoItem item = new MovieStudio.TimelineControls.VideoItem();
                        item.setVideoUri(currentItem.Uri, currentItem.Duration);
                        newOutputItems.Add(item.Data);
                    }
                }
                catch (Exception ex)
                {
                    // A failure to create one file's item is logged and only that file is dropped,
                    // so the rest of the sequence is still built.
                    log.Exception(ex);
                    continue;
                }
        
                //then add a transition item
                if (i < m_ConverterPageData.Files.Count &&
                    m_EffectManager.GetTransitionCount() > 0)
                {
                    // Each added file is followed by a random transition, so with transitions
                    // available the files end on a transition before the closing background.
                    int nRandomIndex = Math.Min(Math.Max(0, rnd.Next(m_EffectManager.GetTransitionCount())), m_EffectManager.GetTransitionCount() - 1);
                    EffectXml xmlEffect = m_EffectManager.GetTransition(nRandomIndex);
                    TransitionItem transitionItem = new TransitionItem(GlobalDefines.DefaultTransitionItemLength, xmlEffect);
                    newOutputItems.Add(transitionItem.Data);
                }
            }

            //configure second background theme item
            if (lstSubtitleItems.Count > 0)
            {
                // The closing background gets its own music fill, which restarts at 0 and uses the
                // same first MUSIC item as the opening.
                ThemeItem background = lstSubtitleItems[0];
                ThemeBackgroundItem bgItem = new ThemeBackgroundItem(background);
                newOutputItems.Add(bgItem.Data);

                double dTotalDuration = bgItem.Data.Duration;
                double dStartTime = 0;

                bool bNoMusicAdded = false;
                while (!bNoMusicAdded && dTotalDuration > 0 && lstMusicItems.Count > 0)
                {
                    ThemeItem musicData = lstMusicItems[0];
                    ThemeMusicItem musicItem = new ThemeMusicItem(musicData);
                    bNoMusicAdded = (musicItem.Data.Duration < 0.00001);
                    if (!bNoMusicAdded)
                    {
                        musicItem.Data.ReferenceId = bgItem.Data.UniqueId;

                        double dMusicLength = Math.Min(dTotalDuration, musicItem.Data.Duration);
                        musicItem.Data.Duration = dMusicLength;
                        musicItem.Data.StartTime = dStartTime;

                        newOutputItems.Add(musicItem.Data);

                        dTotalDuration -= dMusicLength;
                        dStartTime += dMusicLength;
                    }
                }
            }
            // Preview loading is off only for the ItemDatas assignment, so whatever OutputPageData
            // does on that assignment runs without it.
            m_OutputPageData.DisablePreviewLoading = true;
            m_OutputPageData.ItemDatas = newOutputItems;
            m_OutputPageData.DisablePreviewLoading = false;
        }

        /// <summary>
        /// Stops the preview rotation, stores the selected theme id, and rebuilds the output items
        /// only when moving forward. It dereferences the timer and the list box, so it relies on
        /// the first load and OnEntered having run.
        /// </summary>
        public override void OnLeave(bool nextPage)
        {
            MainWindow.Instance.AutoSaveAllowed = false;

            m_timer.Stop();
            m_timer = null;
            
            ThemeXml theme = m_ThemesMainItemsListBox.SelectedItem;
            if (theme != null)
            {
                // Stored in either direction, so returning to this page restores the selection
                // through OnEntered.
                m_ThemePageData.ThemeTextId = theme.TextID;

                if (nextPage)
                {
                    log.Info("selected theme: "+m_ThemePageData.ThemeTextId);

                    // The build runs under an endless progress indicator, with the selected theme
                    // captured by the lambda.
                    MainWindow.Instance.RunLongOperationWithEndlessProgress(() => {
                        CreateOutputDatas(theme);
                    });
                }
            }           
        }

        public override string WizardTitle
        {
            get { return Lang._("MovieStudio.CreateMovie.SelectTheme.Wizard.Title", "Select Theme"); }
        }
        public override string WizardDescription
        {
            get { return Lang._("MovieStudio.CreateMovie.SelectTheme.Wizard.Description", "Please select the theme."); }
        }

        #endregion

        /// <summary>
        /// Cycles the index over the slots, 0→1→2→0. The notification fires only when the new slot
        /// holds an image; an empty slot leaves bindings on the previous frame.
        /// </summary>
        public void UpdateThemePreviewImageIndex()
        {
            ++m_nCurrentPreviewIndex;
            m_nCurrentPreviewIndex %= m_aThemePreviewImageSourceArray.Length;
            lock (m_aThemePreviewImageSourceArray)
            {
                if (m_aThemePreviewImageSourceArray[m_nCurrentPreviewIndex] != null)
                {
                    firePropertyChanged("ThemePreviewImageSource");
                }
            }
        }

        /// <summary>
        /// The preview worker started most recently, or null once it has completed; the completion
        /// handler compares against it to ignore replaced workers.
        /// </summary>
        AshBackgroundWorker m_PreviewImageWorker = null;
        /// <summary>
        /// Bundles the theme and the first input file into the single argument that RunWorkerAsync
        /// accepts.
        /// </summary>
        struct startParams {
            public ThemeXml theme;
            public VideoPreviewItem video;
        }
        /// <summary>
        /// Restarts preview rendering for a newly selected theme: a running worker is asked to
        /// cancel, the slots are reset to blank frames, and a new worker renders from the first
        /// input file. With no input files or a null theme the blank frames stay and no new worker
        /// starts.
        /// </summary>
        public void UpdateImages(ThemeXml theme)
        {
            if (m_PreviewImageWorker != null && m_PreviewImageWorker.IsBusy)
            {
                m_PreviewImageWorker.CancelAsync();                
            }
            createDummyPreviewImages();

            if (m_ConverterPageData.Files.Count < 1 || theme == null)
                return;

            // The previous worker is not waited for; replacing the field makes its later
            // completion return without touching the new state.
            m_PreviewImageWorker = new AshBackgroundWorker();
            m_PreviewImageWorker.WorkerSupportsCancellation = true;
            m_PreviewImageWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_PreviewImageWorker_RunWorkerCompleted);
            m_PreviewImageWorker.DoWork += new DoWorkEventHandler(m_PreviewImageWorker_DoWork);

            startParams args = new startParams();
            args.theme = theme;
            args.video = m_ConverterPageData.Files[0];
            
            m_PreviewImageWorker.RunWorkerAsync(args);
            firePropertyChanged("WorkerRunning");
        }
        private void getWidthHeight(out double fWidth, out double fHeight)
        {
            // Frames are 600 px wide with height from the aspect setting: 337.5 for 16:9 and 450
            // for 4:3. Callers truncate to int, so 16:9 frames are 600×337.
            fWidth = 600;
            if (MainWindow.Instance.Settings.Is169)
                fHeight = fWidth * (9.0/16.0);
            else
                fHeight = fWidth * (3.0/4.0);
        }

        /// <summary>
        /// Runs off the UI thread and checks for cancellation between the costly steps. The theme
        /// must contain a main-title background, a SUBTITLE item and a second background. If
        /// any is missing, the indexing below throws, the exception is logged, no result is
        /// produced and the blank frames stay.
        /// </summary>
        void m_PreviewImageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;

            startParams args = (startParams)e.Argument;
            ThemeXml theme = args.theme;
            VideoPreviewItem video = args.video;

            // datas collects the items in timeline order, and starttimes holds one sample time per
            // preview frame, each at the middle of its segment.
            var datas = new List<MovieStudio.Interop.ItemData.ItemData>();
            var starttimes = new List<double>();

            //prepare data
            //-background and text
            //-picture
            try
            {

                // An input file that fails to initialize ends the work with no result.
                video.EnsureItemInitialized();
                if (video.Error)
                    return;

                MovieStudio.Interop.ItemData.ItemData pictureData = null;
                // Picture or video data is built the same way as in CreateOutputDatas, but
                // directly as item data without timeline controls.
                if (MainWindow.Instance.GuessCanHandleFile(video.Uri, MovieStudio.Interop.Filetypes.Image))
                {
                    var data = new MovieStudio.Interop.ItemData.PictureItemData();
                    data.URI = video.Uri;
                    data.Duration = video.Duration;
                    pictureData = data;
                }
                else
                {
                    var data = new MovieStudio.Interop.ItemData.VideoItemData();
                    data.Init(video.Uri, video.Duration);
                    pictureData = data;
                }

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                //prepare background data
                List<ThemeItem> mainBackgroundItems = new List<ThemeItem>();
                List<ThemeItem> subBackgroundItems = new List<ThemeItem>();
                List<ThemeItem> subtitleItems = new List<ThemeItem>();
                List<ThemeItem> musicItems = new List<ThemeItem>();

                for (int i = 0; i < theme.ThemeItemCount; i++)
                {
                    ThemeItem xitem = theme.GetThemeItem(i);
                    switch (xitem.ThemeType)
                    {
                        case MovieStudio.Interop.ThemeXml.ThemeItem.ThemeTypeEnum.BACKGROUND:
                            if(xitem.ThemePosition == ThemeItem.ThemePositionEnum.MAINTITLE)
                                mainBackgroundItems.Add(xitem);
                            else
                                subBackgroundItems.Add(xitem);
                            break;
                        case MovieStudio.Interop.ThemeXml.ThemeItem.ThemeTypeEnum.SUBTITLE:
                            subtitleItems.Add(xitem);
                            break;
                        case MovieStudio.Interop.ThemeXml.ThemeItem.ThemeTypeEnum.MUSIC:
                            musicItems.Add(xitem);
                            break;
                    }
                }

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                //prepare background data
                MovieStudio.Interop.ItemData.ThemeItemDataBackground backgroundData = ItemDataFactory.CreateThemeItemDataBackgroundFromTheme(mainBackgroundItems[0]);
                MovieStudio.Interop.ItemData.ThemeItemDataBackgroundWithText backgroundTextData = backgroundData as MovieStudio.Interop.ItemData.ThemeItemDataBackgroundWithText;
            
                // A background type that carries text gets background text 0 here; the closing
                // background gets text 1 below.
                if(backgroundTextData != null)
                    backgroundTextData.Text = MovieStudio.Interop.Moviestudio.Instance.getBackgroundText(0);
            
                datas.Add(backgroundData);
                // Frame 0 samples the middle of the opening background, e.g. 4 into an 8-long
                // background.
                starttimes.Add(backgroundData.Duration / 2);

                //append data
                datas.Add(pictureData);

                //prepare subtitle text data 
                MovieStudio.Interop.ItemData.ThemeItemDataSubtitle subTitleData = ItemDataFactory.CreateThemeItemDataSubtitleFromTheme(subtitleItems[0]);
                MovieStudio.Interop.ItemData.ThemeItemDataSubtitleWithText subTitleTextData = subTitleData as MovieStudio.Interop.ItemData.ThemeItemDataSubtitleWithText;
                if (subTitleTextData != null)
                    subTitleTextData.Text = Codeman.ApplicationName;

                // The subtitle spans the whole picture and is tied to it by UniqueId.
                subTitleData.Duration = pictureData.Duration;
                subTitleData.ReferenceId = pictureData.UniqueId;
                datas.Add(subTitleData);
                // Frame 1 samples the middle of the picture after the background: with an 8-long
                // background and a 5-long picture, 8 + 2.5 = 10.5.
                starttimes.Add(backgroundData.Duration + pictureData.Duration / 2);


                //prepare background data
                MovieStudio.Interop.ItemData.ThemeItemDataBackground subBackgroundData = ItemDataFactory.CreateThemeItemDataBackgroundFromTheme(subBackgroundItems[0]);
                backgroundTextData = subBackgroundData as MovieStudio.Interop.ItemData.ThemeItemDataBackgroundWithText;
            
                if (backgroundTextData != null)
                    backgroundTextData.Text = MovieStudio.Interop.Moviestudio.Instance.getBackgroundText(1);
            
                datas.Add(subBackgroundData);
                // Frame 2 samples the middle of the closing background: with a 6-long closing
                // background after the 8 and 5 above, 8 + 5 + 3 = 16.
                starttimes.Add(backgroundData.Duration + pictureData.Duration + subBackgroundData.Duration / 2);

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }


                //preview background
                //unlike from vegas when creating preview image of the very first frame, there is sometime no background visible
                //an old background ist displayed. therefore we resort the data befor giving them to the preview generator
                OverlayItemOrganizer organizer = new OverlayItemOrganizer();
                List<Vector> uniquesPositions = null;
                List<double> uniqueZIndexes = null;
                List<bool> isOverlay = null;
                organizer.Organize(datas, out uniquesPositions, out uniqueZIndexes, out isOverlay);
                //end preview background


                ImageSource[] aResults = new ImageSource[3];
                for (int i = 0; i < aResults.Length; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    double w, h;
                    getWidthHeight(out w, out h);

                    using (VideoPicture pic = StillPreview.CreatePicture(datas.ToArray(), starttimes[i], w, h))
                    {
                        if (pic != null)
                        {
                            aResults[i] = pic.CreateBitmapSource();
                        }
                        else
                        {
                            // A null picture becomes an empty frozen BitmapImage, so every slot in
                            // the result is non-null.
                            aResults[i] = new BitmapImage();
                            aResults[i].Freeze();
                        }
                    } //dispose is called implicit as VideoPicture implements the IDisposable interface
                }

                e.Result = aResults; //should already be frozen
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            // A cancellation that arrives during or after an exception still marks the run as
            // cancelled, so the completion handler keeps the blank frames.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// True from the moment UpdateImages starts a worker until that worker's completion clears
        /// the field.
        /// </summary>
        public bool WorkerRunning
        {
            get
            {
                return m_PreviewImageWorker != null;
            }
        }

        void m_PreviewImageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker replaced by a newer selection neither delivers its frames nor clears the
            // newer worker.
            if (sender != m_PreviewImageWorker)
            {
                return;
            }
            if (!e.Cancelled && e.Result != null)
            {
                // The worker's array replaces the blank one as a whole, and the current index
                // keeps pointing into the new array.
                m_aThemePreviewImageSourceArray = (ImageSource[])e.Result;
                firePropertyChanged("ThemePreviewImageSource");
            }
            m_PreviewImageWorker = null;
            firePropertyChanged("WorkerRunning");
        }

        /// <summary>
        /// Fills every slot with a blank frame of the preview size, like createDummyPreviewImages,
        /// but raises no change notification.
        /// </summary>
        private void createThemePreviewImages()
        {
            double w, h;
            getWidthHeight(out w, out h);
            byte[] aData = new byte[(int)w * (int)h * 4];
            for (int i = 0; i < m_aThemePreviewImageSourceArray.Length; i++)
            {
                BitmapSource bitmap = BitmapSource.Create((int)w, (int)h, 96, 96, System.Windows.Media.PixelFormats.Bgra32, System.Windows.Media.Imaging.BitmapPalettes.WebPaletteTransparent, aData, (int)w * 4);
                if (bitmap.CanFreeze)
                    bitmap.Freeze();
                m_aThemePreviewImageSourceArray[i] = bitmap;
            }
        }

        /// <summary>
        /// Index of the frame currently exposed by ThemePreviewImageSource, kept in 0..2 by
        /// UpdateThemePreviewImageIndex.
        /// </summary>
        int m_nCurrentPreviewIndex;
        /// <summary>
        /// Three preview slots; the blank-frame helpers write into this array in place, while
        /// worker completion replaces the whole array.
        /// </summary>
        ImageSource[] m_aThemePreviewImageSourceArray = new ImageSource[3];
        public ImageSource ThemePreviewImageSource
        {
            get
            {
                // Returns the current slot, or null when the array is missing or the index is
                // outside it.
                if (m_aThemePreviewImageSourceArray != null &&
                    m_nCurrentPreviewIndex < m_aThemePreviewImageSourceArray.Length)
                    return m_aThemePreviewImageSourceArray[m_nCurrentPreviewIndex];
                else
                    return null;
            }
            set
            {
                ////not really supported
            }
        }

        /// <summary>
        /// Resets all three slots to blank frames and notifies bindings; this runs on the first
        /// load and before each new render.
        /// </summary>
        private void createDummyPreviewImages() {
            double w, h;
            getWidthHeight(out w, out h);
            // A zeroed Bgra32 buffer is fully transparent; the stride is width × 4 bytes, e.g. 600
            // × 4 = 2400.
            byte[] aData = new byte[(int)w * (int)h * 4];
            for (int i = 0; i < m_aThemePreviewImageSourceArray.Length; i++)
            {
                BitmapSource bitmap = BitmapSource.Create((int)w, (int)h, 96, 96, System.Windows.Media.PixelFormats.Bgra32, System.Windows.Media.Imaging.BitmapPalettes.WebPaletteTransparent, aData, (int)w * 4);
                // Freezing makes the bitmap immutable and readable from any thread.
                if (bitmap.CanFreeze)
                    bitmap.Freeze();
                m_aThemePreviewImageSourceArray[i] = bitmap;
            }
            firePropertyChanged("ThemePreviewImageSource");
        }

        #region handle click on themes
        private void m_ThemesMainItemsListBox_OnItemSelected(ThemeXml theme)
        {
            // Each theme selection restarts preview rendering for that theme.
            UpdateImages(theme);
        }

        #endregion


        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void firePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }   
    }
}
