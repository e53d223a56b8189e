/*
 * Hosts a horizontally scrolling, zoomable timeline made of a drag-and-drop item track, a time
 * ruler and two overlay markers: one follows the mouse and one shows the playhead cursor. The
 * cursor is stored as a time value under a lock. It becomes a screen position by multiplying by
 * Scale (pixels per time unit) and subtracting the scroll offset. Scale is a dependency property
 * that this class changes through a 200 ms animation, and every change re-anchors the view around
 * the cursor or the viewport centre. Item edits go to the drag panel and then refit the zoom to
 * the total duration, unless a BeginUpdate/EndUpdate batch is open or the user has zoomed by hand.
 */
namespace MovieStudio.TimelinePanel
{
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
using MovieStudio.TimelinePanel.InnerItems;
using MovieStudio.Controls;
using ItemData = MovieStudio.Interop.ItemData;


/// <summary>
/// Interaction logic for TimelinePanel.xaml
/// </summary>
public partial class TimelinePanel : UserControl, ICursorHandlingProvider, INotifyPropertyChanged
{

    /// <summary>
    /// Pixels per time unit, defaulting to 1.0. The change callback runs on each effective value
    /// change, including every frame of the scale animation, so the view is re-anchored
    /// continuously while zooming.
    /// </summary>
    public static readonly DependencyProperty ScaleProperty =
        DependencyProperty.Register(
           "Scale",
           typeof(double),
           typeof(TimelinePanel),
           new PropertyMetadata(1.0, onScaleChangedCallback));
    
    /// <summary>
    /// Zero or negative scales are ignored. Otherwise the anchor is measured at the old scale, the
    /// ruler and track are rescaled, and the scroll offset is then restored at the new scale. The
    /// Push/Pop pair must bracket HandleUpdateScale in exactly this order.
    /// </summary>
    public static void onScaleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        TimelinePanel panel = d as TimelinePanel; 
        
        double fOldScale = (double)e.OldValue;
        double fNewScale = (double)e.NewValue;


        if (fNewScale > 0)
        {
            panel.PushCursorPosition(fOldScale);
            panel.HandleUpdateScale(fNewScale);
            panel.PopCursorPosition(fNewScale);
        }
    }

    // --------------------------------------------------------------------
    // - EVENT handling
    // --------------------------------------------------------------------

    public delegate bool    CursorPositionChangedHandler(double fPosition);
    /// <summary>
    /// Listeners can veto the cursor move by returning false, in which case UpdateCursorPosition
    /// leaves the playhead where it was. With several subscribers, only the last one's return value
    /// counts.
    /// </summary>
    public event            CursorPositionChangedHandler OnCursorPositionChanged;

    public delegate void    MousePositionChangedHandler(Point ptPosition);
    public event            MousePositionChangedHandler OnMousePositionChanged;

    public delegate void    UpdateHandler(bool bBeginUpdate);
    public event            UpdateHandler OnUpdateChanged;

    public delegate void    ItemsChangedHandler();
    public event            ItemsChangedHandler OnItemsChanged;

    public delegate void    ZoomChangedHandler(double fScale);
    public event            ZoomChangedHandler OnZoomChanged;

    /// <summary>
    /// Raised with the item, a time offset inside that item, and the command. The offset has
    /// already been forced into the item's duration by m_DragDropPanel_OnItemAction.
    /// </summary>
    public delegate bool    ItemActionHandler(ItemData.ItemData item, double fTimeOnItem, MovieStudio.Classes.MainCommands command);
    public event            ItemActionHandler OnItemAction;

    

    // --------------------------------------------------------------------
    // - member
    // --------------------------------------------------------------------

    InnerDragDropPanel                  m_DragDropPanel                     = null;
    

    /// <summary>
    /// Playhead position in time units, not pixels. Every read and write in this class goes through
    /// m_PositionLock.
    /// </summary>
    double                              m_fCursorPosition                   = 0;
    object                              m_PositionLock                      = new object();

    /// <summary>
    /// mouseControl tracks the pointer and positionControl marks the playhead. Both sit in
    /// ChildContainer as overlays.
    /// </summary>
    MouseControl                        mouseControl                        = null;
    MouseControl                        positionControl                     = null;

    /// <summary>
    /// Time value that should stay at the viewport centre across a scale change. PushCursorPosition
    /// sets it and PopCursorPosition consumes it.
    /// </summary>
    double                              m_fWorldCenterOfZoom                = 0;
    /// <summary>
    /// True between BeginUpdate and EndUpdate. While it is set, item edits skip the per-edit
    /// autoscale.
    /// </summary>
    bool                                m_bBlockUpdate                      = false;
    /// <summary>
    /// Set by any user zoom, and it stops UpdateAutoscale from refitting. ZoomFit bypasses it only
    /// temporarily, and deleting the last item or RemoveAllItems clears it.
    /// </summary>
    bool                                m_bManualZoomChange                 = false;
    /// <summary>
    /// Latch for AutoUpdatePreview. Once set, that method returns without notifying cursor
    /// listeners.
    /// </summary>
    bool                                m_bAutoUpdatePreview                = false;
    /// <summary>
    /// True while the playhead is being dragged, from a press near it until the next mouse-up.
    /// </summary>
    bool                                m_bInCursorEditing                  = false;
    /// <summary>
    /// Playhead position in track pixels captured at drag start, used to restore the cursor when
    /// the drag is released outside the track. It is -1 until the first drag.
    /// </summary>
    double                              m_fLastCursorPosition               = -1;

    public double Scale
    {
        get
        {

            // Returns the current effective value, which during an animation is the in-between
            // value rather than the target.
            return (double)base.GetValue(ScaleProperty);

        }
        set
        {
            // Clamps into the global min/max range and animates towards it instead of setting the
            // property. Reading Scale right after assigning it still returns the old or partly
            // animated value.
            this.SetScaleAnimation(Math.Min(Classes.GlobalDefines.MaxPanelScaleValue, Math.Max(Classes.GlobalDefines.MinPanelScaleValue, value)));

        }
    }

    /// <summary>
    /// Builds a one-keyframe storyboard that eases Scale to the target over 200 ms with a cubic
    /// curve. Starting a new storyboard on the same property replaces the running one from its
    /// current value, so quick wheel steps or button presses chain smoothly.
    /// </summary>
    public void SetScaleAnimation(double fTargetScale)
    {
        Storyboard storyboard = new Storyboard();
        System.Windows.DependencyProperty[] propertyChain = new System.Windows.DependencyProperty[]
        {
            TimelinePanel.ScaleProperty
        };
        DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
        PropertyPath path = new PropertyPath("(0)", propertyChain);
        Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, path);
        EasingDoubleKeyFrame easingDoubleKeyFrame = new EasingDoubleKeyFrame(fTargetScale, KeyTime.FromTimeSpan(System.TimeSpan.FromMilliseconds(200.0)));
        easingDoubleKeyFrame.EasingFunction = new CubicEase();
        doubleAnimationUsingKeyFrames.KeyFrames.Add(easingDoubleKeyFrame);
        doubleAnimationUsingKeyFrames.AutoReverse = false;
        storyboard.Children.Add(doubleAnimationUsingKeyFrames);
        storyboard.Completed += delegate (object s, EventArgs e)
        {
            // Scale01 is derived from Scale, so bindings are told to re-read it once the animated
            // value has settled.
            firePropertyChanged("Scale01");
        };
        this.BeginStoryboard(storyboard);
    }

    public void SetDraggingAllowed(bool bAllowed)
    {
        m_DragDropPanel.DraggingAllowed = bAllowed;
    }

    public void GotoTime(double fPosition)
    {
        this.SetCursorPosition(fPosition, true);
    }

    /// <summary>
    /// Advances the cursor by nFrameCount times the ratio FrameRateNum / FrameRateDen from the
    /// settings. Negative counts move it backwards, and the result is not clamped at zero.
    /// </summary>
    public void SkipXFrames(int nFrameCount, bool bNotifyListeners)
    {
        double fCurrentTime = 0;
        lock (m_PositionLock)
        {
            fCurrentTime = m_fCursorPosition;
        }

        double frDuration = MainWindow.Instance.Settings.FrameRateNum / (double)MainWindow.Instance.Settings.FrameRateDen;
        double fJumpDuration = nFrameCount * frDuration;
        double fDestinationTime = fCurrentTime + fJumpDuration;
        this.SetCursorPosition(fDestinationTime, bNotifyListeners);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void firePropertyChanged(string sName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(sName));
    }


    /// <summary>
    /// Normalised zoom for a slider, computed from Scale by GetZoomScale. The setter notifies right
    /// away and again when the animation completes.
    /// </summary>
    public double Scale01
    {
        get
        {
            return GetZoomScale();
         
        }
        set
        {
            this.SetZoomScale(value);
            firePropertyChanged("Scale01");
        }
    }


    /// <summary>
    /// The track is created in code and placed in InnerStackPanel. The two markers are overlays
    /// that are not hit-testable, so clicks pass through them to the track and ruler.
    /// </summary>
    public TimelinePanel()
    {
        InitializeComponent();

        innerScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
        // Vertical scrolling is hidden because the track has a fixed height taken from
        // GlobalDefines.timeline_height.
        innerScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

        m_DragDropPanel = new InnerDragDropPanel(innerScrollViewer, this);
        m_DragDropPanel.Background = (System.Windows.Media.Brush)this.TryFindResource("AdvCuttingTimelinePanelItemPanelBackgroundBrush");
        m_DragDropPanel.OnItemOrganizedHandler += m_DragDropPanel_OnOrganizeItem;
        m_DragDropPanel.Height = Classes.GlobalDefines.timeline_height;

        m_DragDropPanel.OnItemAction += m_DragDropPanel_OnItemAction;

        m_DragDropPanel.OnDragDropState += m_DragDropPanel_OnDragDropState;

        this.Loaded += new RoutedEventHandler(TimelinePanel_Loaded);
        this.PreviewMouseMove += new MouseEventHandler(TimelinePanel_PreviewMouseMove);
        this.PreviewMouseUp += new MouseButtonEventHandler(TimelinePanel_PreviewMouseUp);
        this.PreviewMouseDown += new MouseButtonEventHandler(TimelinePanel_PreviewMouseDown);
        this.PreviewMouseWheel += new MouseWheelEventHandler(TimelinePanel_PreviewMouseWheel);
        
        this.MouseLeave += new MouseEventHandler(TimelinePanel_MouseLeave);

        innerScrollViewer.SizeChanged += new SizeChangedEventHandler(innerScrollViewer_SizeChanged);
        InnerStackPanel.Children.Add(m_DragDropPanel);

        mouseControl = new MouseControl(MouseControl.ControlType.ct_mouse);
        positionControl = new MouseControl(MouseControl.ControlType.ct_position);

        mouseControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        mouseControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;

        positionControl.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        positionControl.VerticalAlignment = System.Windows.VerticalAlignment.Top;

        ChildContainer.Children.Add(mouseControl);
        ChildContainer.Children.Add(positionControl);

        mouseControl.IsHitTestVisible = false;
        positionControl.IsHitTestVisible = false;

        m_fWorldCenterOfZoom = 0;
        m_bBlockUpdate = false;
        m_bManualZoomChange = false;
        m_bAutoUpdatePreview = false;

        m_bInCursorEditing = false;
        
        m_fLastCursorPosition = -1;
    }

    /// <summary>
    /// Reacts to drag-and-drop phases from the track. The help overlay is shown only for floating
    /// objects, but it is hidden at every drag end, and a drop refits the zoom.
    /// </summary>
    void m_DragDropPanel_OnDragDropState(InnerDragDropPanel.DragAndDropHandlerState state, bool bFloatingObject)
    {
        switch (state)
        {
            case InnerDragDropPanel.DragAndDropHandlerState.DragStart:
                {
                    if (bFloatingObject)
                    {
                        helpoverlaycontent.Content = new MovieStudio.Controls.DragDropHelpOverlay();
                        this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["ShowHelpOverlay"]);

                    }
                }
                break;
            case InnerDragDropPanel.DragAndDropHandlerState.DragEnd:
                {
                    this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["HideHelpOverlay"]);
                }
                break;
            case InnerDragDropPanel.DragAndDropHandlerState.ItemDropped:
                {
                    UpdateAutoscale();
                }
                break;
            default:
                {

                }
                break;
        }



    }

    /// <summary>
    /// Each wheel notch moves the normalised zoom by 0.08, clamped to 0.1..1.0. For example, 0.5
    /// becomes 0.58 on an upward notch. SetZoomScale marks this as a manual zoom, so autoscale
    /// stops refitting.
    /// </summary>
    private void TimelinePanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        double fVal = GetZoomScale();

        if (e.Delta > 0) {
            fVal += 0.08;
        }
        else {
            fVal -= 0.08;
        }

        if (fVal > 1.0)
            fVal = 1.0;
        if (fVal < 0.1)
            fVal = 0.1;

        SetZoomScale(fVal);
    }


    /// <summary>
    /// Chooses the offset inside the item for the action. A negative fTime means "use the
    /// playhead", so cursor 12 on an item starting at 10 gives 2. An offset outside 0..Duration
    /// falls back to the midpoint: cursor 20 on a 4-long item gives 10, which is replaced by 2.
    /// </summary>
    bool m_DragDropPanel_OnItemAction(ItemData.ItemData item, Classes.MainCommands command, double fTime)
    {
        if (OnItemAction != null)
        {
            if (fTime < 0)
            {
                fTime = this.GetCursorPosition() - item.StartTime;
            }
            if (fTime < 0 || fTime > item.Duration)
            {
                fTime = item.Duration / 2;
            }

            // The listener's return value is not used, and the method reports true whether or not
            // anyone is subscribed.
            OnItemAction(item, fTime, command);
        }
        return true;
    }

    void m_DragDropPanel_OnOrganizeItem()
    {
        if (OnItemsChanged != null)
            OnItemsChanged();

        this.updateDragDropitemsInHereState();
    }

    

    /// <summary>
    /// Shows the "drag items here" hint only when the track is empty. The visibility checks keep
    /// each storyboard from restarting on every reorganise.
    /// </summary>
    void updateDragDropitemsInHereState()
    {
        if (m_DragDropPanel.HasItems && dragDropItemsInHere.Visibility == Visibility.Visible)
        {
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["HideDragDropItemsInHere"]);
        }

        if (m_DragDropPanel.HasItems == false && dragDropItemsInHere.Visibility != Visibility.Visible)
        {
            this.BeginStoryboard((System.Windows.Media.Animation.Storyboard)this.Resources["ShowDragDropItemsInHere"]);
        }

    }
    /// <summary>
    /// Stores the time and repositions the playhead. With bNotifyListeners false,
    /// OnCursorPositionChanged is skipped and no veto is possible.
    /// </summary>
    public void SetCursorPosition(double fPosition, bool bNotifyListeners)
    {
        lock (m_PositionLock)
        {
            m_fCursorPosition = fPosition;
        }
        this.UpdateCursorPosition(bNotifyListeners);
    }

    public double GetCursorPosition()
    {
        double fTemp;
        lock (m_PositionLock)
        {
            fTemp = m_fCursorPosition;
        }
        return fTemp;
    }

    /// <summary>
    /// Exposes whether the playhead is being dragged, so callers can hold off edits until the
    /// mouse-up.
    /// </summary>
    public bool IsEditingBlocked()
    {
        return m_bInCursorEditing;
    }

    /// <summary>
    /// Converts the stored time to an overlay x position. For example, time 4 at scale 50 with the
    /// scroll at 120 gives 80, and the marker is shifted left by half its width to centre it. A
    /// negative result means the cursor is scrolled off the left edge, so the marker is hidden.
    /// </summary>
    void UpdateCursorPosition(bool bNotifyListeners)
    {

        double fTemp = -1;
        lock (m_PositionLock)
        {
            fTemp = m_fCursorPosition;
        }

        bool bOk = true;
        if (bNotifyListeners)
        {
            if (OnCursorPositionChanged != null) {
                bOk = OnCursorPositionChanged(fTemp);
            }
        }

        // A vetoing listener leaves the marker where it was drawn, although m_fCursorPosition
        // already holds the new time.
        if (bOk)
        {
            fTemp = fTemp * Scale;
            fTemp = fTemp - innerScrollViewer.HorizontalOffset;

            positionControl.RenderTransform = new TranslateTransform(fTemp - (positionControl.DesiredSize.Width / 2), 0);
            positionControl.Visibility = (fTemp < 0) ? Visibility.Hidden : Visibility.Visible;
        }
    }

    /// <summary>
    /// Both markers are sized to span the scrolled track area plus the ruler above it.
    /// </summary>
    void innerScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        mouseControl.Height = e.NewSize.Height + innerTimePanel.ActualHeight;
        positionControl.Height = e.NewSize.Height + innerTimePanel.ActualHeight;
    }

    void TimelinePanel_MouseLeave(object sender, MouseEventArgs e)
    {
        mouseControl.Visibility = Visibility.Hidden;
    }
    
    /// <summary>
    /// Handles three situations. Outside a playhead drag, a click on empty track space moves the
    /// cursor, and a click on the ruler (negative Y within the ruler height) also selects the item
    /// under that x. After a playhead drag, the cursor and selection follow the release point, and
    /// mouse capture is released.
    /// </summary>
    void TimelinePanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {

        Point ptMousePosition = e.GetPosition(m_DragDropPanel);

        if (m_bInCursorEditing == false)
        {
            // Only clicks landing on no item move the cursor here, so clicks on items are left to
            // the drag panel's own handling.
            if (ptMousePosition.Y >= 0 && ptMousePosition.Y <= innerScrollViewer.ViewportHeight && ptMousePosition.X >= 0)
            {


                TimelineBaseItem topitem = m_DragDropPanel.GetTopMostTimeLineItemAtPoint(e.GetPosition(m_DragDropPanel), TimelineBaseItem.FilterBaseItem);

                
                if (topitem == null)
                {
                    lock (m_PositionLock)
                    {
                        // Mouse x is in track pixels, so dividing by Scale gives time. For
                        // example, x 300 at scale 50 is time 6.
                        m_fCursorPosition = ptMousePosition.X / this.Scale;
                    }
                    UpdateCursorPosition(true);
                    return;
                }

            }
            else if (ptMousePosition.Y < 0 && ptMousePosition.Y >= -innerTimePanel.Height && ptMousePosition.X >= 0)
            {
                TimelineBaseItem topitem = m_DragDropPanel.GetTopMostTimeLineItemAtXPos(e.GetPosition(m_DragDropPanel).X, TimelineBaseItem.FilterBaseItem);

                m_DragDropPanel.ForceSingleItemSelection(topitem, true);
                lock (m_PositionLock)
                {
                    m_fCursorPosition = ptMousePosition.X / this.Scale;

                }
                UpdateCursorPosition(true);
                return;

            }
        }
        else
        {

            // A release inside the visible track commits the dragged position. The x bound is the
            // right edge of the viewport measured in track coordinates.
            if (ptMousePosition.Y >= 0 && ptMousePosition.Y <= innerScrollViewer.ViewportHeight && ptMousePosition.X >= 0 && ptMousePosition.X < innerScrollViewer.HorizontalOffset + innerScrollViewer.ViewportWidth)
            {
                TimelineBaseItem topitem = m_DragDropPanel.GetTopMostTimeLineItemAtXPos(e.GetPosition(m_DragDropPanel).X, TimelineBaseItem.FilterBaseItem);


                m_DragDropPanel.ForceSingleItemSelection(topitem, true);
                lock (m_PositionLock)
                {
                    m_fCursorPosition = ptMousePosition.X / this.Scale;

                }
                UpdateCursorPosition(true);
            }
            else
            {
                // still somewhere else
                if (m_fLastCursorPosition >= 0)
                {
                    TimelineBaseItem topitem = m_DragDropPanel.GetTopMostTimeLineItemAtXPos(m_fLastCursorPosition, TimelineBaseItem.FilterBaseItem);

                    m_DragDropPanel.ForceSingleItemSelection(topitem, true);

                    lock (m_PositionLock)
                    {
                        // Released elsewhere, so the cursor returns to where the drag started.
                        // m_fLastCursorPosition is in pixels and is converted back with the
                        // current Scale.
                        m_fCursorPosition = m_fLastCursorPosition / this.Scale;

                    }
                    UpdateCursorPosition(true);
                }
            }
            m_bInCursorEditing = false;
            Mouse.Capture(null);
        }
    }

    /// <summary>
    /// A drag on the playhead starts only when the track allows it and the press is within 10
    /// pixels of the cursor. Both values are in track coordinates, since the cursor time is
    /// multiplied by Scale without removing the scroll offset.
    /// </summary>
    void TimelinePanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        Point ptMousePosition = e.GetPosition(m_DragDropPanel);

        double fTemp;

        lock (m_PositionLock)
        {
            fTemp = m_fCursorPosition * this.Scale;
         }


        if (m_DragDropPanel.PositionCursorDraggingAllowed() && Math.Abs(fTemp - ptMousePosition.X) < 10)
        {
            m_bInCursorEditing = true;
            m_fLastCursorPosition = fTemp;
            // Capturing to this panel keeps move and up events coming when the pointer leaves
            // the control; the playhead itself is not hit-testable and cannot take the capture.
            Mouse.Capture(this);
        }



    }

    /// <summary>
    /// Keeps the ruler aligned with the scroll position on every move. The mouse marker is hidden
    /// over items and during a playhead drag.
    /// </summary>
    void TimelinePanel_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        innerTimePanel.SetOffset(innerScrollViewer.HorizontalOffset);

        bool bAtLeastOneItem = m_DragDropPanel.IsAnyItemAtPos(e.GetPosition(m_DragDropPanel), TimelineBaseItem.FilterBaseItem);
        mouseControl.Visibility = (bAtLeastOneItem || m_bInCursorEditing) ? Visibility.Hidden : Visibility.Visible;

        if (m_bInCursorEditing)
        {
            Point ptOfs = e.GetPosition(m_DragDropPanel);
            lock (m_PositionLock)
            {
                // During a drag the cursor time follows the pointer, but listeners are not
                // notified until the mouse-up commits the position.
                m_fCursorPosition = ptOfs.X / this.Scale;
            }
        }



        if (!bAtLeastOneItem)
        {
            // The mouse marker is positioned in this control's coordinates, unlike the
            // track-relative positions used for the cursor.
            mouseControl.RenderTransform = new TranslateTransform(e.GetPosition(this).X - (mouseControl.DesiredSize.Width / 2), 0);
        }
        
        if (OnMousePositionChanged != null)
            OnMousePositionChanged(e.GetPosition(this));

        if (m_bInCursorEditing)
        {
            UpdateCursorPosition(false);
        }
        else
        {
            UpdateCursorPosition(false);
        }
 
    }

    /// <summary>
    /// On first layout, the markers are sized, the cursor is reset to 0 and the zoom is fitted. The
    /// zoom value reported to listeners is whatever Scale holds at that moment, because the fit
    /// itself animates over 200 ms.
    /// </summary>
    void TimelinePanel_Loaded(object sender, RoutedEventArgs e)
    {

        mouseControl.Height = innerScrollViewer.ViewportHeight + innerTimePanel.ActualHeight;
        positionControl.Height = innerScrollViewer.ViewportHeight + innerTimePanel.ActualHeight;
        lock (m_PositionLock)
        {
            m_fCursorPosition = 0;
        }
        this.ZoomFit();

        if (OnZoomChanged != null)
            OnZoomChanged(this.Scale);

        UpdateCursorPosition(true);

    }

    /// <summary>
    /// Fits the whole content plus 5% margin into the control width. For example, width 1000 and
    /// total duration 40 gives 1000 / 42 ≈ 23.8, which the Scale setter then clamps and animates.
    /// Durations near zero, such as an empty track, are skipped to avoid dividing by zero.
    /// </summary>
    void UpdateAutoscale()
    {
        if (m_bManualZoomChange)
            return;

        if (this.ActualWidth > 0)
        {
            double fDuration = m_DragDropPanel.GetTotalDuration() * 1.05;
            if (fDuration > 0.00001)
            {
                this.Scale = (this.ActualWidth) / fDuration;
            }
        }
    }

    /// <summary>
    /// Pushes the new scale to the ruler and track, notifies listeners, and redraws the playhead
    /// without asking for a veto.
    /// </summary>
    void HandleUpdateScale(double fScale)
    {
        innerTimePanel.setScale(fScale);
 
        m_DragDropPanel.setScale(fScale);

        if (OnZoomChanged != null)
            OnZoomChanged(fScale);

        UpdateCursorPosition(false);
    }

    /// <summary>
    /// Picks the zoom anchor using the old scale. If the playhead lies strictly inside the visible
    /// range, its time is kept; otherwise the time at the viewport centre is kept.
    /// </summary>
    void PushCursorPosition(double fScale)
    {
        double fTemp = this.GetCursorPosition() * fScale;
        double viewportStartPoint = innerScrollViewer.HorizontalOffset;
        double viewportEndPoint = innerScrollViewer.ViewportWidth + innerScrollViewer.HorizontalOffset;

        if (fTemp > 0 && viewportStartPoint < fTemp && viewportEndPoint > fTemp)
        {
            m_fWorldCenterOfZoom = this.GetCursorPosition();
        }
        else
        {
            double fScreenCenter = innerScrollViewer.ViewportWidth / 2 + innerScrollViewer.HorizontalOffset;
            m_fWorldCenterOfZoom = m_DragDropPanel.ScreenToTime(fScreenCenter);
        }
    }

    /// <summary>
    /// Scrolls so the anchor time lands at the viewport centre. UpdateLayout lets the scroll viewer
    /// clamp the offset at the content edges first, so the ruler and playhead use the real offset
    /// rather than the requested one.
    /// </summary>
    void PopCursorPosition(double fScale)
    {
        double fTemp = m_DragDropPanel.TimeToScreenPos(m_fWorldCenterOfZoom);
        double fScreenCenter = innerScrollViewer.ViewportWidth / 2;

        double fViewportOffset = fTemp - fScreenCenter;
        innerScrollViewer.ScrollToHorizontalOffset(fViewportOffset);
        innerScrollViewer.UpdateLayout();

        fViewportOffset = innerScrollViewer.HorizontalOffset;
        innerTimePanel.SetOffset(fViewportOffset);


        double fCursorPos;

        lock (m_PositionLock)
        {
            fCursorPos = m_fCursorPosition;
        }

        fCursorPos = fCursorPos * fScale;
        fCursorPos = fCursorPos - fViewportOffset;

        positionControl.RenderTransform = new TranslateTransform(fCursorPos - (positionControl.DesiredSize.Width / 2), 0);
        positionControl.Visibility = (fCursorPos < 0) ? Visibility.Hidden : Visibility.Visible;
    }

    /// <summary>
    /// Maps a 0..1 factor quadratically to Min + Max·f². For example, f = 0.5 gives Min + Max/4,
    /// which gives finer control at low zoom. It also marks the zoom as manual.
    /// </summary>
    public void SetZoomScale(double fFactor)
    {
        m_bManualZoomChange = true;
        this.Scale = Classes.GlobalDefines.MinPanelScaleValue + (Classes.GlobalDefines.MaxPanelScaleValue * fFactor * fFactor);
    }

    /// <summary>
    /// Inverse of SetZoomScale, so setting a factor and reading it back returns the same factor
    /// once the animation has finished.
    /// </summary>
    public double GetZoomScale()
    {
        return Math.Sqrt((this.Scale - Classes.GlobalDefines.MinPanelScaleValue) / Classes.GlobalDefines.MaxPanelScaleValue);
    }

    /// <summary>
    /// The factors 4/3 and 3/4 are reciprocals, so a plus followed by a minus returns to the same
    /// scale unless the clamp intervened.
    /// </summary>
    public void ZoomPlus()
    {
        m_bManualZoomChange = true;
        this.Scale *= 1.3333333333333333333333333333;
    }

    public void ZoomMinus()
    {
        m_bManualZoomChange = true;
        this.Scale *= 0.75;
    }

    /// <summary>
    /// Forces one refit even after a manual zoom and then restores the previous manual flag, so a
    /// fit does not re-enable automatic refitting.
    /// </summary>
    public void ZoomFit()
    {
        bool bTemp = m_bManualZoomChange;
        m_bManualZoomChange = false;
        UpdateAutoscale();
        m_bManualZoomChange = bTemp;
    }

    /// <summary>
    /// Scale is pixels per time unit, so its inverse is time per pixel. For example, a scale of 50
    /// gives 0.02.
    /// </summary>
    public double GetTimePerPixel()
    {
        return 1.0 / this.Scale;

    }

    #region TimelinePanel API

    // ITEM HANDLING

    public void UpdateItemData(ItemData.ItemData item)
    {
        m_DragDropPanel.UpdateItemData(item);
    }

    public int GetItemCount()
    {
        return m_DragDropPanel.GetItemCount();
    }

    public List<ItemData.ItemData> GetSelectedItems()
    {
        return m_DragDropPanel.GetSelectedItems();
    }

    public List<ItemData.ItemData> GetItemsAtTimestamp(double fTimestamp)
    {
        return m_DragDropPanel.GetItemsAtTimestamp(fTimestamp);
    }

    public List<ItemData.ItemData> GetAllItems()
    {
        return m_DragDropPanel.GetAllItems();


    }

    public object GetDataContextFromItemData(ItemData.ItemData item)
    {
        return m_DragDropPanel.GetDataContextFromItemData(item);
    }

    /// <summary>
    /// BeginUpdate and EndUpdate bracket a batch of item edits. While the batch is open, autoscale
    /// is skipped, and EndUpdate refits once and refreshes the empty-track hint.
    /// </summary>
    public void BeginUpdate()
    {

        m_bBlockUpdate = true;
        m_DragDropPanel.BeginUpdate();
        if (OnUpdateChanged != null)
            OnUpdateChanged(true);
    }

    public void EndUpdate()
    {

        m_bBlockUpdate = false;
        m_DragDropPanel.EndUpdate();
        UpdateAutoscale();
        if (OnUpdateChanged != null)
            OnUpdateChanged(false);

        // update items in here display
        this.updateDragDropitemsInHereState();

    }

    public void ReplaceItem(utils.ReplaceItem replaceItem, bool bReorganizeItems)
    {
        m_DragDropPanel.ReplaceItem(replaceItem, bReorganizeItems);
        if (m_bBlockUpdate == false)
            UpdateAutoscale();
    }

    public void InsertItemAt(ItemData.ItemData referenceItem, ItemData.ItemData newItem, bool bReorganizeItems)
    {
        m_DragDropPanel.InsertItemAt(referenceItem, newItem, bReorganizeItems);
        if (m_bBlockUpdate == false)
            UpdateAutoscale();
    }

    /// <summary>
    /// Deleting the last item clears the manual zoom flag, so the next content gets fitted
    /// automatically.
    /// </summary>
    public void DeleteItems(List<ItemData.ItemData> items)
    {
        m_DragDropPanel.DeleteItems(items);

        if (m_DragDropPanel.GetItemCount() == 0)
            m_bManualZoomChange = false;

        if (m_bBlockUpdate == false)
            UpdateAutoscale();
    }

    /// <summary>
    /// Notifies cursor listeners with the current position. The flag is set here and not cleared in
    /// this method, so later calls return early.
    /// </summary>
    void AutoUpdatePreview()
    {
        if (m_bAutoUpdatePreview == true)
            return;

        m_bAutoUpdatePreview = true;

        UpdateCursorPosition(true);
    }

    public void AddItemAtNearestCursorPosition(Classes.TransferItems.TransferObject ddo)
    {
        // The item is placed relative to the current cursor time. The last argument tells the
        // track whether updates are unblocked.
        m_DragDropPanel.AddItemAtNearestCursorPosition(ddo, this.GetCursorPosition(), (m_bBlockUpdate == false));
        if (m_bBlockUpdate == false)
        {
            UpdateAutoscale();
            AutoUpdatePreview();
        }
    }

    public void AddItem(ItemData.ItemData itemData)
    {
        m_DragDropPanel.AddItem(itemData, (m_bBlockUpdate == false));
        if (m_bBlockUpdate == false)
        {
            UpdateAutoscale();
            AutoUpdatePreview();
        }
    }

    public void AddItem(TimelineBaseItem item)
    {

        m_DragDropPanel.AddItem(item, (m_bBlockUpdate == false));
        if (m_bBlockUpdate == false)
        {
            UpdateAutoscale();
            AutoUpdatePreview();
        }
    }

    /// <summary>
    /// Clears the manual zoom flag but does not refit, so the scale stays until the next autoscale.
    /// </summary>
    public void RemoveAllItems()
    {
        m_bManualZoomChange = false;
        m_DragDropPanel.RemoveAllItems();
    }
    #endregion


}
}
