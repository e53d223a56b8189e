/*
 * A WPF timeline control for marking which stretches of one video item to keep, with every marker
 * time held in the single list m_aTimes. In advertising mode the entries alternate start and end
 * of kept segments, so [0, 40, 60, 100] keeps 0–40 and 60–100 and cuts 40–60 and 100 to the item's
 * duration. Mouse handlers hover-test, select and drag markers, or place a separate position
 * cursor. Each change writes m_aTimes and then calls UpdateOverlays, which repositions markers and
 * overlays from the list. Seeks are debounced through a 200 ms timer that raises OnSkipToTime, and
 * the animated Scale keeps the cursor or viewport centre in place through PushCursorPosition and
 * PopCursorPosition. When the list changes length, CorrectControlOverlayCounts must run before
 * UpdateOverlays, because UpdateOverlays indexes controls and overlays by list position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using MovieStudio.Classes;
using MovieStudio.Interop.ItemData;
using MovieStudio.TimelinePanel.InnerItems;

namespace MovieStudio.TimelinePanel
{
    public partial class AdvCuttingTimelinePanel : UserControl, ICuttingDataProvider, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Longest cut AutoInsertNewCut inserts, starting at the cursor; the cut is also capped to
        /// end 10 units before the enclosing kept segment ends.
        /// </summary>
        private const int CUT_DELTA = 240;

        /// <summary>
        /// Advertising allows any number of cuts with cut and keep overlays. StartEnd uses entries
        /// 0 and 1 as a trim read from the item in SetItem. Splitting shows one marker and no
        /// overlays, and a click on the timeline moves that marker.
        /// </summary>
        public enum CuttingMode
        {
            md_Advertising = 0,
            md_StartEnd = 1,
            md_Splitting = 2
        };

        /// <summary>
        /// Runs on every change of Scale, including each frame of the SetScaleAnimation storyboard,
        /// so zooming stays anchored while it animates.
        /// </summary>
        public static void onScaleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdvCuttingTimelinePanel ctp = (AdvCuttingTimelinePanel)d;
            double oldState = (double)e.OldValue;
            double newState = (double)e.NewValue;
            // Non-positive scales are skipped; ScreenToTime divides by Scale.
            if (newState > 0)
            {
                // The anchor time is taken at the old scale, the panels are rescaled, and then the
                // view is scrolled so the anchor sits at the viewport centre at the new scale; the
                // three calls only work in this order.
                ctp.PushCursorPosition(oldState);
                ctp.HandleUpdateScale(newState);
                ctp.PopCursorPosition(newState);
            }
        }

        public static readonly DependencyProperty ScaleProperty
            = DependencyProperty.Register("Scale",
                                           typeof(double),
                                           typeof(AdvCuttingTimelinePanel),
                                           new PropertyMetadata(1.0, new PropertyChangedCallback(onScaleChangedCallback)));

        public delegate void ZoomChangedHandler(double fScale);
        public event ZoomChangedHandler OnZoomChanged;
        public delegate void SkipToTimeHandler(double fTime);
        public event SkipToTimeHandler OnSkipToTime;
        /// <summary>
        /// The listener moves the player by the given number of frames and returns the time it
        /// lands on, which SkipXFrames then gives to the cursor or the selected marker.
        /// </summary>
        public delegate double SkipXFramesHandler(int nFrameCount);
        public event SkipXFramesHandler OnSkipXFrames;
        /// <summary>
        /// bNewCutIsPossible is true only in advertising mode when the cursor lies strictly inside
        /// a kept segment, the same test AutoInsertNewCut uses before inserting.
        /// </summary>
        public delegate void CursorPositionChangedHandler(bool bIsVisible, bool bNewCutIsPossible, double fPosition);
        public event CursorPositionChangedHandler OnCursorPositionChanged;
        /// <summary>
        /// Raised by SkipXFrames with the selected marker index and the time it was moved to.
        /// </summary>
        public delegate void SelectedControlChangedHandler(int nSelectedControl, double fTime);
        public event SelectedControlChangedHandler OnSelectedControlChanged;

        /// <summary>
        /// Overlays over removed stretches: index 0 covers 0 to m_aTimes[0], index k+1 covers the
        /// gap after kept segment k, and the last one runs to the item's duration. Each can request
        /// its own deletion.
        /// </summary>
        private List<CuttingOverlayLeft> m_aCutOverlays = new List<CuttingOverlayLeft>();
        /// <summary>
        /// One overlay per kept segment, m_aTimes[2k] to m_aTimes[2k+1].
        /// </summary>
        private List<CuttingOverlayRight> m_aMovieOverlays = new List<CuttingOverlayRight>();
        /// <summary>
        /// One marker per m_aTimes entry, created in left/right pairs, so even indexes start kept
        /// segments and odd indexes end them.
        /// </summary>
        private List<MouseControl> m_aCuttingControls = new List<MouseControl>();
        /// <summary>
        /// Marker times in timeline units. Selection and moving indexes point into this list and
        /// into m_aCuttingControls alike.
        /// </summary>
        private List<double> m_aTimes = new List<double>();
        private InnerItemPanel m_ItemPanel;
        private TimelineBaseItem m_MovieObject;
        private MouseControl m_PositionControl;
        /// <summary>
        /// Time of the position cursor. It is kept while the cursor is hidden, and AutoInsertNewCut
        /// and zooming read it.
        /// </summary>
        private double m_fPositionControlPos;
        /// <summary>
        /// Marker indexes for the drag in progress, the flashing selection, and the last hover hit.
        /// -1 means none.
        /// </summary>
        private int m_nMovingControl, m_nSelectedCtrl, m_nControlAtMousePos;
        /// <summary>
        /// Item-panel x at the press, used for the drag-distance threshold.
        /// </summary>
        private double m_XScreenStartPosition;
        /// <summary>
        /// Becomes true only once the pointer has moved past the system drag distance, so a plain
        /// click on a marker seeks rather than moves it.
        /// </summary>
        private bool m_bIsMoving;
        private DispatcherTimer m_dragSkipToTimeTimer = new DispatcherTimer();
        /// <summary>
        /// Only the latest target survives; earlier ones are overwritten before the timer ticks.
        /// </summary>
        private double m_fDragSkipToTimeTarget;
        private CuttingMode m_Mode;
        /// <summary>
        /// Time that PushCursorPosition chooses and PopCursorPosition centres after a scale change.
        /// </summary>
        private double m_fWorldCenterOfZoom;
        /// <summary>
        /// Source length. RemoveCutAtIndex restores the tail marker to it, and SetItem sets it in
        /// StartEnd mode.
        /// </summary>
        private double m_fVideoSourceDuration;
        /// <summary>
        /// Pairs a mouse-up with a press in this control, so releases that started elsewhere are
        /// ignored.
        /// </summary>
        private bool m_bMouseDown = false;

        /// <summary>
        /// A removed stretch from fStartTime to fEndTime, in the same units as the marker times.
        /// </summary>
        public struct Cutting
        {
            public double fStartTime;
            public double fEndTime;
        };

        /// <summary>
        /// Filled by GetTimesStruct; nSelectedCut is one-based and stays 0 when no marker is
        /// selected.
        /// </summary>
        public struct TimesStruct
        {
            public double fOriginalMovieTime;
            public double fRemainingMovieTime;
            public double fTotalCuttingTime;
            public int nSelectedCut;
            public double fSelectedCutTime;
        };

        public AdvCuttingTimelinePanel()
        {
            this.m_Mode = CuttingMode.md_Advertising;
            InitializeComponent();
            this.m_fVideoSourceDuration = 0;
            innerScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            innerScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            innerScrollViewer.SizeChanged += new SizeChangedEventHandler(innerScrollViewer_SizeChanged);
            m_ItemPanel = new InnerItemPanel(false);
            // TryFindResource yields null when the key is absent, which leaves the item panel
            // without a background.
            m_ItemPanel.Background = (Brush)TryFindResource("AdvCuttingTimelinePanelItemPanelBackgroundBrush");
            m_ItemPanel.Height = GlobalDefines.timeline_height;
            Loaded += new System.Windows.RoutedEventHandler(CuttingTimelinePanel_Loaded);
            PreviewMouseMove += new System.Windows.Input.MouseEventHandler(CuttingTimelinePanel_PreviewMouseMove);
            PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(CuttingTimelinePanel_PreviewMouseUp);
            PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(CuttingTimelinePanel_PreviewMouseDown);
            MouseLeave += new System.Windows.Input.MouseEventHandler(AdvCuttingTimelinePanel_MouseLeave);
            PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(AdvCuttingTimelinePanel_MouseWheel);
            SizeChanged += new SizeChangedEventHandler(this_SizeChanged);

            // Only the item panel joins the stack panel. Markers, overlays and the cursor go into
            // ChildContainer and are placed by hand at time × Scale minus the scroll offset.
            InnerStackPanel.Children.Add(m_ItemPanel);
            // One-shot debounce: HandleSkipToTime restarts it on each request, and the tick stops
            // it after a single seek.
            m_dragSkipToTimeTimer.Interval = TimeSpan.FromMilliseconds(200);
            m_dragSkipToTimeTimer.Tick += new EventHandler(m_dragSkipToTimeTimer_Tick);
            m_fWorldCenterOfZoom = 0;
            m_MovieObject = null;
            // -1 means no marker is moving, selected or hovered.
            m_nMovingControl = -1;
            m_nSelectedCtrl = -1;
            m_nControlAtMousePos = -1;
            m_XScreenStartPosition = -1;
            m_bIsMoving = false;
        }

        /// <summary>
        /// Steps zoom in the 0–1 slider space of GetZoomScale. For example, Scale 7.6 gives 0.5, a
        /// wheel-up gives 0.58, and SetZoomScale turns that into 0.1 + 0.3364 × 30 ≈ 10.19.
        /// </summary>
        void AdvCuttingTimelinePanel_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double fCurScale = GetZoomScale();
            if (e.Delta > 0)
            {
                fCurScale += 0.08;
            }
            else
            {
                fCurScale -= 0.08;
            }
            // The slider value is held in 0.1–1, which gives Scale 0.4–30.1 before the Scale
            // setter applies the global limits.
            if (fCurScale > 1)
            {
                fCurScale = 1;
            }
            if (fCurScale < 0.1)
            {
                fCurScale = 0.1;
            }
            SetZoomScale(fCurScale);
        }

        /// <summary>
        /// Only stores the mode. Call it before SetItem so StartEnd trims are read and splitting
        /// builds its single marker.
        /// </summary>
        public void SetMode(CuttingMode Mode)
        {
            this.m_Mode = Mode;
        }

        /// <summary>
        /// Fires 200 ms after the last HandleSkipToTime, so a drag produces one seek when it pauses
        /// instead of one per mouse move.
        /// </summary>
        void m_dragSkipToTimeTimer_Tick(object sender, EventArgs e)
        {
            if (OnSkipToTime != null)
            {
                OnSkipToTime(m_fDragSkipToTimeTarget);
            }
            m_dragSkipToTimeTimer.Stop();
        }

        /// <summary>
        /// Content coordinates with no scroll offset: at Scale 2, x = 60 maps to time 30. Callers
        /// subtract HorizontalOffset themselves where a viewport position is needed.
        /// </summary>
        private double ScreenToTime(double fScreenPos)
        {
            return fScreenPos / Scale;
        }

        private double TimeToScreenVec(double fTime)
        {
            return fTime * Scale;
        }

        /// <summary>
        /// Same formula as TimeToScreenVec. This one is used for positions, the other for widths.
        /// </summary>
        private double TimeToScreenPos(double fTime)
        {
            return fTime * Scale;
        }

        /// <summary>
        /// True when x, in this control's coordinates, falls within the marker's current horizontal
        /// extent; the marker's origin is transformed up to this control.
        /// </summary>
        private bool IsNear(MouseControl ctrl, double xScreenPos)
        {
            Point ltPos = ctrl.TransformToAncestor(this).Transform(new Point(0, 0));
            return (ltPos.X <= xScreenPos) && (ltPos.X + ctrl.ActualWidth >= xScreenPos);
        }

        /// <summary>
        /// Loaded can run more than once, so the position cursor is created and added to
        /// ChildContainer only the first time; its hidden, non-hit-testable state is reset on every
        /// load.
        /// </summary>
        void CuttingTimelinePanel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            m_bMouseDown = false;
            bool bInitialAdd = (m_PositionControl == null);
            if (m_PositionControl == null)
            {
                m_PositionControl = new MouseControl(MouseControl.ControlType.ct_position);
            }
            m_PositionControl.Visibility = System.Windows.Visibility.Hidden;
            m_PositionControl.IsHitTestVisible = false;
            m_PositionControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            m_PositionControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            m_PositionControl.Height = 10;
            m_fPositionControlPos = 0;
            if (bInitialAdd)
            {
                ChildContainer.Children.Add(m_PositionControl);
            }
            // Fits the whole item into the current width and reports the resulting scale to zoom
            // listeners.
            ZoomToFit();
            if (OnZoomChanged != null)
            {
                OnZoomChanged(Scale);
            }
        }

        /// <summary>
        /// Selects the marker under the mouse, or none (-1), and records where a possible drag
        /// started, in item-panel coordinates like the moves that follow.
        /// </summary>
        void CuttingTimelinePanel_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_bMouseDown = true;
            double x = e.GetPosition(m_ItemPanel).X;
            m_nMovingControl = -1;
            // Takes the hover result from the most recent mouse move; pressing off every marker
            // clears the selection.
            m_nSelectedCtrl = m_nControlAtMousePos;
            m_bIsMoving = false;
            UpdateSelectedControl();
            m_nMovingControl = m_nSelectedCtrl;
            if (m_nMovingControl >= 0)
            {
                m_XScreenStartPosition = x;
            }
        }

        /// <summary>
        /// In splitting and StartEnd modes, adds the first item's VideoStartTime to entry 1, so
        /// marker time becomes a source time. It returns 0 when there are no times, no items, or
        /// the first item is not video.
        /// </summary>
        public double VideoEndTimeForPlayer
        {
            get
            {
                if (m_aTimes.Count == 0)
                {
                    return 0;
                }
                else if (m_Mode == CuttingMode.md_Splitting)
                {
                    List<ItemData> items = m_ItemPanel.GetAllItems();
                    if (items.Count == 0)
                    {
                        return 0;
                    }
                    VideoItemData videodata = items[0] as VideoItemData;
                    if (videodata == null)
                    {
                        return 0;
                    }
                    return videodata.VideoStartTime + m_aTimes[1];
                }
                else if (m_Mode == CuttingMode.md_StartEnd)
                {
                    List<ItemData> items = m_ItemPanel.GetAllItems();
                    if (items.Count == 0)
                    {
                        return 0;
                    }
                    VideoItemData videodata = items[0] as VideoItemData;
                    if (videodata == null)
                    {
                        return 0;
                    }
                    return videodata.VideoStartTime + m_aTimes[1];
                }
                // Advertising mode returns the raw end of the last kept segment.
                return m_aTimes[m_aTimes.Count - 1];
            }
        }

        /// <summary>
        /// Mirrors VideoEndTimeForPlayer, using entry 0 and the same fallbacks to 0.
        /// </summary>
        public double VideoStartTimeForPlayer
        {
            get
            {
                if (m_aTimes.Count == 0)
                {
                    return 0;
                }
                else if (m_Mode == CuttingMode.md_Splitting)
                {
                    List<ItemData> items = m_ItemPanel.GetAllItems();
                    if (items.Count == 0)
                    {
                        return 0;
                    }
                    VideoItemData videodata = items[0] as VideoItemData;
                    if (videodata == null)
                    {
                        return 0;
                    }
                    return videodata.VideoStartTime + m_aTimes[0];
                }
                else if (m_Mode == CuttingMode.md_StartEnd)
                {
                    List<ItemData> items = m_ItemPanel.GetAllItems();
                    if (items.Count == 0)
                    {
                        return 0;
                    }
                    VideoItemData videodata = items[0] as VideoItemData;
                    if (videodata == null)
                    {
                        return 0;
                    }
                    return videodata.VideoStartTime + m_aTimes[0];
                }
                return m_aTimes[0];
            }
        }

        public double VideoStartTime
        {
            get
            {
                if (m_aTimes.Count == 0)
                {
                    return 0;
                }
                else
                {
                    return m_aTimes[0];
                }
            }
            // An empty list gets its first entry, otherwise entry 0 is replaced. Set start before
            // end on an empty list: an end set first would be overwritten here.
            set
            {
                if (m_aTimes.Count == 0)
                {
                    m_aTimes.Add(value);
                }
                else
                {
                    m_aTimes[0] = value;
                }
            }
        }

        public double VideoSourceDuration
        {
            get
            {
                return this.m_fVideoSourceDuration;
            }
            set
            {
                this.m_fVideoSourceDuration = value;
            }
        }

        public double VideoEndTime
        {
            get
            {
                if (m_aTimes.Count == 0)
                {
                    return 0;
                }
                else
                {
                    return m_aTimes[m_aTimes.Count - 1];
                }
            }
            // Appends while fewer than two entries exist, so on an empty list this creates entry
            // 0. Otherwise it replaces the last entry.
            set
            {
                if (m_aTimes.Count < 2)
                {
                    m_aTimes.Add(value);
                }
                else
                {
                    m_aTimes[m_aTimes.Count - 1] = value;
                }
            }
        }

        /// <summary>
        /// Inserts end and then start at the same slot, just before the final entry. For example,
        /// [0, 100] with a cut 40–60 becomes [0, 40, 60, 100]; on an empty list the result is [40,
        /// 60].
        /// </summary>
        public void AddCut(Cutting cutting)
        {
            int position = Math.Max(0, m_aTimes.Count - 1);
            m_aTimes.Insert(position, cutting.fEndTime);
            m_aTimes.Insert(position, cutting.fStartTime);
        }

        /// <summary>
        /// Leaves only the first and the final entry, the start and the end time.
        /// </summary>
        public void ClearCuts()
        {
            // For example, [0, 40, 60, 100] drops index 1 twice and becomes [0, 100]; lists of two
            // or fewer entries are unchanged.
            while (m_aTimes.Count > 2)
            {
                m_aTimes.RemoveAt(1);
            }
        }

        /// <summary>
        /// Entries beyond the start and end, taken in pairs: four entries give 1 cut, and two or
        /// fewer give 0.
        /// </summary>
        public int CuttingCounts
        {
            get
            {
                return Math.Max(0, (m_aTimes.Count - 2) / 2);
            }
        }

        public Cutting GetCut(int nIndex)
        {
            Cutting ret = new Cutting();
            // Cut n spans entries 2n+1 to 2n+2; an out-of-range index returns a zeroed Cutting.
            if (m_aTimes.Count > (nIndex * 2 + 2))
            {
                ret.fStartTime = m_aTimes[nIndex * 2 + 1];
                ret.fEndTime = m_aTimes[nIndex * 2 + 2];
            }
            return ret;
        }

        /// <summary>
        /// Converts a content x to time, clamps it between the neighbouring markers, and converts
        /// back. For example, at Scale 2 with [0, 40, 60, 100], moving marker 1 to x = 150 gives
        /// time 75, which clamps to 60 and returns x = 120.
        /// </summary>
        private double GetBlockedTime(int nMovingControl, double fScreenXPos)
        {
            fScreenXPos = ScreenToTime(fScreenXPos);
            if (m_aTimes.Count == 0)
            {
                return 0;
            }
            else if (nMovingControl < 1)
            {
                // Marker 0 stays between 0 and entry 1.
                return TimeToScreenPos(Math.Min(Math.Max(0, fScreenXPos), m_aTimes[1]));
            }
            else if (nMovingControl >= m_aTimes.Count - 1)
            {
                // The last marker stays between the previous entry and the item's duration, so
                // m_MovieObject must be set.
                return TimeToScreenPos(Math.Min(Math.Max(m_aTimes[m_aTimes.Count - 2], fScreenXPos), m_MovieObject.Data.Duration));
            }
            return TimeToScreenPos(Math.Min(Math.Max(m_aTimes[nMovingControl - 1], fScreenXPos), m_aTimes[nMovingControl + 1]));
        }

        void AdvCuttingTimelinePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Advertising mode keeps the cursor shown after the pointer leaves, so
            // AutoInsertNewCut still has a visible position to cut at.
            if (m_Mode != CuttingMode.md_Advertising)
            {
                m_PositionControl.Visibility = Visibility.Hidden;
            }
        }

        void CuttingTimelinePanel_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Keeps the time ruler in step with any scrolling since the last move.
            innerTimePanel.SetOffset(innerScrollViewer.HorizontalOffset);
            if (m_nMovingControl >= 0)
            {
                Point pos = e.GetPosition(m_ItemPanel);
                double x = pos.X;
                if (!m_bIsMoving && Math.Abs(x - m_XScreenStartPosition) > SystemParameters.MinimumHorizontalDragDistance)
                {
                    // The drag has really started: the position cursor is hidden and listeners are
                    // told.
                    UpdatePositionControl(false, 0, true, false);
                    m_bIsMoving = true;
                }
                if (m_bIsMoving)
                {
                    // A dragged marker never passes its neighbours, which keeps m_aTimes in order.
                    x = this.GetBlockedTime(m_nMovingControl, x);
                    this.ChangeCuttingCtrlPos(m_nMovingControl, x);
                }
            }
            else
            {
                // With the button held over no marker, the cursor is only redrawn against the
                // current scroll offset; its time does not change.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    double x = m_fPositionControlPos;
                    x *= Scale;
                    x -= innerScrollViewer.HorizontalOffset;
                    m_PositionControl.RenderTransform = new TranslateTransform(x - (m_PositionControl.DesiredSize.Width / 2), 0);
                    m_PositionControl.Visibility = ((x >= 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
                    UpdateOverlays();
                }
                else
                {
                    // Hover hit test. The first marker in list order whose extent contains the
                    // pointer wins, and the result feeds the next mouse-down.
                    m_nControlAtMousePos = -1;
                    double x = e.GetPosition(m_ItemPanel).X;
                    // Markers are drawn at time × Scale minus the scroll offset, so the same
                    // offset is removed before comparing.
                    x -= innerScrollViewer.HorizontalOffset;
                    for (int i = 0; i < m_aCuttingControls.Count; i++)
                    {
                        if (IsNear(m_aCuttingControls[i], x))
                        {
                            m_nControlAtMousePos = i;
                            break;
                        }
                    }
                    if (m_nControlAtMousePos >= 0)
                    {
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.ScrollWE;
                    }
                    else
                    {
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        /// <summary>
        /// Restarting the timer discards any pending target. Only a request left alone for 200 ms
        /// reaches OnSkipToTime.
        /// </summary>
        private void HandleSkipToTime(double fTime)
        {
            m_dragSkipToTimeTimer.Stop();
            m_fDragSkipToTimeTarget = fTime;
            m_dragSkipToTimeTimer.Start();
        }

        void CuttingTimelinePanel_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!m_bMouseDown)
            {
                return;
            }
            m_bMouseDown = false;
            // A click on a marker without dragging hides the cursor and seeks to that marker's
            // time.
            if (!m_bIsMoving && m_nSelectedCtrl >= 0 && m_nSelectedCtrl < m_aTimes.Count)
            {
                UpdatePositionControl(false, 0, true, false);
                this.HandleSkipToTime(m_aTimes[m_nSelectedCtrl]);
            }
            // A click on empty timeline in splitting mode moves the single marker there and
            // selects it. In the other modes it shows the cursor there, notifies listeners and
            // seeks.
            if (m_nSelectedCtrl < 0)
            {
                // Item-panel x maps straight to time through ScreenToTime, with no scroll offset
                // removed.
                double timePos = ScreenToTime(e.GetPosition(m_ItemPanel).X);
                if (m_Mode == CuttingMode.md_Splitting)
                {
                    m_nSelectedCtrl = 0;
                    ChangeCuttingCtrlPos(0, TimeToScreenPos(timePos));
                    UpdateSelectedControl();
                }
                else
                {
                    UpdatePositionControl(true, timePos, true, false);
                }
            }
            // Clears drag state whichever branch ran, so the next mouse move goes back to hover
            // testing.
            m_bIsMoving = false;
            m_nMovingControl = -1;
        }

        /// <summary>
        /// In splitting mode the position cursor is the split marker itself, so a shown time is
        /// written to entry 0; hiding leaves the marker where it is.
        /// </summary>
        private void UpdatePositionControl(bool bVisible, double fTime, bool bNotifyListeners, bool bNoSkipToTime)
        {
            if (m_Mode == CuttingMode.md_Splitting)
            {
                if (bVisible)
                {
                    updateOverlays(0, TimeToScreenPos(fTime));
                }
                return;
            }
            // Hiding always raises OnCursorPositionChanged, whatever bNotifyListeners says.
            if (!bVisible)
            {
                m_PositionControl.Visibility = Visibility.Hidden;
                if (OnCursorPositionChanged != null)
                {
                    OnCursorPositionChanged(bVisible, false, 0);
                }
            }
            else
            {
                m_PositionControl.Height = GetCursorHeight();
                m_PositionControl.Visibility = Visibility.Visible;
                // Centres the cursor on its time within the viewport.
                m_PositionControl.RenderTransform = new TranslateTransform(TimeToScreenPos(fTime) - innerScrollViewer.HorizontalOffset - (m_PositionControl.DesiredSize.Width / 2), 0);
                m_fPositionControlPos = fTime;
                if (bNotifyListeners)
                {
                    bool bPossible = false;
                    // Scans kept segments in order, stopping at the first that starts after fTime.
                    // For example, with [0, 40, 60, 100], t = 50 gives false because segment
                    // 60–100 starts later, while t = 70 gives true.
                    if (m_Mode == CuttingMode.md_Advertising)
                    {
                        for (int i = 0; i < (m_aTimes.Count >> 1); i++)
                        {
                            if (m_aTimes[i * 2] > fTime)
                            {
                                bPossible = false;
                                break;
                            }
                            else if ((m_aTimes[i * 2] < fTime) && (m_aTimes[i * 2 + 1] > fTime))
                            {
                                bPossible = true;
                                break;
                            }
                        }
                    }
                    // SkipXFrames passes true here because the player has already moved.
                    if (!bNoSkipToTime)
                    {
                        this.HandleSkipToTime(fTime);
                    }
                    if (OnCursorPositionChanged != null)
                    {
                        OnCursorPositionChanged(bVisible, bPossible, fTime);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the marker's time, redraws, and schedules a debounced seek to it.
        /// </summary>
        private void ChangeCuttingCtrlPos(int nCtrlNumb, double fScreenXPos)
        {
            this.updateOverlays(nCtrlNumb, fScreenXPos);
            this.HandleSkipToTime(ScreenToTime(fScreenXPos));
        }

        /// <summary>
        /// Does not clamp. The drag and GotoTime paths pass positions already bounded by
        /// GetBlockedTime.
        /// </summary>
        private void updateOverlays(int nCtrlNumb, double fScreenXPos)
        {
            m_aTimes[nCtrlNumb] = ScreenToTime(fScreenXPos);
            UpdateOverlays();
        }

        void innerScrollViewer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Markers and the cursor span both the ruler and the item row, so their height follows
        /// this control's size.
        /// </summary>
        void this_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (m_MovieObject != null)
            {
                for (int count = 0; count < m_aCuttingControls.Count; count++)
                {
                    m_aCuttingControls[count].Height = GetCursorHeight();
                }
                if (m_PositionControl != null)
                {
                    m_PositionControl.Height = GetCursorHeight();
                }
            }
        }

        /// <summary>
        /// m_MovieObject is kept, so InitOverlays resets the times to 0 and that item's full
        /// duration rather than emptying them.
        /// </summary>
        public void RemoveAllItems()
        {
            m_ItemPanel.RemoveAllItems();
            m_nMovingControl = -1;
            m_nSelectedCtrl = -1;
            InitOverlays();
            UpdateOverlays();
        }
        /// <summary>
        /// Replaces the shown item, rebuilds markers for the current mode, and seeks to fTimeToSkip
        /// after the debounce delay.
        /// </summary>
        public void SetItem(TimelineBaseItem item, double fTimeToSkip)
        {
            double fStartTime = 0;
            double fEndTime = 0;
            if (m_Mode == CuttingMode.md_StartEnd)
            {
                // StartEnd reads the item's current trim, then rewrites the item's own data to
                // cover the whole source, so the panel shows the full clip and the trim lives only
                // in the two markers.
                VideoItemData videodata = item.Data as VideoItemData;
                if (videodata != null)
                {
                    fStartTime = videodata.VideoStartTime;
                    fEndTime = videodata.VideoStartTime + videodata.Duration;
                    videodata.StartTime = 0;
                    videodata.VideoStartTime = 0;
                    videodata.Duration = videodata.VideoSourceDuration;
                    this.m_fVideoSourceDuration = videodata.VideoSourceDuration;
                    // An untrimmed item gets default markers at 10% and 90%. For example, a source
                    // of 100 gives a start of 10 and an end of 10 + 100 − 20 = 90.
                    if ((Math.Abs(fStartTime) < 0.01) && (Math.Abs(fEndTime - videodata.VideoSourceDuration) < 0.01))
                    {
                        double fNewStartAndEndOffset = videodata.VideoSourceDuration / 10.0;
                        fStartTime = fNewStartAndEndOffset;
                        fEndTime = fStartTime + videodata.VideoSourceDuration - (2.0 * fNewStartAndEndOffset);
                    }
                }
            }
            m_MovieObject = item;
            m_ItemPanel.RemoveAllItems();
            m_ItemPanel.InsertItem(item, m_ItemPanel.GetItemCount(), true);
            m_nMovingControl = -1;
            m_nSelectedCtrl = -1;
            // Resets the times to [0, duration] and resizes the marker and overlay lists before
            // the StartEnd trim overwrites entries 0 and 1.
            InitOverlays();
            if (m_Mode == CuttingMode.md_StartEnd)
            {
                m_aTimes[0] = fStartTime;
                m_aTimes[1] = fEndTime;
            }
            UpdateOverlays();
            this.HandleSkipToTime(fTimeToSkip);
        }

        private void HandleUpdateScale()
        {
            HandleUpdateScale(Scale);
        }

        /// <summary>
        /// Pushes the scale to the ruler and the item panel and reports it to zoom listeners.
        /// </summary>
        private void HandleUpdateScale(double fScale)
        {
            this.innerTimePanel.setScale(fScale);
            this.m_ItemPanel.setScale(fScale);
            if (OnZoomChanged != null)
            {
                OnZoomChanged(fScale);
            }
        }

        /// <summary>
        /// Runs before HandleUpdateScale rescales the item panel. It anchors on the cursor time
        /// when the cursor lies inside the viewport at the old scale, and otherwise on the time at
        /// the viewport centre.
        /// </summary>
        void PushCursorPosition(double fScale)
        {
            double x = m_fPositionControlPos * fScale;
            if ((x > 0) && (innerScrollViewer.HorizontalOffset < x) && ((innerScrollViewer.ViewportWidth + innerScrollViewer.HorizontalOffset) > x))
            {
                m_fWorldCenterOfZoom = m_fPositionControlPos;
            }
            else
            {
                double screenPos = (innerScrollViewer.ViewportWidth / 2) + innerScrollViewer.HorizontalOffset;
                m_fWorldCenterOfZoom = m_ItemPanel.ScreenToTime(screenPos);
            }
        }

        /// <summary>
        /// Scrolls so the anchor time lands at the viewport centre, then redraws the cursor, ruler
        /// and overlays at the new scale.
        /// </summary>
        void PopCursorPosition(double fScale)
        {
            double scaledPos = (m_ItemPanel.TimeToScreenPos(m_fWorldCenterOfZoom));
            double halfViewportWidth = innerScrollViewer.ViewportWidth / 2;
            double offset = scaledPos - halfViewportWidth;
            innerScrollViewer.ScrollToHorizontalOffset(offset);
            // ScrollToHorizontalOffset applies at the next layout pass. Forcing layout lets
            // HorizontalOffset be read back as the value actually accepted, which is clamped near
            // either end of the content.
            innerScrollViewer.UpdateLayout();
            offset = innerScrollViewer.HorizontalOffset;
            innerTimePanel.SetOffset(offset);
            double x = m_fPositionControlPos;
            x *= fScale;
            x -= offset;
            m_PositionControl.RenderTransform = new TranslateTransform(x - (m_PositionControl.DesiredSize.Width / 2), 0);
            // Visibility here depends only on position, so any x ≥ 0 shows the cursor.
            m_PositionControl.Visibility = ((x >= 0) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden);
            UpdateOverlays();
        }

        /// <summary>
        /// Brings controls and overlays in line with m_aTimes: Count/2 + 1 cut overlays, Count/2
        /// kept overlays and one marker per entry. For example, four entries give 3, 2 and 4.
        /// Surplus items are removed from the end.
        /// </summary>
        public void CorrectControlOverlayCounts()
        {
            if (m_Mode == CuttingMode.md_Splitting)
            {
                correctControlOverlayCountsSplitting();
                return;
            }
            while (m_aCutOverlays.Count > ((m_aTimes.Count >> 1) + 1))
            {
                ChildContainer.Children.Remove(m_aCutOverlays[m_aCutOverlays.Count - 1]);
                m_aCutOverlays.RemoveAt(m_aCutOverlays.Count - 1);
            }
            while (m_aCutOverlays.Count < ((m_aTimes.Count >> 1) + 1))
            {
                CuttingOverlayLeft extoverlay = new CuttingOverlayLeft();
                // Only cut overlays carry a delete action, which routes to RemoveCutAtIndex
                // through cuttingoverlay_DeleteClick.
                extoverlay.DeleteClick += new CuttingOverlayLeft.DeleteClickDelegate(cuttingoverlay_DeleteClick);
                extoverlay.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                extoverlay.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                m_aCutOverlays.Add(extoverlay);
                ChildContainer.Children.Add(extoverlay);
            }
            while (m_aMovieOverlays.Count > (m_aTimes.Count >> 1))
            {
                ChildContainer.Children.Remove(m_aMovieOverlays[m_aMovieOverlays.Count - 1]);
                m_aMovieOverlays.RemoveAt(m_aMovieOverlays.Count - 1);
            }
            while (m_aMovieOverlays.Count < (m_aTimes.Count >> 1))
            {
                CuttingOverlayRight movieoverlay = new CuttingOverlayRight();
                movieoverlay.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                movieoverlay.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                m_aMovieOverlays.Add(movieoverlay);
                ChildContainer.Children.Add(movieoverlay);
            }
            while (m_aCuttingControls.Count > m_aTimes.Count)
            {
                ChildContainer.Children.Remove(m_aCuttingControls[m_aCuttingControls.Count - 1]);
                m_aCuttingControls.RemoveAt(m_aCuttingControls.Count - 1);
            }
            // Markers are added two at a time, left type then right type, which keeps the type
            // alternation by index.
            while (m_aCuttingControls.Count < m_aTimes.Count)
            {
                MouseControl cuttingleftctrl = new MouseControl(MouseControl.ControlType.ct_cuttingleft);
                cuttingleftctrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                cuttingleftctrl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                m_aCuttingControls.Add(cuttingleftctrl);
                ChildContainer.Children.Add(cuttingleftctrl);
                MouseControl cuttingrightctrl = new MouseControl(MouseControl.ControlType.ct_cuttingright);
                cuttingrightctrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                cuttingrightctrl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                m_aCuttingControls.Add(cuttingrightctrl);
                ChildContainer.Children.Add(cuttingrightctrl);
            }
        }

        /// <summary>
        /// Splitting shows no overlays and exactly one marker for entry 0, even though m_aTimes
        /// still holds two entries.
        /// </summary>
        private void correctControlOverlayCountsSplitting()
        {
            while (m_aCutOverlays.Count > 0)
            {
                ChildContainer.Children.Remove(m_aCutOverlays[m_aCutOverlays.Count - 1]);
                m_aCutOverlays.RemoveAt(m_aCutOverlays.Count - 1);
            }
            while (m_aMovieOverlays.Count > 0)
            {
                ChildContainer.Children.Remove(m_aMovieOverlays[m_aMovieOverlays.Count - 1]);
                m_aMovieOverlays.RemoveAt(m_aMovieOverlays.Count - 1);
            }
            while (m_aCuttingControls.Count > 1)
            {
                ChildContainer.Children.Remove(m_aCuttingControls[m_aCuttingControls.Count - 1]);
                m_aCuttingControls.RemoveAt(m_aCuttingControls.Count - 1);
            }
            while (m_aCuttingControls.Count < 1)
            {
                MouseControl cuttingleftctrl = new MouseControl(MouseControl.ControlType.ct_cuttingleft);
                cuttingleftctrl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                cuttingleftctrl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                m_aCuttingControls.Add(cuttingleftctrl);
                ChildContainer.Children.Add(cuttingleftctrl);
            }
        }

        /// <summary>
        /// Without an item the list stays empty; otherwise it becomes [0, duration], with one kept
        /// segment and no cuts.
        /// </summary>
        private void InitOverlays()
        {
            m_aTimes.Clear();
            if (m_MovieObject != null)
            {
                m_aTimes.Add(0);
                m_aTimes.Add(m_MovieObject.Data.Duration);
            }
            CorrectControlOverlayCounts();
        }

        private void UpdateControlPosition(UserControl ctrl, double fTime)
        {
            // Centres the control on fTime within the viewport.
            ctrl.RenderTransform = new TranslateTransform(TimeToScreenPos(fTime) - innerScrollViewer.HorizontalOffset - (ctrl.DesiredSize.Width / 2), 0);
        }

        /// <summary>
        /// Places the overlay's left edge at fTime1 and sizes it to the span, using width 0 if
        /// fTime2 precedes fTime1. It returns true only when the position or width moved by more
        /// than 0.0001.
        /// </summary>
        private bool UpdateOverlayPosition(UserControl ctrl, double fTime1, double fTime2, bool bDebugOut)
        {
            TranslateTransform transform = new TranslateTransform(TimeToScreenPos(fTime1) - innerScrollViewer.HorizontalOffset, 0);
            double fWidth = TimeToScreenVec(Math.Max(0, fTime2 - fTime1));
            bool bKeepUnchanged = false;
            if (ctrl.RenderTransform is TranslateTransform)
            {
                bKeepUnchanged = (Math.Abs(((TranslateTransform)ctrl.RenderTransform).X - transform.X) < 0.0001) && (Math.Abs(((TranslateTransform)ctrl.RenderTransform).Y - transform.Y) < 0.0001)
                                       && (Math.Abs(fWidth - ctrl.Width) < 0.0001);
            }
            if (!bKeepUnchanged)
            {
                ctrl.RenderTransform = transform;
                ctrl.Width = fWidth;
            }
            // Callers restart an overlay's storyboard only on a real change, so redrawing
            // unchanged overlays does not replay it.
            return (!bKeepUnchanged);
        }

        /// <summary>
        /// Markers cover the ruler and the item row, while overlays start below the ruler and cover
        /// the item row only.
        /// </summary>
        private double GetCursorHeight()
        {
            return (m_ItemPanel.Height + innerTimePanel.Height);
        }

        private double GetOverlayHeight()
        {
            return m_ItemPanel.Height;
        }

        private double GetOverlayY()
        {
            return innerTimePanel.Height;
        }

        /// <summary>
        /// Expects the list sizes set by CorrectControlOverlayCounts; indexing m_aTimes by marker
        /// index needs at least as many times as markers.
        /// </summary>
        public void UpdateOverlays()
        {
            double fOverlayHeight = GetOverlayHeight();
            double fOverlayY = GetOverlayY();
            int i;
            for (i = 0; i < m_aCuttingControls.Count; i++)
            {
                m_aCuttingControls[i].Height = GetCursorHeight();
                UpdateControlPosition(m_aCuttingControls[i], m_aTimes[i]);
            }
            if (m_aCutOverlays.Count > 0)
            {
                m_aCutOverlays[0].Margin = new Thickness(0, fOverlayY, 0, 0);
                m_aCutOverlays[0].Height = fOverlayHeight;
                // The head cut runs from 0 to the first entry, so its label is that entry's value.
                m_aCutOverlays[0].SetTimestamp(m_aTimes[0]);
                if (UpdateOverlayPosition(m_aCutOverlays[0], 0, m_aTimes[0], true))
                {
                    m_aCutOverlays[0].StartCuttingStoryboard();
                }
            }
            double fCutEnd = 0;
            for (i = 0; i < m_aMovieOverlays.Count; i++)
            {
                m_aMovieOverlays[i].Margin = new Thickness(0, fOverlayY, 0, 0);
                m_aMovieOverlays[i].Height = fOverlayHeight;
                m_aCutOverlays[i + 1].Margin = new Thickness(0, fOverlayY, 0, 0);
                m_aCutOverlays[i + 1].Height = fOverlayHeight;
                UpdateOverlayPosition(m_aMovieOverlays[i], m_aTimes[(i * 2)], m_aTimes[(i * 2) + 1], false);
                // A cut runs from a kept segment's end to the next segment's start, or to the
                // duration after the last one. For example, [0, 40, 60, 100] with duration 120
                // gives cuts of 20 and 20.
                fCutEnd = ((i < (m_aMovieOverlays.Count - 1)) ? (m_aTimes[(i * 2) + 2]) : (m_MovieObject.Data.Duration));
                m_aCutOverlays[i + 1].SetTimestamp(fCutEnd - m_aTimes[(i * 2) + 1]);
                if (UpdateOverlayPosition(m_aCutOverlays[i + 1], m_aTimes[(i * 2) + 1], fCutEnd, false))
                {
                    m_aCutOverlays[i + 1].StartCuttingStoryboard();
                }
            }
        }

        void UpdateSelectedControl()
        {
            for (int count = 0; count < m_aCuttingControls.Count; count++)
            {
                // Exactly the selected marker flashes; -1 turns every marker off.
                m_aCuttingControls[count].EnableFlash(count == m_nSelectedCtrl);
            }
        }

        /// <summary>
        /// Wraps around: from 0, or from none (-1), it goes to the last marker. It then seeks to
        /// the newly selected time.
        /// </summary>
        public void SelectPrevCursor()
        {
            m_nSelectedCtrl--;
            if (m_nSelectedCtrl < 0)
            {
                m_nSelectedCtrl = (m_aCuttingControls.Count - 1);
            }
            UpdateSelectedControl();
            this.HandleSkipToTime(m_aTimes[m_nSelectedCtrl]);
        }

        /// <summary>
        /// Wraps from the last marker back to 0; with no selection it starts at 0.
        /// </summary>
        public void SelectNextCursor()
        {
            m_nSelectedCtrl++;
            if (m_nSelectedCtrl >= m_aCuttingControls.Count)
            {
                m_nSelectedCtrl = 0;
            }
            UpdateSelectedControl();
            this.HandleSkipToTime(m_aTimes[m_nSelectedCtrl]);
        }

        /// <summary>
        /// Moves whatever is active to fPosition. The cursor wins when no marker is selected and it
        /// is visible; otherwise marker 0 is selected when needed and the selected marker moves,
        /// bounded by its neighbours.
        /// </summary>
        public void GotoTime(double fPosition)
        {
            if ((m_nSelectedCtrl < 0) && (m_PositionControl != null) && (m_PositionControl.Visibility == System.Windows.Visibility.Visible))
            {
                UpdatePositionControl(true, fPosition, true, false);
                return;
            }
            else if (m_Mode == CuttingMode.md_Splitting)
            {
                m_nSelectedCtrl = 0;
                UpdateSelectedControl();
            }
            else if ((m_Mode == CuttingMode.md_StartEnd) || (m_Mode == CuttingMode.md_Advertising))
            {
                if ((m_nSelectedCtrl < 0) && (m_aCuttingControls.Count > 0))
                {
                    m_nSelectedCtrl = 0;
                    UpdateSelectedControl();
                }
            }
            if (m_nSelectedCtrl >= 0)
            {
                double fTime = GetBlockedTime(m_nSelectedCtrl, TimeToScreenPos(fPosition));
                ChangeCuttingCtrlPos(m_nSelectedCtrl, fTime);
                // Repeats the seek already scheduled by ChangeCuttingCtrlPos; with the debounce
                // this just restarts the same 200 ms wait.
                HandleSkipToTime(ScreenToTime(fTime));
            }
        }

        /// <summary>
        /// The player does the frame stepping through OnSkipXFrames and returns the new time, which
        /// is then given to the visible cursor or the selected marker.
        /// </summary>
        public void SkipXFrames(int nFrameCount, bool bNotifyListeners)
        {
            if (m_nSelectedCtrl < 0)
            {
                if ((m_PositionControl.Visibility == System.Windows.Visibility.Visible) && (OnSkipXFrames != null))
                {
                    double fResultTime = OnSkipXFrames(nFrameCount);
                    // The skip flag is set because the player has already moved to fResultTime.
                    UpdatePositionControl(true, fResultTime, bNotifyListeners, true);
                }
            }
            else
            {
                double fResultTime = OnSkipXFrames(nFrameCount);
                // The returned time is written to the selected entry as given.
                updateOverlays(m_nSelectedCtrl, TimeToScreenPos(fResultTime));
                if (OnSelectedControlChanged != null)
                {
                    OnSelectedControlChanged(m_nSelectedCtrl, fResultTime);
                }
            }
        }

        /// <summary>
        /// Sums kept segments for the remaining time and takes the rest as cut time. For example,
        /// [0, 40, 60, 100] with duration 120 gives 80 remaining and 40 cut.
        /// </summary>
        public TimesStruct GetTimesStruct()
        {
            TimesStruct ret = new TimesStruct();
            ret.fOriginalMovieTime = m_MovieObject != null ? m_MovieObject.Data.Duration : 0;
            ret.fRemainingMovieTime = 0;
            ret.fSelectedCutTime = 0;
            ret.fTotalCuttingTime = 0;
            ret.nSelectedCut = 0;
            if (ret.fOriginalMovieTime > 0)
            {
                for (int i = 0; i < (m_aTimes.Count >> 1); i++)
                {
                    ret.fRemainingMovieTime += (m_aTimes[(i * 2) + 1] - m_aTimes[(i * 2)]);
                }
                ret.fTotalCuttingTime = ret.fOriginalMovieTime - ret.fRemainingMovieTime;
                if (m_nSelectedCtrl >= 0)
                {
                    // A one-based number for display; fSelectedCutTime is the length of the cut
                    // next to that marker.
                    ret.nSelectedCut = m_nSelectedCtrl + 1;
                    if (m_nSelectedCtrl == 0)
                    {
                        ret.fSelectedCutTime = m_aTimes[0];
                    }
                    else if (m_nSelectedCtrl == (m_aCuttingControls.Count - 1))
                    {
                        ret.fSelectedCutTime = m_MovieObject.Data.Duration - m_aTimes[m_aTimes.Count - 1];
                    }
                    else
                    {
                        // Maps either marker bordering an inner cut to that cut's start entry. For
                        // example, in [0, 40, 60, 100], markers 1 and 2 both give index 1 and a
                        // length of 60 − 40 = 20.
                        int idx = (m_nSelectedCtrl % 2 == 0) ? (m_nSelectedCtrl - 1) : m_nSelectedCtrl;
                        ret.fSelectedCutTime = m_aTimes[idx + 1] - m_aTimes[idx];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Splits the kept segment strictly containing the visible cursor with a cut starting at
        /// the cursor. Nothing happens when the cursor is hidden or sits in a cut.
        /// </summary>
        public void AutoInsertNewCut()
        {
            if (m_PositionControl.Visibility == System.Windows.Visibility.Visible)
            {
                for (int i = 0; i < (m_aTimes.Count >> 1); i++)
                {
                    if (m_aTimes[i * 2] > m_fPositionControlPos)
                    {
                        break;
                    }
                    if ((m_aTimes[i * 2] < m_fPositionControlPos) && (m_aTimes[i * 2 + 1] > m_fPositionControlPos))
                    {
                        // For example, segment 0–1000 with the cursor at 300 gives an end of
                        // min(540, 990) = 540 and the list [0, 300, 540, 1000]. At 995 the end
                        // would be 990, so no cut is made.
                        double fEnd = Math.Min(m_fPositionControlPos + CUT_DELTA, m_aTimes[i * 2 + 1] - 10);
                        if (fEnd >= m_fPositionControlPos)
                        {
                            // After insertion the next segment starts past the cursor, so the loop
                            // breaks on its next pass and at most one cut is added.
                            m_aTimes.Insert(i * 2 + 1, fEnd);
                            m_aTimes.Insert(i * 2 + 1, m_fPositionControlPos);
                            CorrectControlOverlayCounts();
                            UpdateOverlays();
                            UpdatePositionControl(false, 0, true, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the clicked overlay's index, which RemoveCutAtIndex reads as a cut number.
        /// </summary>
        private void cuttingoverlay_DeleteClick(CuttingOverlayLeft sender)
        {
            for (int i = 0; i < m_aCutOverlays.Count; i++)
            {
                if (m_aCutOverlays[i] == sender)
                {
                    RemoveCutAtIndex(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Index 0 is the head cut and is removed by moving the start back to 0. Index Count/2 is
        /// the tail cut and moves the end to the source duration. Any other index deletes that
        /// cut's two entries, merging its neighbours.
        /// </summary>
        public void RemoveCutAtIndex(int i)
        {
            if (i == 0)
            {
                m_aTimes[0] = 0;
            }
            else if ((2 * i) == m_aTimes.Count)
            {
                m_aTimes[m_aTimes.Count - 1] = m_fVideoSourceDuration;
            }
            else
            {
                m_nSelectedCtrl = -1;
                // Removing the same index twice drops the cut's start and end. For example, [0,
                // 40, 60, 100] with i = 1 becomes [0, 100].
                m_aTimes.RemoveAt(i * 2 - 1);
                m_aTimes.RemoveAt(i * 2 - 1);
            }
            CorrectControlOverlayCounts();
            UpdateOverlays();
            UpdatePositionControl(false, 0, true, false);
            UpdateSelectedControl();
        }

        /// <summary>
        /// Only inner markers qualify; the first and last markers bound the whole clip and stay.
        /// </summary>
        public void RemoveSelectedCut()
        {
            if ((m_nSelectedCtrl > 0) && (m_nSelectedCtrl < (m_aCuttingControls.Count - 1)))
            {
                // Even markers start a kept segment, so the cut before them begins at n − 1, while
                // odd markers are a cut's start. For example, marker 2 in [0, 40, 60, 100] removes
                // index 1 twice.
                int i = (m_nSelectedCtrl % 2 == 0) ? (m_nSelectedCtrl - 1) : m_nSelectedCtrl;
                m_aTimes.RemoveAt(i);
                m_aTimes.RemoveAt(i);
                m_nSelectedCtrl = -1;
                CorrectControlOverlayCounts();
                UpdateOverlays();
                UpdatePositionControl(false, 0, true, false);
                UpdateSelectedControl();
            }
        }

        /// <summary>
        /// Shows the cursor without seeking, then notifies listeners with bNewCutIsPossible always
        /// false.
        /// </summary>
        public void SetCursorPosition(double fPosition, bool bNotifyListeners)
        {
            UpdatePositionControl(true, fPosition, false, false);
            if (OnCursorPositionChanged != null)
            {
                OnCursorPositionChanged(true, false, fPosition);
            }
        }

        /// <summary>
        /// Returns the selected marker's time, else the visible cursor's time, else 0.
        /// </summary>
        public double GetCursorPosition()
        {
            if (m_nSelectedCtrl < 0)
            {
                if (m_PositionControl.Visibility == System.Windows.Visibility.Visible)
                {
                    return m_fPositionControlPos;
                }
                else
                {
                    return 0;
                }
            }
            return m_aTimes[m_nSelectedCtrl];
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            // Clamped to the global limits and then animated, so the getter keeps returning the
            // old value until the storyboard advances.
            set { SetScaleAnimation(Math.Min(GlobalDefines.MaxPanelScaleValue, Math.Max(GlobalDefines.MinPanelScaleValue, value))); }
        }

        /// <summary>
        /// Animates Scale from its current value to the target over 200 ms with a cubic ease. Each
        /// frame passes through onScaleChangedCallback, which rescales and re-centres.
        /// </summary>
        public void SetScaleAnimation(double fTargetScale)
        {
            Storyboard sb = new Storyboard();
            DependencyProperty[] propertyChain = new DependencyProperty[]
                                                     {
                                                         ScaleProperty
                                                     };
            DoubleAnimationUsingKeyFrames dad = new DoubleAnimationUsingKeyFrames();
            PropertyPath pp = new PropertyPath("(0)", propertyChain);
            Storyboard.SetTargetProperty(dad, pp);

            EasingDoubleKeyFrame edkf0 =
                new EasingDoubleKeyFrame(fTargetScale, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 200)));
            edkf0.EasingFunction = new CubicEase();

            dad.KeyFrames.Add(edkf0);
            dad.AutoReverse = false;

            sb.Children.Add(dad);
            // Scale01 listeners are told once, when the animation ends, not on every frame.
            sb.Completed += (s, e) => { firePropertyChanged("Scale01"); };
            this.BeginStoryboard(sb);
        }

        public void ZoomPlus()
        {
            // ZoomPlus and ZoomMinus multiply by 4/3 and 3/4, so one of each returns to the same
            // target.
            Scale *= 1.3333333333333333;
        }

        public void ZoomToFit()
        {
            // Scale that makes the item panel's total duration exactly fill the control's width.
            Scale = ActualWidth / m_ItemPanel.GetTotalDuration();
            UpdateOverlays();
            HandleUpdateScale();
        }

        public void ZoomMinus()
        {
            Scale *= 0.75;
        }

        /// <summary>
        /// Quadratic map from slider space to Scale: 0 gives 0.1, 0.5 gives 7.6 and 1 gives 30.1.
        /// GetZoomScale is its inverse.
        /// </summary>
        public void SetZoomScale(double fFactor)
        {
            Scale = 0.1 + ((fFactor * fFactor) * 30);
        }

        public double GetZoomScale()
        {
            return Math.Sqrt((Scale - 0.1) / 30);
        }

        /// <summary>
        /// The slider-space view of Scale, bindable through INotifyPropertyChanged.
        /// </summary>
        public double Scale01
        {
            get { return GetZoomScale(); }
            set { SetZoomScale(value); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void firePropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sName));
            }
        }
    }
}
