/*
 * Wraps a display element and its ItemData as one timeline item and sorts the data's runtime type
 * into filter bit flags, a z-order and a floating-action mode. Hover, selection and cutting-hover
 * state are stored as raw fields and exposed through derived GUI properties, and any change to
 * them notifies all three. Horizontal movement animates the X of a TranslateTransform on
 * ItemContainer, which is installed when the control loads. Edge resizing runs in order:
 * StartResizing, then UpdateResizingPosition for each mouse move, then GetResizingResult, then
 * EndResizing. Commands are found by hit-testing the action container and walking up to an
 * ItemActionControl.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.ComponentModel;
using System.Runtime.CompilerServices;

using MovieStudio.Interop.ItemData;

using MovieStudio.Classes;
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.TimelinePanel
{
    /// <summary>
    /// Interaktionslogik für TimelineBaseItem.xaml
    /// </summary>
    public partial class TimelineBaseItem : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each flag is a distinct power of two, and the constructor adds each flag at most once,
        /// so += behaves like a bitwise OR. For example, a transition gets 0x1+0x2+0x10+0x20 =
        /// 0x33.
        /// </summary>
        public const int FilterBaseItem = 0x1;                 
        public const int FilterChainedItemData = 0x2;          
        public const int FilterReferenceItemData = 0x4;        
        public const int FilterChainedVideoPictureItemData = 0x8;
        public const int FilterTransitionItemData = 0x10;
        public const int FilterAutoLengthToReferenceItem = 0x20;
        public const int FilterRepositionCursorAfterInsert = 0x40;
        public const int FilterAutoLengthToTotalLength = 0x80;

        /// <summary>
        /// Static counter shared by all instances, so each new item, clones included, gets the next
        /// id starting at 0.
        /// </summary>
        private static int gId = 0;
        public int nID;

        private FrameworkElement m_DisplayElement;
        private ItemData m_data;
        private bool m_bHovered, m_bSelected;
        private Int32 m_nCuttingHovered;
        private int m_nZorder;
        private int m_nFlag;
        private double m_fxValue;        
        private Point m_HelperPosition;
        private int m_nFilterValue;   

        private bool m_bResizeAtStart;
        private double m_fItemOffsetOnPanel;
        private double m_fMaxDuration;
        private double m_fStartOffset;
        private double m_fLayerStartWidth;
        private double m_fOffset;
        private double m_fOffsetScale;

        private bool m_bActionControlsEnabled;
        private bool m_bFloatingItemAction;
        private MainCommands m_DoubleclickCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public TimelineBaseItem(FrameworkElement DisplayElement, ItemData data)
        {
            nID = gId;
            gId++;


            InitializeComponent();
            m_DisplayElement = DisplayElement;
            m_data = data;

            m_nFlag = 0;
            m_nZorder = 0;
            m_nFilterValue = FilterBaseItem;
            m_bActionControlsEnabled = false;
            m_DoubleclickCommand = MainCommands.none;
            m_bFloatingItemAction = false;

            // Branches are tested in order and the first matching is wins, so a type that matches
            // several branches only gets the first branch's flags. ThemeItemDataSubtitleWithText
            // is tested before ThemeItemDataSubtitle.
            if (m_data is TransitionItemData)
            {
                m_nZorder = 500;
                m_nFilterValue += FilterChainedItemData;
                m_nFilterValue += FilterTransitionItemData;
                m_nFilterValue += FilterAutoLengthToReferenceItem;
            }
            else if (m_data is TextItemData)
            {
                m_nZorder = 1000;
                m_nFilterValue += FilterReferenceItemData;
                m_nFilterValue += FilterAutoLengthToReferenceItem;
                m_nFilterValue += FilterRepositionCursorAfterInsert;
                // Floating items keep their action controls hidden until hovered; SetHovered shows
                // them and raises the z-order.
                m_bFloatingItemAction = true;
            }
            else if (m_data is VideoItemData)
            {
                m_nZorder = 0;
                m_nFilterValue += FilterChainedItemData;
                m_nFilterValue += FilterChainedVideoPictureItemData;
            }
            else if (m_data is AudioItemData)
            {
                m_nFilterValue += FilterReferenceItemData;
                m_nFilterValue += FilterAutoLengthToTotalLength;
                m_nZorder = 1000;
                m_bFloatingItemAction = true;
            }
            else if (m_data is PictureItemData)
            {
                m_nZorder = 0;
                m_nFilterValue += FilterChainedItemData;
                m_nFilterValue += FilterChainedVideoPictureItemData;
            }
            else if (m_data is ThemeItemDataMusic)
            {
                m_nFilterValue += FilterReferenceItemData;
                m_nFilterValue += FilterAutoLengthToTotalLength;
                m_nZorder = 1000;
                m_bFloatingItemAction = true;
            }
            else if (m_data is ThemeItemDataBackground)
            {
                // No z-order is set here, so background theme items keep the 0 assigned above.
                m_nFilterValue += FilterChainedItemData;
                m_nFilterValue += FilterChainedVideoPictureItemData;
            }
            else if (m_data is ThemeItemDataSubtitleWithText)
            {
                m_nFilterValue += FilterReferenceItemData;
                m_nFilterValue += FilterRepositionCursorAfterInsert;
                m_nFilterValue += FilterAutoLengthToReferenceItem;
                m_bFloatingItemAction = true;
                m_nZorder = 1000;
            }
            else if (m_data is ThemeItemDataSubtitle)
            {
                m_nFilterValue += FilterReferenceItemData;
                m_nFilterValue += FilterRepositionCursorAfterInsert;
                m_nZorder = 1000;
            }
            else
            {
                // Any data type not listed above is rejected, so every item carries at least one
                // type-specific flag besides FilterBaseItem.
                throw (new Exception("unknown item added to timelinebaseitem"));
            }

            m_fxValue = 0;
            m_bHovered = false;
            m_bSelected = false;
            m_nCuttingHovered = 0;
            this.DataContext = this;
            // Clipping stays on except while resizing, when StartResizing turns it off so the
            // resize layer can extend past the item.
            this.ClipToBounds = true;

            m_DisplayElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            ItemContainer.Children.Add(m_DisplayElement);

            ResizeLayer.Visibility = System.Windows.Visibility.Collapsed;
            m_bResizeAtStart = false;

            m_fOffset = 0;
            m_fOffsetScale = 1;

            MouseLeave += new MouseEventHandler(TimelineBaseItem_MouseLeave);
        }

        public ThemeItem.ThemePositionEnum GetPreferredInsertPosition()
        {
            // Only a ThemeBackgroundItem display element has its own preference; every other
            // element reports the default position.
            ThemeBackgroundItem pItem = DisplayElement as ThemeBackgroundItem;
            if (pItem == null)
            {
                return ThemeItem.ThemePositionEnum.themepos_default;
            }
            return pItem.GetPreferredInsertPosition();
        }

        public double PreferredHeight
        {
            get
            {
                // This reads the element's Height rather than its rendered height, so it is NaN in
                // WPF when no explicit Height was set.
                return m_DisplayElement.Height;                
            }
        }

        void TimelineBaseItem_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateToolTip(MainCommands.none);
        }

        /// <summary>
        /// Write-only. Each assignment rebuilds the action buttons from scratch, so repeated calls
        /// do not stack duplicates. Types without a branch, such as ThemeItemDataSubtitle, get an
        /// empty container.
        /// </summary>
        public bool EnableActionControls
        {
            set
            {
                m_bActionControlsEnabled = value;
                ItemActionContainer.Children.Clear();

                if (value)
                {
                    if (m_data is TransitionItemData)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                    }
                    else if (m_data is VideoItemData)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemsplitting));
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemstartend));
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemaddeffect));
                        // The double-click command is assigned only in the video, text and
                        // subtitle-with-text branches; other branches, and disabling, leave its
                        // previous value in place.
                        m_DoubleclickCommand = MainCommands.itemaddeffect;
                    }
                    else if (m_data is PictureItemData)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                    }
                    else if (m_data is ThemeItemDataBackground)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                    }
                    else if (m_data is TextItemData)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                        m_DoubleclickCommand = MainCommands.itemedittext;
                    }
                    else if (m_data is ThemeItemDataSubtitleWithText)
                    {
                        m_DoubleclickCommand = MainCommands.itemedittext;
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                    }
                    else if (m_data is AudioItemData)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                    }
                    else if (m_data is ThemeItemDataMusic)
                    {
                        ItemActionContainer.Children.Add(new ItemActionControl(MainCommands.itemdelete));
                    }
                }

                // Floating items stay collapsed here even when enabled, because their container is
                // shown on hover by SetHovered.
                ItemActionContainer.Visibility = (!m_bFloatingItemAction && m_bActionControlsEnabled) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public FrameworkElement DisplayElement
        {
            get
            {
                return m_DisplayElement;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {                              
            // The move storyboards target RenderTransform then TranslateTransform.X, so this
            // transform must exist before moveTo or move runs.
            ItemContainer.RenderTransform = new TranslateTransform(0, 0);
        }

        public int zOrder
        {
            get
            {
                return m_nZorder;
            }
        }

        public Int64 UniqueId
        {
            get
            {
                return m_data.UniqueId;
            }
        }

        public int Flag
        {
            get
            {
                return m_nFlag;
            }
            set
            {
                m_nFlag = value;
            }
        }

        public Point HelperPosition
        {
            get
            {
                return m_HelperPosition;
            }
            set
            {
                m_HelperPosition = value;
            }
        }

        public int FilterValue
        {
            get
            {
                return m_nFilterValue;
            }
        }

        public ItemData Data
        {
            get
            {
                return m_data;
            }
            set
            {
                // Replacing the data leaves the filter flags, z-order and action-control setup
                // from construction unchanged.
                m_data = value;
            }
        }

        /// <summary>
        /// Builds an animation with one key frame at 100 ms, so X eases from whatever value it has
        /// now to the target. There is no explicit target object; the element that calls
        /// BeginStoryboard becomes the target.
        /// </summary>
        private Storyboard createMoveToStoryboard(double value)
        {

            Storyboard sb = new Storyboard();

            DependencyProperty[] props = new DependencyProperty[] { UIElement.RenderTransformProperty, TranslateTransform.XProperty };

            var da = new DoubleAnimationUsingKeyFrames();
            PropertyPath p = new PropertyPath("(0).(1)", props);
            Storyboard.SetTargetProperty(da, p);


            EasingDoubleKeyFrame f = new EasingDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100)));

            da.KeyFrames.Add(f);

            sb.Children.Add(da);

            return sb;
        }
        /// <summary>
        /// Unlike the move-to variant, X jumps to value1 at time zero and then animates to value2
        /// over 100 ms, whatever the current position is.
        /// </summary>
        private Storyboard createMoveStoryboard(double value1, double value2)
        {

            Storyboard sb = new Storyboard();

            DependencyProperty[] props = new DependencyProperty[] { UIElement.RenderTransformProperty, TranslateTransform.XProperty };

            var da = new DoubleAnimationUsingKeyFrames();
            PropertyPath p = new PropertyPath("(0).(1)", props);
            Storyboard.SetTargetProperty(da, p);


            EasingDoubleKeyFrame f1 = new EasingDoubleKeyFrame(value1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)));
            EasingDoubleKeyFrame f2 = new EasingDoubleKeyFrame(value2, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(100)));

            da.KeyFrames.Add(f1);
            da.KeyFrames.Add(f2);

            sb.Children.Add(da);

            return sb;
        }

        /// <summary>
        /// Cutting hover takes priority over selection, and selection over hover. Example: selected
        /// and hovered with no cutting hover gives SelectedGui true and HoveredGui false.
        /// </summary>
        public bool SelectedGui
        {
            get
            {
                return (m_bSelected && m_nCuttingHovered == 0);
            }
        }
        public bool HoveredGui
        {
            get
            {
                return (m_bHovered && m_nCuttingHovered == 0 && m_bSelected == false);
            }
        }

        public bool CuttingHoveredGui
        {
            get
            {
                return (m_nCuttingHovered > 0);
            }
        }

        public bool Selected
        {
            get
            {
                return (m_bSelected);
            }
            set
            {
                m_bSelected = value;
                // All three GUI properties depend on every state field, so each setter announces
                // all three.
                firePropertyChanged("SelectedGui");
                firePropertyChanged("HoveredGui");
                firePropertyChanged("CuttingHoveredGui");
            }
        }

        public Int32 CuttingHovered
        {
            get
            {
                return (m_nCuttingHovered);
            }
            set
            {
                m_nCuttingHovered = value;
                firePropertyChanged("SelectedGui");
                firePropertyChanged("HoveredGui");
                firePropertyChanged("CuttingHoveredGui");
            }
        }

        public bool GetHovered
        {
            get
            {
                return m_bHovered;
            }
        }
        /// <summary>
        /// Returns true only when a floating item's action container actually switches visibility;
        /// non-floating items always return false. A hovered floating item moves from z-order 1000
        /// to 10000.
        /// </summary>
        public bool SetHovered(bool bHovered)
        {
            bool bChanged = false;

            m_bHovered = bHovered;

            if (m_bFloatingItemAction)
            {
                Visibility vis = m_bHovered ? Visibility.Visible : Visibility.Collapsed;
                bChanged = (vis != ItemActionContainer.Visibility);
                ItemActionContainer.Visibility = vis;

                m_nZorder = m_bHovered ? 10000 : 1000;    
            }
            
            firePropertyChanged("SelectedGui");
            firePropertyChanged("HoveredGui");
            firePropertyChanged("CuttingHoveredGui");

            return bChanged;
        }
        private void firePropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public void moveTo(double xValue)
        {
            // Skips near-identical targets. m_fxValue holds the last moveTo target only, because
            // move() does not update it.
            if (Math.Abs(m_fxValue - xValue) < 0.00001)
            {
                return;
            }
            m_fxValue = xValue;
            Storyboard sb = createMoveToStoryboard(m_fxValue);


            ItemContainer.BeginStoryboard(sb);
        }

        public void move(double xStartPos, double xEndPos)
        {
            Storyboard sb = createMoveStoryboard(xStartPos, xEndPos);

            ItemContainer.BeginStoryboard(sb);
        }


        public void EndResizing()
        {
            // Undoes StartResizing: clipping comes back on and the layer is collapsed and reset to
            // a 1x1 size with no margin.
            ClipToBounds = true;
            ResizeLayer.Visibility = Visibility.Collapsed;
            ResizeLayer.Margin = new Thickness(0);
            ResizeLayer.Width = 1;
            ResizeLayer.Height = 1;
        }

        /// <summary>
        /// Records the panel offset, the maximum length and the start offset for
        /// UpdateResizingPosition, and sizes the resize layer to the item's current rendered size.
        /// The arithmetic there compares these values with panel positions, so they must be in the
        /// same units.
        /// </summary>
        public void StartResizing(double fItemOffsetOnPanel, double fActualDuration, double fMaxDuration, double fStartOffset, double height, bool bResizeAtStart)
        {
            m_fItemOffsetOnPanel = fItemOffsetOnPanel;
            m_fMaxDuration = fMaxDuration;
            m_fStartOffset = fStartOffset;
            ClipToBounds = false;
            m_fLayerStartWidth = ActualWidth;
            m_bResizeAtStart = bResizeAtStart;

            ResizeLayer.Width = m_fLayerStartWidth;
            ResizeLayer.Height = ActualHeight;

            ResizeLayer.Margin = new Thickness(0);

            ResizeLayer.Visibility = Visibility.Visible;


        }

        public void UpdateResizingPosition(double fMousePositionOnPanel, double fActualScaleFactor)
        {
            // The minimum item length is scaled to screen units, and the mouse position becomes
            // relative to the item's left edge.
            double fMinLength = GlobalDefines.MinItemLength * fActualScaleFactor;
            fMousePositionOnPanel -= m_fItemOffsetOnPanel;

            if (m_bResizeAtStart)
            {
                if (fMousePositionOnPanel < 0)
                {
                    // Dragging the start edge outward is limited so the new start offset cannot go
                    // below zero. Example: start width 200, start offset 30, mouse at -50 is
                    // clamped to -30, which gives margin -30 and width 230.
                    fMousePositionOnPanel = Math.Max(fMousePositionOnPanel, -1 * m_fStartOffset);
                    ResizeLayer.Margin = new Thickness(fMousePositionOnPanel, 0, 0, 0);
                    ResizeLayer.Width = Math.Max(fMinLength, m_fLayerStartWidth - fMousePositionOnPanel);
                }
                else
                {
                    // Dragging the start edge inward. Example: mouse at 40 gives margin 40 and
                    // width 160. The edge stops fMinLength before the end, so the end stays put.
                    fMousePositionOnPanel = Math.Min(fMousePositionOnPanel, m_fLayerStartWidth - fMinLength);
                    ResizeLayer.Width = Math.Max(fMinLength, m_fLayerStartWidth - fMousePositionOnPanel);
                    ResizeLayer.Margin = new Thickness(fMousePositionOnPanel, 0, 0, 0);
                }
                // Start-edge resizing is finished here, so the end-edge logic below never runs for
                // it.
                return;
            }

            //im end stretchen
            if (fMousePositionOnPanel > m_fLayerStartWidth)
            {
                //vergrößern
                fMousePositionOnPanel = Math.Min(fMousePositionOnPanel, m_fMaxDuration - m_fStartOffset);
                // Growth is capped at the maximum length minus the start offset. The negative
                // right margin lets the layer overflow the item. Example: width 200, max 500,
                // offset 100, mouse 450 is clamped to 400, which gives width 400 and right margin
                // -200.
                ResizeLayer.Width = Math.Max(fMousePositionOnPanel, fMinLength);
                ResizeLayer.Margin = new Thickness(0, 0, -(fMousePositionOnPanel - m_fLayerStartWidth), 0);
            }
            else
            {
                // Shrinking from the end keeps at least the scaled minimum length and leaves the
                // margin at zero.
                fMousePositionOnPanel = Math.Max(fMousePositionOnPanel, fMinLength);
                ResizeLayer.Width = fMousePositionOnPanel;
                ResizeLayer.Margin = new Thickness(0);                
            }
        }

        public Rect GetResizingResult()
        {
            // The new start is the old start offset plus the layer's left shift, and the length is
            // the layer width; Y and height are always zero. Example: offset 30 with margin -30
            // gives X 0.
            double xStart = m_fStartOffset + ResizeLayer.Margin.Left;
            double xLength = ResizeLayer.Width;

            return new Rect(xStart, 0, xLength, 0);
        }

        public TimelineBaseItem Clone()
        {
            // The clone gets copied data and a new item built by the factory with the same
            // action-control setting, so it also gets a new nID.
            ItemData cdata = Data.Clone(false);            
            return TimelineItemFactory.CreateItemFromItemData(cdata, m_bActionControlsEnabled);
        }

        public void SetOverlayOffsetScale(double fScale)
        {
            m_fOffsetScale = fScale;
            // Both setters recompute the margin from the stored offset and scale, so they can be
            // called in either order. Example: offset 50 at scale 0.5 gives a left margin of 25.
            ItemActionContainer.Margin = new Thickness(m_fOffset * m_fOffsetScale, 0, 0, 0);
        }

        public void SetOverlayOffset(double fOffset)
        {
            m_fOffset = fOffset;
            ItemActionContainer.Margin = new Thickness(m_fOffset * m_fOffsetScale, 0, 0, 0);
        }

        public double GetDesiredHeight(bool bForArrange)
        {
            // During arrange, a visible hover overlay on a floating item is left out of the
            // height. Example: 80 desired minus a 20-high action container gives 60.
            if (m_bFloatingItemAction == true && bForArrange == true)
            {
                if (ItemActionContainer.Visibility == Visibility.Visible)
                {
                    return (DesiredSize.Height - ItemActionContainer.DesiredSize.Height);
                }
                return DesiredSize.Height;
            }
            return DesiredSize.Height;
        }

        protected ItemActionControl GetItemActionControlFromVisualItem(object o)
        {
            ItemActionControl p = null;
            UIElement v = o as UIElement;
            // Walks up the visual parents from the hit element until it finds an
            // ItemActionControl, runs out of parents, or reaches this item.
            while (p == null && v != null && v != this)
            {
                if (v is ItemActionControl)
                {
                    p = v as ItemActionControl;
                }
                else
                {
                    v = VisualTreeHelper.GetParent(v) as UIElement;
                }
            }
            return p;
        }

        public MainCommands GetDoubleclickCommand()
        {
            return m_DoubleclickCommand;
        }

        private void UpdateToolTip(MainCommands command)
        {
        }

        public MainCommands GetActualItemCommand(MouseEventArgs e)
        {
            MainCommands command = MainCommands.none;
            Point pos = e.GetPosition(ItemActionContainer);
            // Points above the action container (negative Y) are never hit-tested and give
            // MainCommands.none.
            if (pos.Y >= 0)
            {
                HitTestResult hit = VisualTreeHelper.HitTest(ItemActionContainer, pos);
                if (hit != null)
                {
                    ItemActionControl pControl = GetItemActionControlFromVisualItem(hit.VisualHit);
                    if (pControl != null)
                    {
                        command = pControl.Command;
                    }
                }
            }

            UpdateToolTip(command);
            return command;
        }
    }
}
