/*
 * Hosts the advanced cutting view, where a video item is split into cuts on a timeline. Init loads
 * the item into the preview and builds a bridge that ties the cutting timeline panel to the
 * preview, the play/stop button and the volume and zoom sliders. Skip, cursor-move and selection
 * events from the panel all go to HandleUpdateTimes. That method splits a time in seconds into the
 * hour, minute, second and thousandths edit boxes and refreshes four summary labels. Buttons and
 * keyboard shortcuts step the cursor by 1 or 15 frames or switch cursors, and Goto_Click joins the
 * edit boxes back into seconds and jumps there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MovieStudio.Classes;
using MovieStudio.TimelinePanel;
using MovieStudio.Controls;
using MovieStudio.Classes.TimelineBridges;
using MovieStudio.Interop.ItemData;

namespace MovieStudio
{
    /// <summary>
    /// Dialog for advanced cutting.
    /// </summary>
    public partial class AdvCuttingUserControl : BaseUserControl
    {
        /// <summary>
        /// Created in Init and replaced on each later Init call, after the old one has been
        /// detached.
        /// </summary>
        TimelinePreviewCuttingBridge m_TimelineBridge;

        /// <summary>
        /// Keeps InitShortCuts from running its body twice when Loaded fires more than once, which
        /// WPF does when a control is re-added to the visual tree. A second run would add duplicate
        /// command bindings and a second OnExecuteShortCut subscription.
        /// </summary>
        private bool m_bHandlersRegistered = false;

        public AdvCuttingUserControl()
        {
            this.InitializeComponent();

            // Shortcut registration waits for Loaded, so it never happens for a control that is
            // built but not shown.
            this.Loaded += new RoutedEventHandler(AdvCuttingUserControl_Loaded);
        }

        private void AdvCuttingUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitShortCuts();
        }

        /// <summary>
        /// Initializes the dialog with the video item to cut.
        /// </summary>
        /// <param name="itemData">The video item to use for playback and cutting.</param>
        public void Init(VideoItemData itemData)
        {
            // Uses MainWindow.Instance for the skin path and effects folder, so the main window
            // must already exist when Init is called.
            VideoPreview.Init(itemData.URI, MainWindow.Instance.GetPreviewSkinPathUri(), MainWindow.Instance.GetEffectsBaseFolder());

            // Init runs on every forward entry of the cutting page; the previous bridge must let go
            // of the panel and buttons, or Play would toggle once per bridge.
            if (m_TimelineBridge != null)
            {
                m_TimelineBridge.Detach();
            }
            m_TimelineBridge = new TimelinePreviewCuttingBridge(itemData, cuttingTimelinePanel, VideoPreview, btnPlayStop, volumeSlider, zoomSlider);
            // While the bridge reports playback, the frame-step buttons are disabled.
            m_TimelineBridge.OnPlayStateChanged += new TimelinePreviewCuttingBridge.PlayStateChanged(m_TimelineBridge_OnPlayStateChanged);

            // All three panel events end in HandleUpdateTimes, which keeps the edit boxes and
            // summary labels in step with the cursor.
            cuttingTimelinePanel.OnSkipToTime += new MovieStudio.TimelinePanel.AdvCuttingTimelinePanel.SkipToTimeHandler(cuttingTimelinePanel_OnSkipToTime);
            cuttingTimelinePanel.OnCursorPositionChanged += new AdvCuttingTimelinePanel.CursorPositionChangedHandler(cuttingTimelinePanel_OnCursorPositionChanged);
            cuttingTimelinePanel.OnSelectedControlChanged += new AdvCuttingTimelinePanel.SelectedControlChangedHandler(cuttingTimelinePanel_OnSelectedControlChanged);

            // Builds a timeline item from the same item data and places it in the panel at
            // position 0.
            cuttingTimelinePanel.SetItem(TimelineItemFactory.CreateItemFromItemData(itemData, false), 0);
            // Only a later cursor-position event can enable this button again.
            this.btnNewCut.IsEnabled = false; // there is always a default cut
        }

        void m_TimelineBridge_OnPlayStateChanged(bool bPlaying)
        {
            btn15Prev.IsEnabled = !bPlaying;
            btn1Prev.IsEnabled = !bPlaying;
            btn1Next.IsEnabled = !bPlaying;
            btn15Next.IsEnabled = !bPlaying;
        }

        /// <summary>
        /// Init must have run first, because the bridge is created there and is null before that.
        /// </summary>
        public void Stop()
        {
            m_TimelineBridge.Stop();
        }

        void cuttingTimelinePanel_OnSelectedControlChanged(int nSelectedControl, double fTime)
        {
            HandleUpdateTimes(fTime);
        }

        /// <summary>
        /// A new cut is allowed only if the cursor is visible and the panel says a cut fits. A
        /// hidden cursor always disables the button, whatever bNewCutIsPossible says.
        /// </summary>
        void cuttingTimelinePanel_OnCursorPositionChanged(bool bIsVisible, bool bNewCutIsPossible, double fPosition)
        {
            this.btnNewCut.IsEnabled = bIsVisible ? bNewCutIsPossible : false;
            HandleUpdateTimes(fPosition);
        }

        #region Short Cuts
        private void InitShortCuts()
        {
            if (!this.m_bHandlersRegistered)
            {
                AddShortCut(new KeyGesture(Key.F1), "F1");
                AddShortCut(new KeyGesture(Key.Right), "Right");
                AddShortCut(new KeyGesture(Key.Left), "Left");
                AddShortCut(new KeyGesture(Key.Up), "Up");
                AddShortCut(new KeyGesture(Key.Down), "Down");
                AddShortCut(new KeyGesture(Key.Tab), "Tab");
                this.OnExecuteShortCut += new ExecuteShortCutHandler(CuttingDialog_OnExecuteShortCut);
            }
            this.m_bHandlersRegistered = true;// handlers have now been registered
        }

        /// <summary>
        /// Each command name here must match a string passed to AddShortCut. Names that match no
        /// case are ignored. Up and Down step 15 frames, the same as the 15-frame buttons.
        /// </summary>
        private void CuttingDialog_OnExecuteShortCut(string sCommand)
        {
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDCuttingStartEndWindow);
                    break;
                case "Right":
                    this.cuttingTimelinePanel.SkipXFrames(1, true);
                    break;
                case "Left":
                    this.cuttingTimelinePanel.SkipXFrames(-1, true);
                    break;
                case "Tab":
                    this.cuttingTimelinePanel.SelectNextCursor();
                    break;
                case "Up":
                    this.cuttingTimelinePanel.SkipXFrames(15, true);
                    break;
                case "Down":
                    this.cuttingTimelinePanel.SkipXFrames(-15, true);
                    break;
            }
        }
        #endregion

        private void Prev15_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.SkipXFrames(-15, true);
        }

        private void Prev1_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.SkipXFrames(-1, true);
        }

        private void Next1_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.SkipXFrames(1, true);
        }

        private void Next15_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.SkipXFrames(15, true);
        }

        /// <summary>
        /// The start-time button moves the selection to the previous cursor and the end-time button
        /// to the next. Tab also moves to the next cursor.
        /// </summary>
        private void StartTime_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.SelectPrevCursor();
        }

        private void NewCut_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.AutoInsertNewCut();
        }

        private void Endtime_Click(object sender, RoutedEventArgs e)
        {
            this.cuttingTimelinePanel.SelectNextCursor();
        }

        /// <summary>
        /// Empty or non-numeric text gives 0. A fractional value is truncated toward zero, so "2.7"
        /// gives 2. A value outside the int range makes decimal.ToInt32 throw.
        /// </summary>
        private int ParseTextbox(TextBox tb)
        {
            decimal d;
            if (decimal.TryParse(tb.Text, out d))
            {
                return decimal.ToInt32(d);
            }
            return 0;
        }

        public bool IsTextControlFocused
        {
            get
            {
                return this.edFrame.IsFocused || this.edHour.IsFocused || this.edMinute.IsFocused || this.edSecond.IsFocused;
            }
        }

        private void Goto_Click(object sender, RoutedEventArgs e)
        {
            // compose seconds
            double fNewTime = ParseTextbox(this.edHour) * 3600;
            // The sums are integer products turned into seconds. Example: 1 h, 2 min, 3 s and 500
            // in the thousandths box give 3600 + 120 + 3 + 0.5 = 3723.5 s.
            fNewTime += ParseTextbox(this.edMinute) * 60;
            fNewTime += ParseTextbox(this.edSecond);
            fNewTime += ParseTextbox(this.edFrame) / 1000.0;
            // now move the cursor
            this.cuttingTimelinePanel.GotoTime(fNewTime);
        }

        private void HandleUpdateTimes(double fTime)
        {
            // decompose the seconds into hours, mins, secs, et.
            int nFullSeconds = (int)(Math.Truncate(fTime));
            // Example: 3723.5 s gives 3723 whole seconds and 500 in the thousandths box. Then 3723
            // / 3600 = 1 hour, the remaining 123 gives 2 minutes, and 123 % 60 gives 3 seconds.
            this.edFrame.Text = ((int)((fTime - nFullSeconds)*1000)).ToString();
            this.edHour.Text = (nFullSeconds / 3600).ToString();
            nFullSeconds %= 3600;
            this.edMinute.Text = (nFullSeconds / 60).ToString();
            this.edSecond.Text = (nFullSeconds % 60).ToString();

            // Update times below the controls
            AdvCuttingTimelinePanel.TimesStruct s = this.cuttingTimelinePanel.GetTimesStruct();
            // These labels come from the panel's own time totals, not from fTime, so they show the
            // cut state whatever time was passed in.
            this.tb1.Text = Classes.utils.FormatTimeString(s.fOriginalMovieTime);
            this.tb2.Text = Classes.utils.FormatTimeString(s.fSelectedCutTime);
            this.tb3.Text = Classes.utils.FormatTimeString(s.fTotalCuttingTime);
            this.tb4.Text = Classes.utils.FormatTimeString(s.fRemainingMovieTime);
        }

        private void cuttingTimelinePanel_OnSkipToTime(double fTime)
        {
            // skipping happens on keyframes, so we need to update the 
            // times on the labels accordingly
            HandleUpdateTimes(fTime);
        }

        void m_TimelineBridge_OnPlayTimeChanged(double fTime)
        {
            HandleUpdateTimes(fTime);
        }

        /// <summary>
        /// Both key filters hand the key to utils.CheckKeyDownTimeEdit and differ only in the
        /// number they pass, 2 or 3.
        /// </summary>
        private void Textbox_PreviewKeyDown2(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Classes.utils.CheckKeyDownTimeEdit(e, tb, 2);
        }

        private void Textbox_PreviewKeyDown3(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            Classes.utils.CheckKeyDownTimeEdit(e, tb, 3);
        }

        /// <summary>
        /// Removing a cut is left entirely to the panel, which decides what is selected.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            cuttingTimelinePanel.RemoveSelectedCut();
        }
    }
}
