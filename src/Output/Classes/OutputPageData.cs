/*
 * Holds the state of the output page: the timeline items, the chosen media format, profile and
 * quality, the target file name, and a rotating set of preview stills. Choosing a format rebuilds
 * the profile list and selects its first profile. Setting the profile, quality or items runs
 * updateQualitySettings, which turns the quality percentage into an estimated size through
 * BitrateCalculator. Preview stills come from one background worker at a time, built either from
 * the timeline or from up to ten files, and placeholders fill the slots until that worker
 * completes. Aspect and frame rate are read live from MainWindow settings, so MainWindow.Instance
 * must exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Profile;
using MovieStudio.Interop.Video;
using MovieStudio.Adav.classes;
using MovieStudio.Classes;
using MovieStudio.Interop.StillPreview;
using Peru;
using Filetypes = MovieStudio.Interop.Filetypes;

namespace MovieStudio.Output.Classes
{
    #region --- OutputPageData -------------

    public class OutputPageData : INotifyPropertyChanged
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When true, both preview loaders return at once and leave the current images, names and
        /// sizes untouched.
        /// </summary>
        public bool DisablePreviewLoading { get; set; }

        /// <summary>
        /// Quality starts at 50 percent, and the preview arrays start with four slots each. With
        /// bDisplayBurningOutputs false, Blu-ray and DVD formats are left out of MediaFormatList.
        /// </summary>
        public OutputPageData(List<ItemData> itemDatas, bool bDisplayBurningOutputs = true)
        {
            m_aItemDatas = itemDatas;
            m_fSelectedQuality = 50;

            m_aQualityPreviewImageSourceArray = new ImageSource[4];
            m_aQualityPreviewFilename = new string[4];
            m_aQualityPreviewFileSizeMB = new double[4];
            m_aQualityPreviewDurations = new double[4];

            DisablePreviewLoading = false;

            m_sFilename = Lang._("MovieStudio.OutputPageData.DefaultFilename", "My movie");

            var mediaFormatList = new ObservableCollection<MediaFormat>();
            // Application.Current must be the App type here, because its ProfileUri supplies the
            // format list.
            var mediaformats = new MediaFormats(((App) Application.Current).ProfileUri);
            foreach (MediaFormat mediaformat in mediaformats)
            {
                if (mediaformat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.Bluray ||
                    mediaformat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.DVD)
                {
                    if(bDisplayBurningOutputs)
                        mediaFormatList.Add(mediaformat);
                }
                else
                {
                    mediaFormatList.Add(mediaformat);
                }
            }
            MediaFormatList = mediaFormatList;
            // The placeholder size depends on Is169, so MainWindow settings are already read
            // during construction.
            createDummyQualityPreviewImages();
            calculateDuration();
        }

        #region --- Quality Preview -------------

        private void createDummyQualityPreviewImages()
        {
            double fWidth, fHeight;
            getWidthHeight(out fWidth, out fHeight);
            // The buffer is all zero bytes, so every Bgra32 pixel has alpha 0 and the placeholders
            // are fully transparent. For example, with 16:9 the size is 600 by 337.5, truncated to
            // 337, giving 600*337*4 = 808,800 bytes.
            var aData = new byte[ (int) fWidth * (int) fHeight * 4];

            // The timeline load clears the image array, so this rebuilds all four arrays with four
            // slots.
            if (m_aQualityPreviewImageSourceArray == null)
            {
                m_aQualityPreviewImageSourceArray = new ImageSource[4];
                m_aQualityPreviewFilename = new string[4];
                m_aQualityPreviewFileSizeMB = new double[4];
                m_aQualityPreviewDurations = new double[4];
            }

            for (int i = 0; i < m_aQualityPreviewImageSourceArray.Length; i++)
            {
                // The stride is 4 bytes per Bgra32 pixel, so a 600-pixel row takes 2400 bytes. One
                // buffer is reused for every slot.
                var image = BitmapSource.Create((int) fWidth, (int) fHeight, 96, 96,
                                                     PixelFormats.Bgra32,
                                                     BitmapPalettes.WebPaletteTransparent,
                                                     aData,
                                                     (int) fWidth*4);
                // Frozen bitmaps can be read from any thread, which keeps them usable once the
                // worker and the UI share the array.
                if (image.CanFreeze)
                    image.Freeze();
                m_aQualityPreviewImageSourceArray[i] = image;
            }
            
        }

        /// <summary>
        /// The movie length is the latest end time over all items, not the sum of their durations.
        /// For example, items at 0+10 s and 5+20 s give 25 s. An empty list gives 0.
        /// </summary>
        private void calculateDuration()
        {
            m_fDuration = 0;
            foreach (var itemData in m_aItemDatas)
            {
                m_fDuration = Math.Max( m_fDuration, ( itemData.StartTime + itemData.Duration ));
            }
            // ausgabe aktualisieren
            firePropertyChanged("Duration");
        }

        private void firePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This needs a selected profile. For Blu-ray and DVD formats it returns before doing
        /// anything, so EstimatedFileSizeMB and CalculatedQuality keep their earlier values.
        /// </summary>
        private void updateQualitySettings()
        {
            if (m_selectedMediaFormatProfile == null)
                return;

            if (m_selectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.Bluray ||
                m_selectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.DVD)
            {
                return;
            }
            

            // The aspect table is chosen from the live Is169 setting, so changing that setting
            // alters the estimate the next time this runs.
            VideoAspect aspect;
            if (Is169)
                aspect = m_selectedMediaFormatProfile.Video.Aspect169;
            else
                aspect = m_selectedMediaFormatProfile.Video.Aspect43;

            var bitrateCalculator = new BitrateCalculator(aspect, m_selectedMediaFormatProfile.Audio,
                                                          m_fDuration,
                                                          FrameRateNum, FrameRateDen);

            // The size is interpolated linearly by the quality percentage. For example, MinSize
            // 100, MaxSize 500 and quality 50 give 100 + 400*0.5 = 300.
            double fSize = bitrateCalculator.MinSize + (bitrateCalculator.MaxSize - bitrateCalculator.MinSize) *
                           (m_fSelectedQuality)/100.0;
            var result = bitrateCalculator.GetResultForSize(fSize, aspect, m_selectedMediaFormatProfile.Audio);
            
            // Adding 0.5 before truncating rounds a non-negative size to the nearest whole MB, so
            // 299.6 becomes 300.
            EstimatedFileSizeMB = (int)(0.5 + fSize);
            CalculatedQuality = result.Quality*100;

            // calculate quality-preview-file-sizes and durations
            for (int i = 0; i < m_aQualityPreviewDurations.Length; i++)
            {
                // Only slots with a known duration get a size. Durations are filled in only by the
                // file-array worker, so timeline stills keep a size of 0.
                if (Math.Abs(m_aQualityPreviewDurations[i]) > 0.001)
                {
                    var calculator = new BitrateCalculator(aspect, m_selectedMediaFormatProfile.Audio,
                                                          m_aQualityPreviewDurations[i],
                                                          FrameRateNum, FrameRateDen);

                    // This uses the same quality interpolation as the whole movie, applied to the
                    // duration of this one clip.
                    double fsize = calculator.MinSize + (calculator.MaxSize - calculator.MinSize) *
                                   (m_fSelectedQuality)/100.0;
                    calculator.GetResultForSize(fsize, aspect, m_selectedMediaFormatProfile.Audio);
                    m_aQualityPreviewFileSizeMB[i] = (int) (0.5 + fsize);
                }
            }
            
        }

        private int m_nCurrentQualityIndex;
        /// <summary>
        /// Advances the shown preview slot cyclically and returns the slot count. For example, with
        /// 4 slots, index 3 moves to 0.
        /// </summary>
        public int UpdateQualityImageIndex()
        {
            m_nCurrentQualityIndex++;
            m_nCurrentQualityIndex %= m_aQualityPreviewImageSourceArray.Length;

            // Change notifications are raised only for a filled slot. A file that failed to load
            // leaves null, and that step stays silent.
            lock (m_aQualityPreviewImageSourceArray)
            {
                if (m_aQualityPreviewImageSourceArray[m_nCurrentQualityIndex] != null)
                {
                    firePropertyChanged("QualityPreviewImageSource");
                    firePropertyChanged("SelectedQualityFilename");
                    firePropertyChanged("SelectedQualityEstimatedFileSizeMB");
                }
            }
            return m_aQualityPreviewImageSourceArray.Length;
        }

        /// <summary>
        /// True from the start of a load until the current worker's completion clears the
        /// reference. This holds even when the run was cancelled.
        /// </summary>
        public bool WorkerRunning
        {
            get { return m_qualityPreviewImageWorker != null; }
        }

        /// <summary>
        /// Builds the stills from the timeline. A busy worker is asked to cancel, and a new worker
        /// is created every time. Because of this, the sender check in the completion handler can
        /// ignore the old run.
        /// </summary>
        public void LoadQualityImageSourceImages()
        {
            if (DisablePreviewLoading)
                return;

            if (m_qualityPreviewImageWorker != null)
                if (m_qualityPreviewImageWorker.IsBusy)
                {
                    m_qualityPreviewImageWorker.CancelAsync();
                }
            // Placeholders are reset first, so stills from the old timeline never sit beside the
            // new ones. Clearing the array makes them four fresh slots, without names, sizes or
            // durations left from a file load.
            m_aQualityPreviewImageSourceArray = null;
            createDummyQualityPreviewImages();
            m_qualityPreviewImageWorker = new AshBackgroundWorker();
            m_qualityPreviewImageWorker.WorkerSupportsCancellation = true;
            m_qualityPreviewImageWorker.RunWorkerCompleted +=
                m_qualityPreviewImageWorker_RunWorkerCompleted;
            m_qualityPreviewImageWorker.DoWork += m_qualityPreviewImageWorker_DoWork;
            // The argument is the slot count, which is four after createDummyQualityPreviewImages
            // has rebuilt the arrays.
            m_qualityPreviewImageWorker.RunWorkerAsync(m_aQualityPreviewImageSourceArray.Length);
            firePropertyChanged("WorkerRunning");

        }

        /// <summary>
        /// Builds the stills from at most ten files. For example, 12 files give 10 slots. Filenames
        /// are stored at once, so SelectedQualityFilename works before any still has loaded.
        /// </summary>
        public void LoadQualityImageSourceImagesFromFiles(Peru.Uri[] aFiles)
        {
            if (DisablePreviewLoading)
                return;

            if (m_qualityPreviewImageWorker != null)
            if (m_qualityPreviewImageWorker.IsBusy)
            {
                m_qualityPreviewImageWorker.CancelAsync();
            }

            
            // make sure, code doesnt access null-pointer later with foreach()
            int nCount = Math.Min(10, aFiles.Length);
            m_aQualityPreviewImageSourceArray = new ImageSource[nCount];
            m_aQualityPreviewFilename = new string[nCount];
            m_aQualityPreviewFileSizeMB = new double[nCount];
            m_aQualityPreviewDurations = new double[nCount];
            for (int i = 0; i < nCount; i++)
                m_aQualityPreviewFilename[i] = aFiles[i].Filename;

            // The arrays are non-null here, so this only fills the nCount slots with placeholders
            // and keeps the stored filenames.
            createDummyQualityPreviewImages();
            m_qualityPreviewImageWorker = new AshBackgroundWorker();
            m_qualityPreviewImageWorker.WorkerSupportsCancellation = true;
            m_qualityPreviewImageWorker.RunWorkerCompleted +=
                m_qualityPreviewImageWorker_RunWorkerCompleted;
            m_qualityPreviewImageWorker.DoWork += m_qualityPreviewImageWorker_DoWork_FileArray;
            // Only the first nCount Uris are passed, so the worker's result array matches the slot
            // arrays in length.
            var param = new Peru.Uri[nCount];
            for (int i = 0; i < param.Length; i++)
                param[i] = aFiles[i];
            m_qualityPreviewImageWorker.RunWorkerAsync(param);
            firePropertyChanged("WorkerRunning");

        }

        /// <summary>
        /// For example, 16:9 gives 600 by 337.5 and 4:3 gives 600 by 450. Callers truncate the
        /// height to an int.
        /// </summary>
        private void getWidthHeight(out double fWidth, out double fHeight)
        {
            // width is fixed to 600 pixels
            fWidth = 600;
            if (Is169)
                fHeight = fWidth*9/16; // = *0.5625
            else
                fHeight = fWidth*3/4; // = *0.75
        }

        /// <summary>
        /// Runs on the worker thread. It produces one still per file, in the same order as the
        /// filenames array.
        /// </summary>
        private void m_qualityPreviewImageWorker_DoWork_FileArray(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;

            var aFiles = (Peru.Uri[])e.Argument;
            // Held here, so a newer load that replaces the array does not receive these durations.
            var aDurations = m_aQualityPreviewDurations;

            var result = new ImageSource[aFiles.Length];

            // nOutfile advances for every file, even when the file is skipped or fails. This keeps
            // each result, duration and filename in the same slot.
            int nOutfile = 0;
            foreach (var file in aFiles)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                try
                {
                    if (MainWindow.Instance.GuessCanHandleFile(file, Filetypes.Video))
                    {
                        var videosource = new VideoSource(file);
                        try
                        {
                            if (!videosource.IsOpened) videosource.Open();
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                videosource.Close();
                                break;
                            }
                            // The still is taken from the middle of the video. For example, a 60 s
                            // clip is read at 30 s.
                            videosource.SkipToTime(videosource.Duration/2);
                            // The duration is stored so that updateQualitySettings can give this
                            // slot its own size estimate when the worker completes.
                            aDurations[nOutfile] = videosource.Duration;
                            using (var videopicture = videosource.getNextPicture(true))
                            {
                                if (videopicture != null)
                                {
                                    result[nOutfile] = videopicture.CreateBitmapSource();
                                    if(result[nOutfile].CanFreeze)
                                        result[nOutfile].Freeze();
                                }
                            }
                            videosource.Close();
                        }
                        finally
                        {
                            if (videosource != null) videosource.Dispose();
                        }
                    }
                    else if(MainWindow.Instance.GuessCanHandleFile( file, Filetypes.Image ))
                    {
                        result[nOutfile] = utils.LoadImageWithFreeImage(file);
                        if(result[nOutfile].CanFreeze)
                            result[nOutfile].Freeze();
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
                nOutfile++;
            }

            // After a cancel-and-break this result is still set, but the completion handler
            // discards it because Cancelled is true.
            e.Result = result;
        }

        /// <summary>
        /// Runs on the worker thread. It recomputes the movie length from m_aItemDatas instead of
        /// reading m_fDuration, then renders count stills at evenly spaced times.
        /// </summary>
        private void m_qualityPreviewImageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker) sender;

            var count = (int)e.Argument;

            try
            {
                double fDuration = 0;
                foreach (var itemData in m_aItemDatas)
                {
                    fDuration = Math.Max(fDuration, (itemData.StartTime + itemData.Duration));
                }

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // create number of images
                var aNewImages = new ImageSource[count];

                // generate preview images
                double fOffsetStep = fDuration/aNewImages.Length;
                for (int i = 0; i < aNewImages.Length; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    double fOffset = fOffsetStep*i;

                    double fWidth, fHeight;
                    getWidthHeight(out fWidth, out fHeight);

                    // StillPreview renders the whole timeline at fOffset in the placeholder size
                    // for the current aspect.
                    using (VideoPicture picture =
                        StillPreview.CreatePicture(m_aItemDatas.ToArray(),
                                                   fOffset,
                                                   fWidth,
                                                   fHeight))
                    {
                        if (picture != null)
                        {
                            // Frozen, like the file stills, so the UI thread can use it.
                            aNewImages[i] = picture.CreateBitmapSource();
                            if (aNewImages[i].CanFreeze)
                                aNewImages[i].Freeze();
                        }
                        else
                        {
                            // A missing picture becomes an empty, frozen BitmapImage, so the slot
                            // is still non-null and UpdateQualityImageIndex still raises
                            // notifications for it.
                            aNewImages[i] = new BitmapImage();
                            aNewImages[i].Freeze();
                        }
                    }
                }

                e.Result = aNewImages;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            // If the operation was canceled by the user, 
            // set the DoWorkEventArgs.Cancel property to true.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Completion runs on the thread that started the worker. A cancelled run, or one that
        /// returned no result, keeps the placeholders; any other run replaces the array, then
        /// sizes are recomputed because durations may have changed.
        /// </summary>
        private void m_qualityPreviewImageWorker_RunWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker replaced by a newer load leaves the arrays and the reference to the newer
            // one alone.
            if (sender != m_qualityPreviewImageWorker)
                return;
            if (!e.Cancelled && e.Result != null)
            {
                m_aQualityPreviewImageSourceArray = (ImageSource[]) e.Result;
                updateQualitySettings();
                firePropertyChanged("QualityPreviewImageSource");
                firePropertyChanged("SelectedQualityFilename");
                firePropertyChanged("SelectedQualityEstimatedFileSizeMB");
            }
            // Cleared even after a cancellation, so WorkerRunning is false once the current worker
            // has completed.
            m_qualityPreviewImageWorker = null;
            firePropertyChanged("WorkerRunning");
        }

        /// <summary>
        /// Each of these getters checks the index against the current array length, because a new
        /// load can replace the arrays with shorter ones. Outside the range they return 0, an empty
        /// string or null.
        /// </summary>
        public double SelectedQualityEstimatedFileSizeMB
        {
            get
            {
                return (m_aQualityPreviewFileSizeMB != null &&
                   m_nCurrentQualityIndex < m_aQualityPreviewFileSizeMB.Length)
                   ? m_aQualityPreviewFileSizeMB[m_nCurrentQualityIndex] : 0;
            }
        }
        public string SelectedQualityFilename
        {
            get
            {
                return (m_aQualityPreviewFilename != null &&
                   m_nCurrentQualityIndex < m_aQualityPreviewFilename.Length)
                   ? m_aQualityPreviewFilename[m_nCurrentQualityIndex] : String.Empty;
            }
        }

        public ImageSource QualityPreviewImageSource
        {
            get
            {
                return (m_aQualityPreviewImageSourceArray != null && 
                    m_nCurrentQualityIndex < m_aQualityPreviewImageSourceArray.Length) 
                    ? m_aQualityPreviewImageSourceArray[m_nCurrentQualityIndex] : null;
            }
            // Assigned values are ignored; the image only changes through the slot index and the
            // worker result.
            set
            {
            }
        }
        #endregion

        /// <summary>
        /// Uses the same linear size formula as updateQualitySettings, with all inputs passed in,
        /// and returns the calculator's result for that size. It has no early return for disc
        /// formats and needs SelectedMediaFormatProfile to be set.
        /// </summary>
        public BitrateCalculatorResult GetBitrateCalculatorResult(bool bIs169, int nFrameRateNum, int nFrameRateDen,
            double fDuration, double fSelectedQuality)
        {
            VideoAspect aspect;
            if (bIs169)
                aspect = m_selectedMediaFormatProfile.Video.Aspect169;
            else
                aspect = m_selectedMediaFormatProfile.Video.Aspect43;

            var bitrateCalculator = new BitrateCalculator(
                aspect,
                m_selectedMediaFormatProfile.Audio,
                fDuration,
                nFrameRateNum, nFrameRateDen);

            double size = bitrateCalculator.MinSize +
                                   (bitrateCalculator.MaxSize - bitrateCalculator.MinSize)*
                                   fSelectedQuality/100.0;
            var result = bitrateCalculator.GetResultForSize(
                size,
                aspect,
                m_selectedMediaFormatProfile.Audio);
            return result;
        }

        /// <summary>
        /// Uses the live aspect and frame-rate settings together with the current duration and
        /// quality.
        /// </summary>
        public BitrateCalculatorResult GetBitrateCalculatorResult()
        {
            return GetBitrateCalculatorResult(Is169, FrameRateNum, FrameRateDen, m_fDuration, m_fSelectedQuality);
        }

        public bool ErrorDuringEncode
        {
            set
            {
                m_bErrorDuringEncode = value;
                firePropertyChanged("ErrorDuringEncode");
            }
            get { return m_bErrorDuringEncode; }
        }

        /// <summary>
        /// These are read from MainWindow settings on every access, so nothing is cached in this
        /// object.
        /// </summary>
        public bool Is169 { get { return MainWindow.Instance.Settings.Is169; } }
        public int FrameRateNum { get { return MainWindow.Instance.Settings.FrameRateNum; } }
        public int FrameRateDen {get{return MainWindow.Instance.Settings.FrameRateDen;}}

        /// <summary>
        /// The duration is recalculated before the preview load and the quality update, so the new
        /// estimate uses the new movie length.
        /// </summary>
        public List<ItemData> ItemDatas
        {
            set
            {
                m_aItemDatas = value;
                calculateDuration();
                firePropertyChanged("ItemDatas");
                LoadQualityImageSourceImages();
                updateQualitySettings();
            }
            get { return m_aItemDatas; }
        }

        public ObservableCollection<Profile> MediaFormatProfileList
        {
            set
            {
                m_mediaFormatProfileList = value;
                firePropertyChanged("MediaFormatProfileList");
            }
            get
            {
                return m_mediaFormatProfileList;
            }
        }

        public ObservableCollection<MediaFormat> MediaFormatList
        {
            set
            {
                m_mediaFormatList = value;
                firePropertyChanged("MediaFormatList");
            }
            get
            {
                return m_mediaFormatList;
            }
        }

	    /// <summary>
	    /// Setting the profile recalculates the size estimate and quality right away.
	    /// </summary>
	    public Profile SelectedMediaFormatProfile
	    {
		    get { return m_selectedMediaFormatProfile; }
		    set 
            { 
                m_selectedMediaFormatProfile = value;
                firePropertyChanged("SelectedMediaFormatProfile");
                updateQualitySettings();
            }
	    }

        /// <summary>
        /// A null aspect counts as valid. Otherwise at least one quality must fit within 150
        /// percent of the maximum video size. For example, a limit of 1280x720 allows up to
        /// 1920x1080.
        /// </summary>
        private bool isValidSize(VideoAspect aspect)
        {
            if (aspect == null)
                return true;
            int nWidth = MainWindow.Instance.Settings.MaxVideoWidth;
            int nHeight = MainWindow.Instance.Settings.MaxVideoHeight;
            
            long nWidthMax = (nWidth * 150L)/100;
            long nHeightMax = (nHeight * 150L) / 100;

            foreach (VideoQuality quality in aspect)
            {
                if (quality.Width <= nWidthMax && quality.Height <= nHeightMax)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the profile list for the new format and sets each profile's IsEnabled from the
        /// size limits. It then selects the format's first profile, which also reruns
        /// updateQualitySettings. A null format leaves an empty profile list.
        /// </summary>
        public MediaFormat SelectedMediaFormat
        {
            get { return m_selectedMediaFormat; }
            set 
            { 
                m_selectedMediaFormat = value;
                firePropertyChanged("SelectedMediaFormat");

                // update list of profiles
                var profiles = new ObservableCollection<Profile>();
                if (m_selectedMediaFormat != null)
                {
                    bool bHaveEnabled = false;
                    foreach (var profile in m_selectedMediaFormat)
                    {
                        profiles.Add(profile);


                        profile.IsEnabled = true;
                        // apple mp4 files have zoom, no size restrictions
                        if (!m_selectedMediaFormat.TextId.Equals("moviestudio.profile.format.mp4.apple"))
                        if (profile.Video != null)
                        {
                            if (MainWindow.Instance.Settings.Is169)
                                profile.IsEnabled = isValidSize(profile.Video.Aspect169);
                            else
                                profile.IsEnabled = isValidSize(profile.Video.Aspect43);
                        }

                        if(profile.IsEnabled)
                            bHaveEnabled = true;
                    }
                    if (!bHaveEnabled && profiles.Count > 0)
                    {
                        // always let at least the last on be enabled
                        profiles[profiles.Count - 1].IsEnabled = true;
                    }
                }
                MediaFormatProfileList = profiles;
                if (m_selectedMediaFormat != null && m_selectedMediaFormat.ProfileCount > 0)
                {
                    SelectedMediaFormatProfile = m_selectedMediaFormat.GetProfile(0);
                }
            }
        }

	    /// <summary>
	    /// A percentage from which updateQualitySettings interpolates between the minimum and
	    /// maximum sizes. Each set recalculates first, then raises the notifications.
	    /// </summary>
	    public double SelectedQuality
	    {
		    get 
            { 
                return m_fSelectedQuality; 
            }
		    set 
            { 
                m_fSelectedQuality = value;
                updateQualitySettings();

                // ausgabe aktualisieren
                firePropertyChanged("SelectedQuality");
                firePropertyChanged("SelectedQualityEstimatedFileSizeMB");
            }
	    }

        /// <summary>
        /// Set only by updateQualitySettings, as the calculator's quality times 100. The two color
        /// properties are notified because both are derived from it.
        /// </summary>
        public double CalculatedQuality
        {
            get { return m_fCalculatedQuality; }
            private set
            {
                m_fCalculatedQuality = value;
                // ausgabe aktualisieren
                firePropertyChanged("CalculatedQuality");
                firePropertyChanged("LowQualityColor");
                firePropertyChanged("HighQualityColor");
            }
        }

        /// <summary>
        /// The t here reduces to CalculatedQuality/100. For example, 50 gives a colour halfway
        /// between OrangeRed and GreenYellow.
        /// </summary>
        public Color LowQualityColor
        {
            get
            {
                var orangered = Colors.OrangeRed;
                var greenyellow = Colors.GreenYellow;
                
                double t = CalculatedQuality / 200 / .5;
                double t2 = 1 - t;
                return Color.FromRgb(
                    (byte)(orangered.R * t2 + greenyellow.R * t ),
                    (byte)(orangered.G * t2 + greenyellow.G * t ),
                    (byte)(orangered.B * t2 + greenyellow.B * t )
                );
            }
        }

        /// <summary>
        /// This blends linearly from Orange at 0 to Green at 100. For example, 25 gives three
        /// quarters Orange and one quarter Green.
        /// </summary>
        public Color HighQualityColor
        {
            get
            {
                var orange = Colors.Orange;
                var green = Colors.Green;

                double t = CalculatedQuality / 100;
                double t2 = 1 - t;
                return Color.FromRgb(
                    (byte)(orange.R * t2 + green.R * t),
                    (byte)(orange.G * t2 + green.G * t),
                    (byte)(orange.B * t2 + green.B * t)
                );
            }
        }

        /// <summary>
        /// Set only by updateQualitySettings, as the rounded size estimate for the whole movie.
        /// </summary>
        public int EstimatedFileSizeMB
        {
            get { return m_nEstimatedSizeMB; }
            private set
            {
                m_nEstimatedSizeMB = value;
                firePropertyChanged("EstimatedFileSizeMB");
            }
        }

        public string Filename
        {
            set
            {
                m_sFilename = value;
                firePropertyChanged("Filename");
            }
            get { return m_sFilename; }
        }

        public Peru.Uri TargetDirectoryURI
        {
            set
            {
                m_targetDirectoryURI = value;
                firePropertyChanged("TargetDirectoryURI");
            }
            get
            {
                return m_targetDirectoryURI;
            }
        }
        /// <summary>
        /// Combines TargetDirectoryURI with a name built by utils.GetFilename from Filename and the
        /// selected profile's extension. Both the directory and the profile must be set before this
        /// is called.
        /// </summary>
        internal Peru.Uri GetTargetFileURI()
        {
            return new Peru.Uri(TargetDirectoryURI,
                           new Peru.Uri(utils.GetFilename(Filename, SelectedMediaFormatProfile.Extension, 0))
                );
        }
        #region Private fields

        private MediaFormat m_selectedMediaFormat;
        private Profile m_selectedMediaFormatProfile;
        private double m_fDuration;
        private bool m_bErrorDuringEncode = false;
        private string m_sFilename;
        private int m_nEstimatedSizeMB;
        private List<ItemData> m_aItemDatas;
        private ObservableCollection<MediaFormat> m_mediaFormatList;
        private ObservableCollection<Profile> m_mediaFormatProfileList;
        private double m_fSelectedQuality;
        private double m_fCalculatedQuality;
        private Peru.Uri m_targetDirectoryURI;
        private ImageSource[] m_aQualityPreviewImageSourceArray;
        private string[] m_aQualityPreviewFilename;
        private double[] m_aQualityPreviewFileSizeMB;
        private double[] m_aQualityPreviewDurations;
        private AshBackgroundWorker m_qualityPreviewImageWorker;
        #endregion
        #endregion
    }

    #endregion
}
