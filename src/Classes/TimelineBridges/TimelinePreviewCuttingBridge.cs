/*
 * Links a cutting timeline panel, a video preview, a play/stop button and volume and zoom sliders
 * for one video item. The timeline's seek, frame-step and zoom events drive the preview. While the
 * preview plays, a DispatcherTimer polls it and moves the timeline cursor. Play builds a list of
 * segments from the timeline and maps the cursor into that cut sequence, and each tick maps the
 * preview's time back. Timeline positions leave out the item's VideoStartTime and preview
 * positions include it. m_fCurrentTimestamp is shared by the tick, seek and Stop paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MovieStudio.TimelinePanel;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Classes.TimelineBridges
{
    class TimelinePreviewCuttingBridge
    {
        /// <summary>
        /// Raised on each timer tick while the preview plays, carrying the timeline position the
        /// cursor was just moved to.
        /// </summary>
        public delegate void PlayTimeChanged(double fTime);
        public event PlayTimeChanged OnPlayTimeChanged;

        /// <summary>
        /// Raised by every UpdateButtonStates call with the preview's current IsPlaying, even when
        /// the state has not changed.
        /// </summary>
        public delegate void PlayStateChanged(bool bPlaying);
        public event PlayStateChanged OnPlayStateChanged;



        private VideoItemData m_Item;
        private VideoPreviewCutting m_Preview;
        private AdvCuttingTimelinePanel m_Timeline;
        /// <summary>
        /// Segment list built by Play from utils.CreateSplittedItemDatas; it stays null until the
        /// first Play, and both position conversions walk it in order.
        /// </summary>
        private List<VideoItemData> m_ActualPlayingItemDatas;
        private System.Windows.Threading.DispatcherTimer m_Timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Last cursor position in timeline time, written by each playing tick and each timeline
        /// seek; Stop parks the preview here.
        /// </summary>
        private double m_fCurrentTimestamp;

        private Slider m_volumeSlider;
        private Slider m_zoomSlider;
        /// <summary>
        /// Zoom scale from the timeline's OnZoomChanged; a larger scale gives a shorter tick
        /// interval.
        /// </summary>
        private double m_fScale;

        private Button m_PlayStopButton;

        public TimelinePreviewCuttingBridge(VideoItemData item, AdvCuttingTimelinePanel timelinePanel, VideoPreviewCutting preview, Button playStopButton, Slider volumeSlider, Slider zoomSlider)
        {
            m_Item = item;
            m_Preview   = preview;
            m_Timeline  = timelinePanel;
            m_PlayStopButton = playStopButton;

            m_volumeSlider = volumeSlider;
            m_zoomSlider = zoomSlider;
            m_fScale = 1.0;
            m_fCurrentTimestamp = 0.0;


            m_Timeline.OnSkipToTime      += m_Timeline_OnSkipToTime;
            m_Timeline.OnSkipXFrames     += m_Timeline_OnSkipXFrames;
            m_Timeline.OnZoomChanged     += m_Timeline_OnZoomChanged;

            m_volumeSlider.ValueChanged += m_volumeSlider_ValueChanged;

            // The zoom slider gets no handler here; zoom changes reach this class only through the
            // timeline's OnZoomChanged event.
            m_zoomSlider.DataContext = timelinePanel;

            m_volumeSlider.Maximum = 1.0;
            m_volumeSlider.SmallChange = 0.01;
            m_volumeSlider.LargeChange = 0.10;
            m_zoomSlider.Maximum = 1.0;
            m_zoomSlider.SmallChange = 0.01;
            m_zoomSlider.LargeChange = 0.10;

            m_PlayStopButton.Click += m_PlayStopButton_Click;

            // Sets the button to match the preview's current state and sets the starting 500 ms
            // interval at scale 1.0 without starting the timer.
            UpdateButtonStates();
            RecalcTimerValue(false);

            m_Timer.Tick += timer_Tick;
        }

        /// <summary>
        /// Unhooks this bridge from the timeline, the volume slider and the play button, so that a
        /// bridge made for the next video does not share them with this one.
        /// </summary>
        public void Detach()
        {
            m_Timer.Stop();
            m_Timeline.OnSkipToTime      -= m_Timeline_OnSkipToTime;
            m_Timeline.OnSkipXFrames     -= m_Timeline_OnSkipXFrames;
            m_Timeline.OnZoomChanged     -= m_Timeline_OnZoomChanged;
            m_volumeSlider.ValueChanged -= m_volumeSlider_ValueChanged;
            m_PlayStopButton.Click -= m_PlayStopButton_Click;
        }

        void m_volumeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            m_Preview.Volume = e.NewValue;
        }

        void m_PlayStopButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_Preview.IsPlaying)
                Stop();
            else
                Play(m_Timeline.GetCursorPosition());
        }

        /// <summary>
        /// The returned value goes back to the timeline; for example, with VideoStartTime 2.0 and
        /// the preview landing at 7.5, the timeline gets 5.5.
        /// </summary>
        private double m_Timeline_OnSkipXFrames(int nFrameCount)
        {
            // The preview steps in source time; the timeline works without the item's start offset.
            return m_Preview.SkipXFrames(nFrameCount) - m_Item.VideoStartTime;
        }

        /// <summary>
        /// A zoom change restarts the timer with the new interval only if it was already running.
        /// </summary>
        private void m_Timeline_OnZoomChanged(double fScale)
        {
            m_fScale = fScale;
            RecalcTimerValue(true);
        }

        /// <summary>
        /// The caption is localized and the style is looked up in the main window's resources each
        /// time; a missing style resource yields null.
        /// </summary>
        private void UpdateButtonStates()
        {
            if (m_Preview.IsPlaying)
            {
                m_PlayStopButton.Content = Ash_Lang2.Interop.Lang._("MovieStudio.Classes.TimelineBridges.TimelinePreviewCuttingBridge.Stop", "Stop");
                m_PlayStopButton.Style = (System.Windows.Style)MainWindow.Instance.TryFindResource("StopButtonStyle");

                if (OnPlayStateChanged != null)
                    OnPlayStateChanged(true);
            }
            else
            {
                m_PlayStopButton.Content = Ash_Lang2.Interop.Lang._("MovieStudio.Classes.TimelineBridges.TimelinePreviewCuttingBridge.Play", "Play");
                m_PlayStopButton.Style = (System.Windows.Style)MainWindow.Instance.TryFindResource("PlayPauseButtonStyle");

                if (OnPlayStateChanged != null)
                    OnPlayStateChanged(false);
            }
        }

        private void RecalcTimerValue(bool bRestartTimer)
        {
            // Read before Stop, because Stop clears IsEnabled.
            bool bTimerOn = m_Timer.IsEnabled;
            m_Timer.Stop();
            // Example: scale 1.0 gives 500 ms and scale 2.0 gives 250 ms. Scale 0.04 gives 12500,
            // which becomes 10 s plus 500 ms, because only the seconds part is capped at 10.
            int nTimerTickValue = (int)(500.0 / m_fScale);
            int sec = Math.Min(nTimerTickValue / 1000, 10);
            int ms = nTimerTickValue % 1000;
            m_Timer.Interval = new TimeSpan(0, 0, 0, sec, ms);
            if (bRestartTimer)
                if (bTimerOn)
                    m_Timer.Start();
        }

        /// <summary>
        /// Maps a position in the cut sequence to a source position. With segments (start 0, length
        /// 4) and (start 10, length 3), position 5 passes the first segment leaving 1, and returns
        /// 10 + 1 = 11. A position past the end returns the sum of all durations.
        /// </summary>
        private double CuttedPositionToUncuttedPosition(double fValue)
        {
            double fCurrent = 0.0;

            for (int i = 0; i < m_ActualPlayingItemDatas.Count; ++i)
            {
                if (fValue < m_ActualPlayingItemDatas[i].Duration)
                {
                    return m_ActualPlayingItemDatas[i].VideoStartTime + fValue;
                }
                fCurrent += m_ActualPlayingItemDatas[i].Duration;
                fValue -= m_ActualPlayingItemDatas[i].Duration;
            }
            return fCurrent;
        }

        /// <summary>
        /// Inverse mapping, which expects segments sorted by VideoStartTime. Source 11 adds 4 for
        /// the first segment, then 11 - 10 = 1, giving 5. A source position in a gap, such as 7,
        /// stops at the next segment and returns 4, its cut start.
        /// </summary>
        private double UncuttedPositionToCuttedPosition(double fValue)
        {
            double fCurrent = 0.0;

            for (int i = 0; i < m_ActualPlayingItemDatas.Count; ++i)
            {
                //needed Item is before another
                if (m_ActualPlayingItemDatas[i].VideoStartTime > fValue)
                {
                    break;
                }
                //needed Item is within bounds
                if (m_ActualPlayingItemDatas[i].VideoStartTime + m_ActualPlayingItemDatas[i].Duration > fValue)
                {
                    fCurrent += fValue - m_ActualPlayingItemDatas[i].VideoStartTime;
                    break;
                }

                //needed Item is after passed item
                fCurrent += m_ActualPlayingItemDatas[i].Duration;
            }
            return fCurrent;
        }





        public void Stop()
        {
            // The timer stops first, so no tick moves the cursor while playback is halted.
            m_Timer.Stop();

            m_Preview.Stop();
            // Parks the preview at the last position the timer tick reported or a seek set, offset
            // by the item's VideoStartTime.
            m_Preview.SkipToTime(m_fCurrentTimestamp + m_Item.VideoStartTime);

            UpdateButtonStates();
        }

        public void Play(double fTimeStamp)
        {
            // The segments are rebuilt on every Play, so cuts made on the timeline since the last
            // playback are used.
            m_ActualPlayingItemDatas = utils.CreateSplittedItemDatas(m_Item.URI, m_Item.VideoSourceDuration, m_Timeline);

            // The cursor position is in uncut timeline time; the preview expects an offset into
            // the cut sequence.
            fTimeStamp = UncuttedPositionToCuttedPosition(fTimeStamp);

            m_Preview.PlayVideoItemDatas(m_ActualPlayingItemDatas, fTimeStamp);
            m_Timer.Start();

            // Setting the slider raises ValueChanged, which writes the same value back to the
            // preview.
            m_volumeSlider.Value = m_Preview.Volume;

            UpdateButtonStates();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (m_Preview.IsPlaying)
            {
                // Removes the item's start offset, then maps the cut-sequence time to a timeline
                // position.
                double fPlayTime = m_Preview.GetPlayTime() - m_Item.VideoStartTime;
                fPlayTime = CuttedPositionToUncuttedPosition(fPlayTime); 
                m_Timeline.SetCursorPosition(fPlayTime, false);
                m_fCurrentTimestamp = fPlayTime; 

                if (OnPlayTimeChanged != null)
                    OnPlayTimeChanged(fPlayTime);
            }
        }

        /// <summary>
        /// A seek stops only the timer, not the preview. The position is offset by VideoStartTime
        /// without the segment mapping, and the button then follows whatever IsPlaying reports.
        /// </summary>
        private void m_Timeline_OnSkipToTime(double fTimeStamp)
        {
            m_Timer.Stop();
            m_fCurrentTimestamp = fTimeStamp;
            m_Preview.SkipToTime(fTimeStamp + m_Item.VideoStartTime);
            UpdateButtonStates();
        }
    }
}
