using System;
using System.Linq;
using System.Windows.Controls;
using MovieStudio.TimelinePanel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using MovieStudio.Classes;
using MovieStudio.Dialogs;
using MovieStudio.Interop.ItemData;
using MovieStudio.Classes.TimelineBridges;

namespace MovieStudio
{
    /**
     * <summary>
     * Dialog for splitting items. Lets the user choose the timestamp to split at.
     * </summary>
     */
    public partial class ItemSplittingDialog : BaseWindow
    {
        /**
         * <summary>
         * Logger.
         * </summary>
         */
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /**
         * <summary>
         * Bridge between the cutting timeline and the preview player.
         * </summary>
         */
        private TimelinePreviewCuttingBridge m_TimelineBridge;

        /**
         * <summary>
         * The result of the dialog.
         * </summary>
         */
        private double m_fResult = -1;

        /**
         * <summary>
         * Constructor.
         * </summary>
         */
        public ItemSplittingDialog()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ItemSplittingDialog_Loaded);
        }
        
        /**
         * <summary>
         * Sets the <see cref="WizardTitle"/> texts and zooms the timeline to fit.
         * </summary>
         */
        private void ItemSplittingDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.title.Data.Title = Ash_Lang2.Interop.Lang._("MovieStudio.ItemSplittingDialog.header.Title", "Split movie");
            this.title.Data.Description = Ash_Lang2.Interop.Lang._("MovieStudio.ItemSplittingDialog.header.Description", "Select the timestamp on which you want to split your movie into two pieces");
            this.CuttingTimelinePanel.ZoomToFit();
        }
        
        /**
         * <summary>
         * This function opens the dialog.
         * </summary>
         * 
         * <param name="itemData">The <see cref="VideoItemData"/> to use in the dialog.</param>
         * <param name="fTimeOnItem">The time the item is dragged.</param>
         * 
         * <returns>Returns the split time.</returns>
         */
        public double HandleShowModal(ItemData itemData, double fTimeOnItem)
        {
            // -1 marks cancel or failure; callers must treat any negative result as no split.
            m_fResult = -1;
            VideoItemData vi = itemData as VideoItemData;
            if (vi == null)
            {
                // only split video items
                return m_fResult;
            }

            // Start the preview player
            try
            {
                // If the preview player fails to start, the dialog is never shown and -1 is
                // returned.
                this.VideoPreview.Init(vi.URI, MainWindow.Instance.GetPreviewSkinPathUri(), MainWindow.Instance.GetEffectsBaseFolder());
            }
            catch (Exception E)
            {
                log.Exception(E);
                return m_fResult;
            }

            m_TimelineBridge = new TimelinePreviewCuttingBridge(vi, CuttingTimelinePanel, VideoPreview,
                btnPlayStop, volumeSlider, zoomSlider);
            m_TimelineBridge.OnPlayTimeChanged +=
                new TimelinePreviewCuttingBridge.PlayTimeChanged(m_TimelineBridge_OnPlayTimeChanged);

            m_TimelineBridge.OnPlayStateChanged +=
                new TimelinePreviewCuttingBridge.PlayStateChanged(m_TimelineBridge_OnPlayStateChanged);

            // Set the timeline mode
            this.CuttingTimelinePanel.SetMode(
                AdvCuttingTimelinePanel.CuttingMode.md_Splitting);

            // set zoom
            TimelineBaseItem item = TimelineItemFactory.CreateItemFromItemData(itemData.Clone(false), false);
            double fZoomTimestamp = 0;
            // The start position is used only if it lies inside the item; zero, negative or
            // past-end values fall back to 0.
            if (fTimeOnItem > 0 && fTimeOnItem <= itemData.Duration)
            {
                fZoomTimestamp = fTimeOnItem;
            }
            // The timeline gets a shallow clone so edits in the dialog do not touch the caller's
            // item.
            this.CuttingTimelinePanel.SetItem(item, fZoomTimestamp);
            this.CuttingTimelinePanel.OnSkipToTime += 
                new AdvCuttingTimelinePanel.SkipToTimeHandler(CuttingTimelinePanel_OnSkipToTime);

            this.CuttingTimelinePanel.OnSelectedControlChanged +=
                new AdvCuttingTimelinePanel.SelectedControlChangedHandler(CuttingTimelinePanel_OnSelectedControlChanged);

            // init shortcut codes
            InitShortCuts();

            // go to the timestamp 
            this.CuttingTimelinePanel.GotoTime(fZoomTimestamp);

            // Fire up the dialog
            this.ShowDialog();

            // Stop playing if required.
            VideoPreview.Stop();

            // Stays -1 unless OK was pressed, since only Button_OKClick sets the result.
            return m_fResult;
        }

        /**
         * <summary>
         * Event for when the play/stop-command is called. The skip buttons in the dialog may be disabled.
         * </summary>
         * 
         * <param name="bPlaying">True if studio is playing, false if it's paused.</param>
         */
        void m_TimelineBridge_OnPlayStateChanged(bool bPlaying)
        {
            // Frame stepping is disabled while playing to avoid fighting the running playback
            // position.
            this.btn15Prev.IsEnabled = !bPlaying;
            this.btn1Prev.IsEnabled = !bPlaying;
            this.btn1Next.IsEnabled = !bPlaying;
            this.btn15Next.IsEnabled = !bPlaying;
        }

        /**
         * <summary>
         * Updates the time fields when the selected control of the timeline changes.
         * </summary>
         */
        void CuttingTimelinePanel_OnSelectedControlChanged(
            int nSelectedControl,
            double fTime)
        {
            CuttingTimelinePanel_OnSkipToTime(fTime);
        }

        /**
         * <summary>
         * Initializes the shortcut buttons.
         * </summary>
         */
        private void InitShortCuts()
        {
            AddShortCut(new KeyGesture(Key.F1), "F1");

            AddShortCut(new KeyGesture(Key.Right), "Right");

            AddShortCut(new KeyGesture(Key.Left), "Left");

            OnExecuteShortCut += new ExecuteShortCutHandler(CuttingDialog_OnExecuteShortCut);
        }

        /**
         * <summary>
         * Executes some timeline actions.
         * </summary>
         */
        void CuttingDialog_OnExecuteShortCut(string sCommand)
        {
            if (sCommand == "F1")
            {
                MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDItemSplittingDialog);
            }
            else if (sCommand == "Right")
            {
                this.CuttingTimelinePanel.SkipXFrames(1, true);
            }
            else if (sCommand == "Left")
            {
                this.CuttingTimelinePanel.SkipXFrames(-1, true);
            }
        }

        /**
         * <summary>
         * Subtract 15 frames from the current time on button click.
         * </summary>
         */
        private void Prev15_Click(object sender, RoutedEventArgs e)
        {
            // prev 15 images from current time
            this.CuttingTimelinePanel.SkipXFrames(-15, true);
        }

        /**
         * <summary>
         * Subtract 1 frame from the current time on button click.
         * </summary>
         */
        private void Prev1_Click(object sender, RoutedEventArgs e)
        {
            // prev 1 image from current time
            this.CuttingTimelinePanel.SkipXFrames(-1, true);
        }

        /**
         * <summary>
         * Add 1 frame to the current time on button click.
         * </summary>
         */
        private void Next1_Click(object sender, RoutedEventArgs e)
        {
            // next 1 image from current time
            this.CuttingTimelinePanel.SkipXFrames(1, true);
        }

        /**
         * <summary>
         * Add 15 frame to the current time on button click.
         * </summary>
         */
        private void Next15_Click(object sender, RoutedEventArgs e)
        {
            // next 15 images from current time
            this.CuttingTimelinePanel.SkipXFrames(15, true);
        }

        /**
         * <summary>
         * Parses a text containing with a (potentially invalid) integer number as the textbox's only content.
         * </summary>
         * 
         * <param name="tb">The textbox to parse.</param>
         * 
         * <returns>Returns the parsed integer.</returns>
         */
        private int ParseTextbox(TextBox tb)
        {
            decimal num;
            if (decimal.TryParse(tb.Text, out num))
            {
                // Decimal parsing accepts fractions and rounds them; unparsable text yields 0, and
                // values outside Int32 range throw.
                return Decimal.ToInt32(num);
            }
            else
            {
                return 0;
            }
        }

        /**
         * <summary>
         * Updates the text fields for the time.
         * </summary>
         * 
         * <param name="fTime">The time to write to the textboxes.</param>
         */
        private void HandleUpdateTimes(double fTime)
        {
            // Whole seconds split into hours, minutes and seconds; e.g. 3725.25 gives 1:2:5 and
            // fraction 250.
            int nRest = (int)System.Math.Truncate(fTime);
            // The last field holds milliseconds, not a frame number, matching the division by 1000
            // in Goto_Click.
            this.edFrame.Text = ((int)((fTime - nRest) * 1000)).ToString();
            this.edHour.Text = ((nRest / 3600)).ToString();
            nRest = nRest % 3600;
            this.edMinute.Text = ((nRest / 60)).ToString();
            this.edSecond.Text = ((nRest % 60)).ToString();
        }

        /**
         * <summary>
         * Goes to the timestamp entered in the textboxes.
         * </summary>
         */
        private void Goto_Click(object sender, RoutedEventArgs e)
        {
            // goto a specific time
            double fTime = ParseTextbox(this.edHour) * 3600;
            fTime += ParseTextbox(this.edMinute) * 60;
            fTime += ParseTextbox(this.edSecond);
            // The fourth field is read as milliseconds, so 250 adds 0.25 seconds.
            fTime += (double)(ParseTextbox(this.edFrame)) / 1000;
            this.CuttingTimelinePanel.GotoTime(fTime);
        }
        
        /**
         * <summary>
         * The timeline seek time changed handler.
         * </summary>
         */
        void CuttingTimelinePanel_OnSkipToTime(double fTime)
        {
            HandleUpdateTimes(fTime);
        }

        /**
         * <summary>
         * The preview player seek time changed handler.
         * </summary>
         */
        void m_TimelineBridge_OnPlayTimeChanged(double fTime)
        {
            HandleUpdateTimes(fTime);
        }

        /**
         * <summary>
         * Checks the input for preview key events. 
         * 2 chars allowed for hours, minutes and seconds.
         * Handles keyboard shortcuts.
         * </summary>
         */
        private void Textbox_PreviewKeyDown2(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Classes.utils.CheckKeyDownTimeEdit(e, tb, 2);
        }

        /**
         * <summary>
         * Checks the input for preview key events.
         * 3 chars allowed for frames.
         * </summary>
         */
        private void Textbox_PreviewKeyDown3(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Classes.utils.CheckKeyDownTimeEdit(e, tb, 3);
        }

        /**
         * <summary>
         * Opens the manual on the <see cref="GlobalDefines.HelpIDItemSplittingDialog"/>-Position.
         * </summary>
         */
        private void Button_HelpClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDItemSplittingDialog);
        }

        /**
         * <summary>
         * Sets the split time of the given <see cref="VideoItemData"/>.
         * </summary>
         */
        private void Button_OKClick(object sender, RoutedEventArgs e)
        {
            // The split point is the cutting panel's current VideoStartTime at the moment OK is
            // pressed.
            m_fResult = CuttingTimelinePanel.VideoStartTime;
            this.Close();
        }

        /**
         * <summary>
         * Quits the dialog without doing anything.
         * </summary>
         */
        private void Button_CancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
