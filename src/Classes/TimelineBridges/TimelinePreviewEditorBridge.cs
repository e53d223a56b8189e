using MovieStudio.Interop.ItemData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using Common.Logging.Classes;
using System.Windows;

namespace MovieStudio.Classes.TimelineBridges
{
    /// <summary>
    /// Combines TimelinePanel and the PreviewEditor,
    /// So if the cursor was changed in the Timeline, the PreviewEditor will noticed and stop the media playback
    /// and even in the other direction, a switch in the itemTypes in the PreviewEditor will be noticed by the timeline.
    /// 
    /// This class also works by the Play/Pause/Stop Button on the player
    /// </summary>
    class TimelinePreviewEditorBridge
    {
        private VideoPreviewEx m_Preview;
        private TimelinePanel.TimelinePanel m_Timeline;
        /// <summary>
        /// UniqueIds of the items last sent to the preview. Only the keys are read; the value is
        /// always true.
        /// </summary>
        private Dictionary<long, Boolean> m_LastItems = new Dictionary<long, bool>();

        private bool m_bAddItemInProgress;

        private bool m_bItemEditorActive;

        private double m_fScale;

        private Button m_PlayStopButton;
        private Slider m_volumeSlider;
        private Slider m_zoomSlider;

        private DispatcherTimer m_Timer = new DispatcherTimer();
        // caches the last time specified for a show command to the player.
        private double m_fLastTimeStamp;

        public delegate void PlayTimeChanged(double fTime);
        public event PlayTimeChanged OnPlayTimeChanged;

        public delegate void SkippingAllowedChanged(bool bAllowed);
        public event SkippingAllowedChanged OnSkippingAllowedChanged;

        public delegate void PlayStateChanged(Boolean bPlaying, Boolean bEditorActive);
        public event PlayStateChanged OnPlayStateChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public TimelinePreviewEditorBridge(TimelinePanel.TimelinePanel timelinePanel, VideoPreviewEx preview, Button playStopButton, Slider volumeSlider, Slider zoomSlider)
        {
            m_bItemEditorActive = false;

            m_Preview = preview;
            m_Timeline = timelinePanel;
            m_PlayStopButton = playStopButton;
            m_volumeSlider = volumeSlider;
            m_zoomSlider = zoomSlider;
            m_fScale = 1.0d;

            m_Timeline.OnCursorPositionChanged += m_Timeline_OnCursorPositionChanged;
            m_Timeline.OnItemsChanged += m_Timeline_OnItemsChanged;
            m_Timeline.OnUpdateChanged += m_Timeline_OnUpdateChanged;
            m_Timeline.OnZoomChanged += m_Timeline_OnZoomChanged;

            m_volumeSlider.ValueChanged += m_volumeSlider_ValueChanged;

            // The zoom slider takes its values from the timeline panel through the DataContext;
            // this class attaches no handler to it.
            m_zoomSlider.DataContext = timelinePanel;

            // Slider Minimum stays at its default of 0, so volume and zoom both range from 0 to 1.
            m_volumeSlider.Maximum = 1.0d;
            m_volumeSlider.SmallChange = 0.01d;
            m_volumeSlider.LargeChange = 0.1d;

            m_zoomSlider.Maximum = 1.0d;
            m_zoomSlider.SmallChange = 0.01d;
            m_zoomSlider.LargeChange = 0.1d;

            m_Preview.OnItemChanged += new VideoPreviewEx.ItemChangedHandler(m_Preview_OnItemChanged);
            m_Preview.OnItemEditorActivated += new VideoPreviewEx.ItemEditorActivated(m_Preview_OnItemEditorActivated);
            m_Preview.OnPlayerStopped += new VideoPreviewEx.PlayerStopped(m_Preview_OnPlayerStopped);

            m_PlayStopButton.Click += m_PlayStopButton_Click;

            UpdateButtonStates();

            m_fLastTimeStamp = -1.0d;

            // init the m_Timer duration by given interval
            RecalcTimerValue(false);
            m_Timer.Tick += timer_Tick;
        }

        void m_Preview_OnPlayerStopped()
        {
            // A player that stopped by itself (end of the items) is no longer polled for the cursor.
            m_Timer.Stop();
            UpdateButtonStates();
        }

        void m_volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_Preview.Volume = e.NewValue;
        }

        void m_Preview_OnItemEditorActivated(bool bActivated)
        {
            m_bItemEditorActive = bActivated;
            // Timeline dragging is blocked for as long as an item editor is open in the preview.
            m_Timeline.SetDraggingAllowed(!bActivated);
            UpdateButtonStates();
        }

        void m_Preview_OnItemChanged(ItemData item)
        {
            m_Timeline.UpdateItemData(item);
        }

        void m_PlayStopButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_Preview.IsPlaying)
            {
                Stop();
                return;
            }

            this.Play(m_Timeline.GetCursorPosition());
        }

        /// <summary>
        /// stopps the player and updates the playback button and cursor position
        /// </summary>
        /// 
        public void Stop()
        {
            // The play time is read before anything stops the player. The cursor handler below
            // stops the preview itself, so the cursor lands where playback was.
            double fTimeStamp = m_Preview.GetPlayTime();

            m_Timeline_OnCursorPositionChanged(fTimeStamp);
            m_Preview.Stop();
            UpdateButtonStates();
        }

        /// <summary>
        /// calculate the new interval, on which positions we need to check the player, following the given zoomvalue
        /// </summary>
        /// <param name="fScale"></param>
        void m_Timeline_OnZoomChanged(double fScale)
        {
            m_fScale = fScale;
            RecalcTimerValue(true);
        }

        /// <summary>
        /// reflects the update/new item was added status to all class members 
        /// </summary>
        /// <param name="bBeginUpdate"></param>
        void m_Timeline_OnUpdateChanged(bool bBeginUpdate)
        {
            // True means an update has begun, and refreshes are ignored. When false arrives, the
            // preview is refreshed once at the cursor.
            m_bAddItemInProgress = bBeginUpdate;
            ReinitPreviewItems();
        }

        /// <summary>
        /// is called on new items, (if timeline wants a requery from the player
        /// </summary>
        void m_Timeline_OnItemsChanged()
        {
            ReinitPreviewItems();
        }

        private void UpdateButtonStates()
        {
            Boolean bShowPlayButton = false;


            if (m_Preview.IsPlaying)
            {
                m_PlayStopButton.Content = Ash_Lang2.Interop.Lang._("MovieStudio.Classes.TimelineBridges.TimelinePreviewEditorBridge.Stop", "Stop");
                m_PlayStopButton.Style = (Style)MainWindow.Instance.TryFindResource("StopButtonStyle");
            }
            else
            {
                m_PlayStopButton.Content = Ash_Lang2.Interop.Lang._("MovieStudio.Classes.TimelineBridges.TimelinePreviewEditorBridge.Play", "Play");
                m_PlayStopButton.Style = (Style)MainWindow.Instance.TryFindResource("PlayPauseButtonStyle");
                bShowPlayButton = true;
            }

            // The button is disabled while an item editor is open, whatever the play state.
            m_PlayStopButton.IsEnabled = !m_bItemEditorActive;

            if (OnPlayStateChanged != null)
            {
                OnPlayStateChanged(m_Preview.IsPlaying, m_bItemEditorActive);
            }

            if (OnSkippingAllowedChanged != null)
            {
                // Skipping is allowed only when the player is not playing and no item editor is
                // open.
                OnSkippingAllowedChanged(m_bItemEditorActive ? false : bShowPlayButton);
            }
        }

        /// <summary>
        /// updates the updateTimerinterval...
        /// pass true if the timer shoudl be restarted.
        /// </summary>
        private void RecalcTimerValue(Boolean bRestartTimer)
        {
            // The running state is read before Stop so that only a timer that was already running
            // gets restarted. The constructor passes false, so it never starts the timer.
            Boolean bTimerIsActive = m_Timer.IsEnabled;
            m_Timer.Stop();
            // Poll interval in ms is 500 divided by the zoom scale. Scale 1 gives 500 ms, 4 gives
            // 125 ms, and 0.25 gives 2000 ms, which is split into 2 s and 0 ms. Whole seconds are
            // capped at 10 while the ms remainder is kept. The scale must be positive.
            int nTimerInterval = (int)(500.0d / m_fScale);
            int sec = Math.Min(nTimerInterval / 1000, 10);
            nTimerInterval = nTimerInterval % 1000;

            m_Timer.Interval = new TimeSpan(0, 0, 0, sec, nTimerInterval);

            // The timer is not restarted on an empty timeline.
            if (bRestartTimer && bTimerIsActive && m_Timeline.GetItemCount() > 0)
            {
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Play the video preview from the current cursor position
        /// </summary>
        private void Play(double fTimeStamp)
        {
            m_fLastTimeStamp = -1.0d;

            // On an empty timeline nothing plays and the timer stays off; only the button states
            // are refreshed.
            if (m_Timeline.GetItemCount() > 0)
            {
                List<ItemData> items = m_Timeline.GetAllItems();
                m_Preview.PlayItemDatas(items, fTimeStamp);

                m_Timer.Start();
                // If this changes the slider value, ValueChanged writes the same volume back to
                // the preview.
                m_volumeSlider.Value = m_Preview.Volume;
            }

            UpdateButtonStates();
        }

        /// <summary>
        /// called on new items, to initiate a new search for items at the current cursor position
        /// mainly used for adding new items to the timeline, so this method will be ignored if
        /// the m_bAddItemInProgress member variable is set
        /// </summary>
        void ReinitPreviewItems()
        {
            // do not reinit timeline if an item is currentyl added / in progress
            if (m_bAddItemInProgress)
                return;

            double fCursorPosition = m_Timeline.GetCursorPosition();

            // Passing false means a refresh never triggers item reselection in the player.
            UpdateItemsAtTimeStamp(fCursorPosition, m_Timeline.GetItemsAtTimestamp(fCursorPosition), false);
        }

        /// <summary>
        /// time has elapsed, so we want a new position from player, and report it to the cursor in timeline
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void timer_Tick(object sender, EventArgs e)
        {
            double fTimeStamp = m_Preview.GetPlayTime();
            m_Timeline.SetCursorPosition(fTimeStamp, false);

            if (OnPlayTimeChanged != null)
            {
                OnPlayTimeChanged(fTimeStamp);
            }
        }

        /// <summary>
        /// Called on a cursorMove.
        /// so the method goes trough all items, and whichever is at the currentPosition, it send
        /// the item to player, and plays it.
        /// 
        /// If bForceSelectionChangedMethodCall is set, the player will aks us if the current selected item
        /// can be changed - if yes, it will be unregistered in timeline, too, else, the last
        /// item will ne reselected.
        /// </summary>
        /// <param name="fTimeStamp"></param>
        /// <param name="items"></param>
        /// <param name="bForceItemReselection"></param>
        private void UpdateItemsAtTimeStamp(double fTimeStamp, List<ItemData> items, Boolean bForceItemReselection)
        {
            // True here means nothing changed: the same timestamp, and the same number of items as
            // the last call.
            Boolean bItemsUnchanged = (m_fLastTimeStamp == fTimeStamp) && (items.Count == m_LastItems.Count);

            if (bItemsUnchanged)
            {
                // With equal counts, finding every current id in the cached set shows that the
                // item set is the same.
                foreach (ItemData data in items)
                {
                    if (!m_LastItems.ContainsKey(data.UniqueId))
                    {
                        bItemsUnchanged = false;
                        break;
                    }
                }
            }

            if (bItemsUnchanged) // nothing changed, nothings to do...
                return;

            m_LastItems.Clear();

            foreach (ItemData data in items)
            {
                m_LastItems[data.UniqueId] = true;
            }

            // Stops polling so the timer does not move the cursor away from the position being
            // shown.
            m_Timer.Stop();
            UpdateButtonStates();

            if (bForceItemReselection)
            {
                m_Preview.PrepareItemReselection();
            }

            m_fLastTimeStamp = fTimeStamp;
            // Computed before ShowImageAtTime, from the player time as it stood before this
            // update. It is true when the player is no more than 0.00001 s ahead of fTimeStamp.
            bool bShowSinglePicture = m_Preview.GetPlayTime() - fTimeStamp < 0.00001d;
            m_Preview.ShowImageAtTime(fTimeStamp, items, bForceItemReselection);

            if (OnPlayTimeChanged != null)
            {
                OnPlayTimeChanged(fTimeStamp);
            }

            // until now the time per image is not supported,
            // so at now, we need an extra check, if the time on the image in timeline is
            // nearly 0 (smaller 10^-5, so 0.00001s (or 1/100 000th if you will...)

            // check this, and act like in the default Stop... else, we need to display from the first frame of the next image,
            // but this image is not in play. so nothing will be updated.
            if (bShowSinglePicture)
            {
                m_Preview.Pause();
                // stopping the player can lead to a crash in rare cases, as the sample grabber
                // gets disconnected from the graph, and warn packets are still there

                // the approach is to use pause, thats safe
            }
            else
            {
                m_Preview.Stop();
            }
        }

        /// <summary>
        /// updates and check the item, set at the selection value accordingly for all method, called on a cursorChange
        /// </summary>
        private bool m_Timeline_OnCursorPositionChanged(double fTimeStamp)
        {
            m_Preview.Stop();
            UpdateButtonStates();

            long nSelectedItemId = m_Preview.GetSelectedItemId();
            List<ItemData> itemsAtCursor = m_Timeline.GetItemsAtTimestamp(fTimeStamp);

            // A nonzero id means an item is selected in the player.
            if (nSelectedItemId != 0)
            {
                // we need to unselect the last added item on player system

                int itemIndex = utils.IsItemInList(nSelectedItemId, itemsAtCursor);
                // The selected item is no longer under the cursor, so it has to be released before
                // the new position is shown.
                if (itemIndex < 0)
                {
                    if (!m_Preview.CheckItemSaved())
                    {
                        // reverse it, so the user will noticed the action to move the cursor is not allowed, while an itemeditor is in progress.
                        // although, it is not really a stylish solution (so cursor position does not equal playtime but no, try yourself...

                        m_Timeline.SetCursorPosition(m_fLastTimeStamp, false);
                        return false;
                    }

                    // Editor mode returns to normal before the new items are shown, so the old
                    // item is no longer selected.
                    m_Preview.SetEditorMode(VideoPreviewEx.VideoEditorMode.vem_Normal, null);

                    UpdateItemsAtTimeStamp(fTimeStamp, itemsAtCursor, false);
                    return true;
                }

                // set the selected item on top, to ensure transitions between 2 items are working
                // (so if the same item is multiple times at the cursor position)
                UpdateItemsAtTimeStamp(fTimeStamp, itemsAtCursor, true);
            }

            // If the selected item was still under the cursor, the call above already stored this
            // timestamp and these ids. This call then normally returns early as unchanged.
            UpdateItemsAtTimeStamp(fTimeStamp, itemsAtCursor, false);
            return true;
        }

        public bool CheckForItemActionAllowed(VideoPreviewEx.VideoEditorMode Mode, ItemData SelectedItem, double fTimeOnItem)
        {
            // so this check is necessary if a rightClick on the Player-Represenation of the item is performed
            if (m_Preview.IsSameEditorMode(Mode, SelectedItem))
                return true;

            // check if the item before is saved...
            if (!m_Preview.CheckItemSaved())
                return false;

            // manage the time scale here
            if (SelectedItem != null && (fTimeOnItem < 0 || fTimeOnItem > SelectedItem.Duration))
            {
                // skip 5 seconds on the item...
                double fTimeStamp = Math.Min(SelectedItem.StartTime + 5, SelectedItem.StartTime + SelectedItem.Duration);

                m_Timeline.SetCursorPosition(fTimeStamp, false);
                UpdateItemsAtTimeStamp(fTimeStamp, m_Timeline.GetItemsAtTimestamp(fTimeStamp), false);
            }
            else if (SelectedItem != null)
            {
                // add the absolute timeStamp to the cursor
                double fTimeStamp = SelectedItem.StartTime + fTimeOnItem;

                // The cursor is moved only if it differs by more than 0.00001 s, to avoid a
                // redundant cursor update.
                if (Math.Abs(m_Timeline.GetCursorPosition() - fTimeStamp) > 0.00001d)
                {
                    m_Timeline.SetCursorPosition(fTimeStamp, false);
                }

                UpdateItemsAtTimeStamp(fTimeStamp, m_Timeline.GetItemsAtTimestamp(fTimeStamp), false);
            }

            return true;
        }

        /// <summary>
        /// wrapper around Preview.SetEditorMode, which does additional updates...
        /// </summary>
        public bool SetEditorMode(VideoPreviewEx.VideoEditorMode Mode, ItemData SelectedItem)
        {
            return m_Preview.SetEditorMode(Mode, SelectedItem);
        }

    }
}
