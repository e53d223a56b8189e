// Stand-in for the program's native preview player: an empty child window that keeps the player state and the play time; it shows no video and plays no sound.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Interop;

namespace MovieStudio.Interop.VideoPreview
{
    /// <summary>
    /// A player in a child window of hwndParent. The play time runs on the clock while playing and
    /// the player stops by itself at the end of the items.
    /// </summary>
    public class VideoPreview : IDisposable
    {
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;

        public enum Attribute
        {
            Stopped,
            Paused,
            Playing,
            /// <summary>The play time, in seconds.</summary>
            GetTimeResult,
        }

        private readonly HwndSource m_window;
        private readonly Stopwatch m_clock = new Stopwatch();
        private ItemData.ItemData[] m_items = new ItemData.ItemData[0];
        private double m_fPosition;
        private bool m_bPaused;

        public VideoPreview(IntPtr hwndParent, Peru.Uri skinPath, Peru.Uri effectBase)
        {
            HwndSourceParameters parameters = new HwndSourceParameters("VideoPreview");
            parameters.ParentWindow = hwndParent;
            parameters.WindowStyle = WS_CHILD | WS_VISIBLE;
            m_window = new HwndSource(parameters);
        }

        public IntPtr NativeHandle
        {
            get { return m_window.Handle; }
        }

        public double Volume { get; set; }

        /// <summary>Plays the items from the start.</summary>
        public void PlayItemDatas(ItemData.ItemData[] items)
        {
            m_items = items;
            m_fPosition = 0;
            m_bPaused = false;
            m_clock.Restart();
        }

        /// <summary>Plays from the start when stopped, goes on when paused.</summary>
        public void Play()
        {
            if (IsStopped())
            {
                m_fPosition = 0;
                m_clock.Restart();
            }
            else if (m_bPaused)
            {
                m_bPaused = false;
                m_clock.Restart();
            }
        }

        public void Pause()
        {
            if (!IsStopped())
            {
                m_fPosition = CurrentTime();
                m_clock.Reset();
                m_bPaused = true;
            }
        }

        public void Stop()
        {
            m_clock.Reset();
            m_fPosition = 0;
            m_bPaused = false;
        }

        /// <summary>Moves the play time (seconds) and keeps the state.</summary>
        public void SkipToTime(double fSeconds)
        {
            m_fPosition = fSeconds;
            if (m_clock.IsRunning)
            {
                m_clock.Restart();
            }
        }

        public bool QueryBoolAttribute(Attribute attribute)
        {
            switch (attribute)
            {
                case Attribute.Stopped:
                    return IsStopped();
                case Attribute.Paused:
                    return m_bPaused;
                case Attribute.Playing:
                    return m_clock.IsRunning && !IsStopped();
                default:
                    return false;
            }
        }

        public double QueryDoubleAttribute(Attribute attribute)
        {
            return attribute == Attribute.GetTimeResult ? CurrentTime() : 0;
        }

        public void Dispose()
        {
            m_clock.Reset();
            m_window.Dispose();
        }

        private double Length()
        {
            double fLength = 0;
            foreach (ItemData.ItemData item in m_items)
            {
                fLength = Math.Max(fLength, item.StartTime + item.Duration);
            }
            return fLength;
        }

        private double CurrentTime()
        {
            return Math.Min(m_fPosition + m_clock.Elapsed.TotalSeconds, Length());
        }

        private bool IsStopped()
        {
            return !m_bPaused && (!m_clock.IsRunning || m_fPosition + m_clock.Elapsed.TotalSeconds >= Length());
        }
    }
}
