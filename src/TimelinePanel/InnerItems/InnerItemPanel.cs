/*
 * Hosts the timeline's items as a WPF panel, positioning each child by its time data multiplied by
 * a pixels-per-time scale. Inserts, deletions and replacements edit the child list, keep each
 * transition between video or picture items, and then call HandleOrganizeItems. That method hands
 * the item data in child order to an IItemOrganizer, applies the positions it returns, and raises
 * OnItemOrganizedHandler. Reference items point at another item through ReferenceId; they are
 * retargeted or deleted along with it, and ArrangeOverride stacks overlapping ones vertically.
 * BeginUpdate and EndUpdate suspend reorganizing, and each hit-test query passes its state to its
 * callback through the shared TemporarilyItemsList and m_nTempFilter fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MovieStudio.Classes;
using MovieStudio.Interfaces;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.TimelinePanel.InnerItems
{
    public class InnerItemPanel : Panel
    {
        // class attributes
        private const int SEARCH_DELTA = 3;
        /// <summary>
        /// Pixels per unit of time: time 2 at scale 50 maps to screen x 100, and ScreenToTime
        /// divides by the same value.
        /// </summary>
        protected double m_fScale = 1.0;
        /// <summary>
        /// While set, HandleOrganizeItems returns at once and InsertItem skips its transition
        /// check; it is a flag, not a counter, so one EndUpdate ends any number of BeginUpdate
        /// calls.
        /// </summary>
        private bool m_bBlockUpdate = false;
        /// <summary>
        /// Computes item positions; GetTotalDuration also reads from it, so the total reflects the
        /// last Organize call.
        /// </summary>
        private IItemOrganizer m_ItemOrganizer;

        public delegate void ItemOrganizedHandler();
        public event ItemOrganizedHandler OnItemOrganizedHandler;
        /// <summary>
        /// Filter bitmask handed to the hit-test callbacks, which take only the hit result; each
        /// query sets it before calling HitTest.
        /// </summary>
        private int m_nTempFilter;
        private bool m_bActionControlsEnabled = false;

        /// <summary>
        /// Scratch results of the current hit test, keyed by UniqueId so an item hit through
        /// several of its visuals is collected once; every query clears it first.
        /// </summary>
        private Dictionary<long, TimelineBaseItem> TemporarilyItemsList = new Dictionary<long, TimelineBaseItem>();

        /// <summary>
        /// The flag is passed to the item factory for every visual this panel creates from item
        /// data.
        /// </summary>
        public InnerItemPanel(bool bActionControlsEnabled)
        {
            this.m_bActionControlsEnabled = bActionControlsEnabled;
            
            // Position organizer
            m_ItemOrganizer = new MovieStudio.Classes.OverlayItemOrganizer();
        }

        public void BeginUpdate()
        {
            m_bBlockUpdate = true;
        }

        /// <summary>
        /// The flag must be cleared before organizing, since HandleOrganizeItems does nothing while
        /// it is set.
        /// </summary>
        public void EndUpdate()
        {
            m_bBlockUpdate = false;

            HandleOrganizeItems(true);
        }

        public int GetItemCount()
        {
            return this.Children.Count;
        }

        #region Handling Actual Items

        /// <summary>
        /// Removes the first child whose UniqueId matches, then every reference item whose
        /// ReferenceId equals that id. Returns true only when at least one reference item was
        /// removed, not for the item itself.
        /// </summary>
        protected bool DeleteItemAndReferences(ItemData item)
        {
            bool bSomethingRemoved = false;
            long referenceId = 0;
            foreach (TimelineBaseItem childElem in this.InternalChildren)
            {
                if (childElem.Data.UniqueId == item.UniqueId)
                {
                    referenceId = item.UniqueId;
                    // The loop stops right after the removal so the enumeration does not go on
                    // over a changed collection.
                    this.InternalChildren.Remove(childElem);
                    break;
                }
            }

            // referenceId stays 0 when no child matched, which skips the reference pass.
            if (referenceId != 0)
            {
                // Walks backwards so RemoveAt does not shift indices that are still to be visited.
                for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
                {
                    if (Classes.utils.IsReferenceItem(((TimelineBaseItem)this.InternalChildren[i]).Data))
                    {
                        var refInterface = ((TimelineBaseItem)this.InternalChildren[i]).Data as IReferenceItemData;
                        if (refInterface.ReferenceId == referenceId)
                        {
                            bSomethingRemoved = true;
                            this.InternalChildren.RemoveAt(i);
                        }
                    }
                }
            }

            return bSomethingRemoved;
        }

        /// <summary>
        /// Each deletion reorganizes on its own; the message about extra deletions is shown once,
        /// if any deletion removed references or transitions beyond the requested items.
        /// </summary>
        public void DeleteItems(List<ItemData> ItemsToDelete)
        {
            bool vIDAudioRemoved = false;
            foreach (ItemData item in ItemsToDelete)
            {
                vIDAudioRemoved |= DeleteItemInternal(item);
            }

            if (vIDAudioRemoved)
            {
                utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_additional_items_deleted);
            }
        }

        /// <summary>
        /// After deleting the item, repeatedly looks for a transition that no longer has a video or
        /// picture on both sides, deletes it, and restarts the scan because each removal changes
        /// neighbours. Example: deleting the first video of video, transition, video leaves the
        /// transition with nothing before it, so it goes too. The loop ends when a full pass
        /// removes nothing.
        /// </summary>
        private bool DeleteItemInternal(ItemData item)
        {
            bool bVIDAudioRemoved = DeleteItemAndReferences(item);

            bool change = true;
            while (change && this.InternalChildren.Count > 0)
            {
                change = false;
                for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
                {
                    if (!IsActualItemAllowedDetail(i))
                    {
                        change = true;
                        bVIDAudioRemoved = true;
                        DeleteItemAndReferences(((TimelineBaseItem)this.Children[i]).Data);
                        break;
                    }
                }
            }
            HandleOrganizeItems(true);

            return bVIDAudioRemoved;
        }

        /// <summary>
        /// Moves every reference item pointing at vid onto the new piece that covers its position
        /// in the source video, inserts the pieces, then deletes vid. Retargeting must come first,
        /// or DeleteItemAndReferences would delete those references with vid.
        /// </summary>
        public void ReplaceVideoItem(VideoItemData vid, utils.ReplaceItem replaceItem, bool bReorganizeItems)
        {
            List<ItemData> itemsToChange = new List<ItemData>();
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                if (Classes.utils.IsReferenceItem(((TimelineBaseItem)this.InternalChildren[i]).Data))
                {
                    var refInterface = ((TimelineBaseItem)this.InternalChildren[i]).Data as IReferenceItemData;
                    if (refInterface.ReferenceId == vid.UniqueId)
                    {
                        itemsToChange.Add(((TimelineBaseItem)this.InternalChildren[i]).Data);
                    }
                }
            }

            for (int j = 0; j < itemsToChange.Count; j++)
            {
                // Position inside the source video: a reference at 13 on a video placed at 10
                // whose VideoStartTime is 5 lies at source time 8.
                double time = itemsToChange[j].StartTime - vid.StartTime + vid.VideoStartTime;
                int iUseIdx = replaceItem.NewItems.Count - 1;
                // Scans backwards and keeps the lowest video index reached before one ends before
                // the time. Example: pieces with source ends 9 and 15 give piece 0 for time 8 and
                // piece 1 for time 12. Non-video items are skipped, and with none the last item is
                // used.
                for (int i = replaceItem.NewItems.Count - 1; i >= 0; i--)
                {
                    var nitem = replaceItem.NewItems[i] as VideoItemData;
                    if (nitem != null)
                    {
                        if (nitem.VideoStartTime + nitem.Duration < time)
                        {
                            break;
                        }
                        iUseIdx = i;
                    }
                }

                var refInterface = itemsToChange[j] as IReferenceItemData;
                refInterface.ReferenceId = replaceItem.NewItems[iUseIdx].UniqueId;
                var useItem = replaceItem.NewItems[iUseIdx] as VideoItemData;
                if (useItem != null)
                {
                    // Clamps the time into the piece's source range and makes it relative to the
                    // piece: time 12 on a piece starting at source 9 becomes 3. For a non-video
                    // piece the time is added unchanged.
                    time = Math.Max(Math.Min(time, useItem.VideoStartTime + useItem.Duration), useItem.VideoStartTime);
                    time -= useItem.VideoStartTime;
                }

                itemsToChange[j].StartTime = replaceItem.NewItems[iUseIdx].StartTime + time;
            }

            // Each piece goes in at vid's current index; vid shifts down after each insert, so
            // pieces keep their order ahead of it.
            for (int i = 0; i < replaceItem.NewItems.Count; i++)
            {
                InsertItemAt(vid, replaceItem.NewItems[i], false);
            }

            DeleteItemAndReferences(vid);
            if (bReorganizeItems)
            {
                HandleOrganizeItems(true);
            }
        }

        /// <summary>
        /// Video items are retargeted by source position. Any other item retargets its references
        /// by walking the durations of the new items from the old item's start.
        /// </summary>
        public void ReplaceItem(utils.ReplaceItem replaceItem, bool bReorganizeItems)
        {
            var videoItem = replaceItem.OldItem as VideoItemData;
            if (videoItem != null)
            {
                ReplaceVideoItem(videoItem, replaceItem, bReorganizeItems);
                return;
            }

            List<ItemData> itemsToChange = new List<ItemData>();
            for (int i = this.InternalChildren.Count - 1; i >= 0; i--)
            {
                if (Classes.utils.IsReferenceItem(((TimelineBaseItem)this.InternalChildren[i]).Data))
                {
                    var refInterface = ((TimelineBaseItem)this.InternalChildren[i]).Data as IReferenceItemData;
                    if (refInterface.ReferenceId == replaceItem.OldItem.UniqueId)
                    {
                        itemsToChange.Add(((TimelineBaseItem)this.InternalChildren[i]).Data);
                    }
                }
            }

            if (itemsToChange.Count > 0)
            {
                double fDuration = 0;
                for (int i = 0; i < replaceItem.NewItems.Count; i++)
                {
                    fDuration += replaceItem.NewItems[i].Duration;
                }

                for (int j = 0; j < itemsToChange.Count; j++)
                {
                    double time = itemsToChange[j].StartTime - replaceItem.OldItem.StartTime;
                    int iUseIdx = 0;
                    // Walks the new items in order, subtracting each duration until the offset
                    // falls inside one. Example: offset 7 with durations 3 and 5 picks the second
                    // item with offset 4. If the offset is past all of them, the last item is used
                    // with the offset left after the earlier ones.
                    for (int i = 0; i < replaceItem.NewItems.Count; i++)
                    {
                        if (time - replaceItem.NewItems[i].Duration < 0 || i == replaceItem.NewItems.Count - 1)
                        {
                            iUseIdx = i;
                            break;
                        }
                        time -= replaceItem.NewItems[i].Duration;
                    }

                    var refInterface = itemsToChange[j] as IReferenceItemData;
                    refInterface.ReferenceId = replaceItem.NewItems[iUseIdx].UniqueId;
                    // The reference keeps its offset inside the chosen piece.
                    itemsToChange[j].StartTime = replaceItem.NewItems[iUseIdx].StartTime + time;
                }
            }

            // Reference items are retargeted before the old item and its remaining references are
            // deleted.
            for (int i = 0; i < replaceItem.NewItems.Count; i++)
            {
                InsertItemAt(replaceItem.OldItem, replaceItem.NewItems[i], false);
            }
            DeleteItemAndReferences(replaceItem.OldItem);
            if (bReorganizeItems)
            {
                HandleOrganizeItems(true);
            }
        }

        /// <summary>
        /// Places the new visual at the reference item's index, that is, just before it. If the
        /// reference item is not found, it goes to index 0.
        /// </summary>
        public void InsertItemAt(ItemData referenceItem, ItemData newItem, bool bReorganizeItems = true)
        {
            int iIndex = 0;
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                if (((TimelineBaseItem)this.InternalChildren[i]).Data.UniqueId == referenceItem.UniqueId)
                {
                    iIndex = i;
                    break;
                }
            }

            InsertItem(TimelineItemFactory.CreateItemFromItemData(newItem, m_bActionControlsEnabled), iIndex, bReorganizeItems);
        }

        /// <summary>
        /// Looks backwards from nIndex, skipping other kinds of items. Returns true on reaching a
        /// video, picture or theme background before any transition, and false on a transition or
        /// the start.
        /// </summary>
        private bool IsVideoOrPictureAfterLastTransitionOrStart(int nIndex)
        {
            while (nIndex > 0)
            {
                nIndex--;
                ItemData curItem = ((TimelineBaseItem)this.InternalChildren[nIndex]).Data;
                if (MovieStudio.Classes.utils.IsVideoPictureOrThemeBackgroundItem(curItem))
                {
                    return true;
                }
                else if (MovieStudio.Classes.utils.IsTransitionItem(curItem))
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Forward mirror of the previous check, ending at a transition or the last child.
        /// </summary>
        private bool IsVideoOrPictureBeforeNextTransitionOrEnd(int nIndex)
        {
            while (nIndex < this.InternalChildren.Count - 1)
            {
                nIndex++;
                ItemData curItem = ((TimelineBaseItem)this.InternalChildren[nIndex]).Data;
                if (MovieStudio.Classes.utils.IsVideoPictureOrThemeBackgroundItem(curItem))
                {
                    return true;
                }
                else if (MovieStudio.Classes.utils.IsTransitionItem(curItem))
                {
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// Non-transitions are always allowed. A transition needs a visual item on each side within
        /// its own span, so video, overlay, transition, video passes while transition, video fails.
        /// </summary>
        protected bool IsActualItemAllowedDetail(int nIndex)
        {
            TimelineBaseItem newItem = (TimelineBaseItem)this.Children[nIndex];
            TransitionItemData newTransItem = newItem.Data as TransitionItemData;
            if (newTransItem == null)
            {
                return true;
            }

            if (!IsVideoOrPictureAfterLastTransitionOrStart(nIndex) ||
                !IsVideoOrPictureBeforeNextTransitionOrEnd(nIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checked before inserting at nIndex, where the child now at nIndex will shift right. A
        /// transition cannot go first or at or past the end. Transitions directly before and after
        /// the slot are listed for deletion, so the new one replaces them. Other items pass with an
        /// empty list.
        /// </summary>
        private bool IsNewItemAllowedDetail(TimelineBaseItem item, int nIndex, out List<ItemData> ItemsToDelete)
        {
            ItemsToDelete = new List<ItemData>();
            TransitionItemData newTransItem = item.Data as TransitionItemData;
            if (newTransItem != null)
            {
                if (nIndex <= 0 || nIndex >= this.InternalChildren.Count)
                {
                    return false;
                }

                ItemData prev = ((TimelineBaseItem)this.InternalChildren[nIndex - 1]).Data;
                if (prev is TransitionItemData)
                {
                    ItemsToDelete.Add(prev);
                }

                if (nIndex < this.InternalChildren.Count)
                {
                    ItemData next = ((TimelineBaseItem)this.InternalChildren[nIndex]).Data;
                    if (next is TransitionItemData)
                    {
                       ItemsToDelete.Add(next);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Order: validate unless updates are blocked, insert and append when nIndex is past the
        /// end, delete displaced transitions, reorganize, then report the replacement. While
        /// blocked the list stays null, so nothing is deleted. DeleteItems reorganizes through
        /// DeleteItemInternal regardless of bReorganizeItems.
        /// </summary>
        public virtual void InsertItem(TimelineBaseItem item, int nIndex, bool bReorganizeItems = true)
        {
            List<ItemData> ItemsToDelete = null;
            if (!m_bBlockUpdate)
            {
                if (!IsNewItemAllowedDetail(item, nIndex, out ItemsToDelete))
                {
                    utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_not_allowed);
                    return;
                }
            }

            if (this.Children.Count <= nIndex)
            {
                this.Children.Add(item);
            }
            else
            {
                this.Children.Insert(nIndex, item);
            }

            if (ItemsToDelete != null)
            {
                DeleteItems(ItemsToDelete);
            }

            if (bReorganizeItems)
            {
                HandleOrganizeItems(true);
            }
            
            if (ItemsToDelete != null && ItemsToDelete.Count > 0)
            {
                utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_replaced);
            }
        }

        /// <summary>
        /// Organizing after the clear gives the organizer an empty list and notifies the handlers.
        /// </summary>
        public virtual void RemoveAllItems()
        {
            this.Children.Clear();
            HandleOrganizeItems(true);
        }

        #endregion

        /// <summary>
        /// Resizes every child at once: duration 4 at scale 10 gives 40 pixels, unless
        /// MinItemScreenWidth is larger. It then invalidates measure and arrange so the next layout
        /// pass uses the new scale.
        /// </summary>
        public void setScale(double fValue)
        {
            m_fScale = fValue;
            foreach (TimelineBaseItem item in this.InternalChildren)
            {
                item.Width = Math.Max(GlobalDefines.MinItemScreenWidth, item.Data.Duration * m_fScale);
                item.SetOverlayOffsetScale(m_fScale);
            }

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// A scale of 0 yields infinity, or NaN at position 0, rather than an exception.
        /// </summary>
        public double ScreenToTime(double fScreenPos)
        {
            return fScreenPos / m_fScale;
        }

        /// <summary>
        /// Same formula as TimeToScreenPos; used for widths rather than positions.
        /// </summary>
        protected double TimeToScreenVec(double fTime)
        {
            return fTime * m_fScale;
        }

        public double TimeToScreenPos(double fTime)
        {
            return fTime * m_fScale;
        }

        /// <summary>
        /// Desired width is the furthest item end times the scale: ends at 3 and 7 with scale 20
        /// give 140. Desired height is the tallest non-collision height.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Giving the items a size until they've landed
            double longest_y = 0;
            double longest_x = 0;
            foreach (TimelineBaseItem item in this.InternalChildren)
            {
                item.Measure(new Size(item.Data.Duration * m_fScale,
                                      availableSize.Height));

                longest_y = Math.Max(longest_y, item.GetDesiredHeight(false));
                longest_x = Math.Max((item.Data.Duration + item.Data.StartTime) * m_fScale, longest_x);
            }

            return new Size(longest_x, longest_y);
        }

        /// <summary>
        /// Plain items go at StartTime times the scale at a fixed y offset. Reference items are
        /// first laid out as rectangles in time units and pushed down past earlier reference
        /// rectangles they overlap. Only reference items go into vRectUsed, so they are not stacked
        /// against plain items.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            List<Rect> vRectUsed = new List<Rect>();
            foreach (TimelineBaseItem item in this.InternalChildren)
            {
                ItemData data = item.Data;
                if (!Classes.utils.IsReferenceItem(data))
                {
                    Rect childRect = new Rect(data.StartTime,
                                              GlobalDefines.timeline_item_y_offset,
                                              data.Duration,
                                              item.GetDesiredHeight(false));

                    item.Arrange(new Rect(new Point(childRect.Left * m_fScale, childRect.Top), 
                                          new Size(Math.Max(GlobalDefines.MinItemScreenWidth, childRect.Width * m_fScale), 
                                                   childRect.Height)));
                }
                else
                {
                    Rect childRect = new Rect(data.StartTime,
                                              GlobalDefines.timeline_item_y_offset,
                                              data.Duration,
                                              item.GetDesiredHeight(true));

                    // Each overlap moves the rectangle down by the other one's height and restarts
                    // the check. Example: two references both spanning times 2 to 5 with a
                    // collision height of 20 put the second 20 lower. Non-overlapping pairs give
                    // Rect.Empty, whose negative width fails the tolerance test, and touching
                    // edges do not count.
                    bool change = true;
                    while (change)
                    {
                        change = false;
                        foreach (var childRectOther in vRectUsed)
                        {
                            Rect rectIntersect = Rect.Intersect(childRect, childRectOther);
                            if (rectIntersect.Width > 0.00001 && rectIntersect.Height > 0.00001)
                            {
                                change = true;
                                childRect.Offset(0, childRectOther.Height);
                                break;
                            }
                        }
                    }

                    vRectUsed.Add(childRect);

                    // The stacking used the collision height, but the arranged height is the
                    // normal desired height.
                    var height = item.GetDesiredHeight(false);
                    item.Arrange(new Rect(new Point(childRect.Left * m_fScale, childRect.Top),
                                          new Size(Math.Max(GlobalDefines.MinItemScreenWidth, childRect.Width * m_fScale),
                                                   height)));
                }

            }

            return finalSize;
        }

        #region Organizing of Items

        /// <summary>
        /// The organizer's result lists are taken to run parallel to Children, index for index.
        /// While updates are blocked, nothing is organized and no event is raised.
        /// </summary>
        protected void HandleOrganizeItems(bool bNotifyHandlers)
        {
            if (m_bBlockUpdate)
            {
                return;
            }

            var items = new List<ItemData>();
            for (int i = 0; i < this.Children.Count; i++)
            {
                items.Add(((TimelineBaseItem)this.Children[i]).Data);
            }

            List<Vector> vctList = null;
            List<double> offsetList = null;
            List<bool> stretchList = null;
            m_ItemOrganizer.Organize(items, out vctList, out offsetList, out stretchList); 
            
            // Arrange is only queued here, so the moves below are picked up by the next layout
            // pass.
            this.InvalidateArrange();
            
            if (vctList != null)
            {
                // move receives the organizer's X minus the item's current StartTime, both divided
                // by m_fScale.
                for (int i = 0; i < vctList.Count(); i++)
                {
                    ((TimelineBaseItem)this.Children[i]).move(vctList[i].X / m_fScale - ((TimelineBaseItem)this.Children[i]).Data.StartTime / m_fScale, 0);
                    ((TimelineBaseItem)this.Children[i]).SetOverlayOffset(offsetList[i]);
                    ((TimelineBaseItem)this.Children[i]).SetOverlayOffsetScale(m_fScale);

                    // Stretched items take exactly Duration times the scale, without the minimum
                    // width used in setScale.
                    if (stretchList[i])
                    {
                        ((TimelineBaseItem)this.Children[i]).Width = TimeToScreenVec(((TimelineBaseItem)this.Children[i]).Data.Duration);
                    }
                    SetZIndex(this.Children[i], ((TimelineBaseItem)this.Children[i]).zOrder);
                }
            }

            // UpdateItemData passes false so handlers are not notified.
            if (OnItemOrganizedHandler != null)
            {
                if (bNotifyHandlers)
                {
                    OnItemOrganizedHandler();
                }
            }
        }

        #endregion // Organizing of Items

        #region Visual Tree Traversing

        /// <summary>
        /// Climbs visual parents from the hit element to the first TimelineBaseItem, stopping at
        /// this panel or at a non-UIElement. The item is dropped when its FilterValue shares no bit
        /// with nFilter: 0b0101 passes filter 0b0100 and fails filter 0b0010.
        /// </summary>
        protected TimelineBaseItem GetTimeLineItemFromVisualItem(object o, int nFilter)
        {
            TimelineBaseItem tlItem = null;
            UIElement uiObject = o as UIElement;
            while (tlItem == null && uiObject != null && uiObject != this)
            {
                if (uiObject is TimelineBaseItem)
                {
                    tlItem = (TimelineBaseItem)uiObject;
                }
                else
                {
                    uiObject = VisualTreeHelper.GetParent(uiObject) as UIElement;
                }
            }
            
            if (tlItem != null && (tlItem.FilterValue & nFilter) == 0)
            {
                return null;
            }

            return tlItem;
        }

        /// <summary>
        /// Stops at the first new matching item; WPF reports hits from the topmost visual down, so
        /// this collects the topmost item.
        /// </summary>
        private HitTestResultBehavior CollectSingleItemCallback(HitTestResult result)
        {
            TimelineBaseItem ptlItem = GetTimeLineItemFromVisualItem(result.VisualHit, m_nTempFilter);
            if (ptlItem != null && (ptlItem.FilterValue & m_nTempFilter) > 0 && !TemporarilyItemsList.ContainsKey(ptlItem.UniqueId))
            {
                TemporarilyItemsList.Add(ptlItem.UniqueId, ptlItem);
                return HitTestResultBehavior.Stop;
            }

            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Keeps going through every hit; the UniqueId key removes duplicates.
        /// </summary>
        private HitTestResultBehavior CollectItemsCallback(HitTestResult result)
        {
            TimelineBaseItem ptlItem = GetTimeLineItemFromVisualItem(result.VisualHit, m_nTempFilter);
            if (ptlItem != null && (ptlItem.FilterValue & m_nTempFilter) > 0 && !TemporarilyItemsList.ContainsKey(ptlItem.UniqueId))
            {
                TemporarilyItemsList.Add(ptlItem.UniqueId, ptlItem);
            }

            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Tests a full-height strip from x - 3 to x + 3 pixels.
        /// </summary>
        public TimelineBaseItem GetTopMostTimeLineItemAtXPos(double fScreenXPos, int nFilter)
        {
            TemporarilyItemsList.Clear();
            m_nTempFilter = nFilter;

            RectangleGeometry hitTestArea = new RectangleGeometry(new Rect(fScreenXPos - SEARCH_DELTA, 0, 2 * SEARCH_DELTA, this.ActualHeight));

            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(CollectSingleItemCallback), new GeometryHitTestParameters(hitTestArea));
            if (TemporarilyItemsList.Count == 0)
            {
                return null;
            }

            // The single-item callback stops after its first add, so the list holds at most one
            // item.
            return TemporarilyItemsList.Values.First();
        }

        /// <summary>
        /// Returns an empty list, never null, when nothing is hit.
        /// </summary>
        protected List<TimelineBaseItem> GetTimeLineItemsAtPoint(Point pt, int nFilter)
        {
            TemporarilyItemsList.Clear();
            m_nTempFilter = nFilter;

            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(CollectItemsCallback), new PointHitTestParameters(pt));
            if (TemporarilyItemsList.Count == 0)
            {
                return new List<TimelineBaseItem>();
            }

            return new List<TimelineBaseItem>(TemporarilyItemsList.Values);
        }

        /// <summary>
        /// Tests a full-height rectangle 2 * fDistance wide, centred on fXPos.
        /// </summary>
        protected List<TimelineBaseItem> GetTimeLineItemsAtXRange(double fXPos, double fDistance, int nFilter)
        {
            TemporarilyItemsList.Clear();
            m_nTempFilter = nFilter;

            RectangleGeometry hitTestArea = new RectangleGeometry(new Rect(fXPos - fDistance, 0, fDistance + fDistance, this.ActualHeight));
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(CollectItemsCallback), new GeometryHitTestParameters(hitTestArea));

            return new List<TimelineBaseItem>(TemporarilyItemsList.Values);
        }

        public TimelineBaseItem GetTopMostTimeLineItemAtPoint(Point pt, int nFilter)
        {
            TemporarilyItemsList.Clear();
            m_nTempFilter = nFilter;

            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(CollectSingleItemCallback), new PointHitTestParameters(pt));

            if (TemporarilyItemsList.Count == 0)
            {
                return null;
            }

            return TemporarilyItemsList.Values.First();
        }

        /// <summary>
        /// Reads the laid-out position, including arrange and transforms, unlike the two methods
        /// below, which compute from StartTime. The item must be a descendant of this panel.
        /// </summary>
        protected Point GetItemStartPoint(TimelineBaseItem item)
        {
            GeneralTransform childTransform = item.TransformToAncestor(this);
            return childTransform.Transform(new Point(0, 0));
        }

        protected double GetItemScreenStartPos(TimelineBaseItem item)
        {
            return TimeToScreenPos(item.Data.StartTime);
        }

        protected double GetItemScreenEndPos(TimelineBaseItem item)
        {
            return TimeToScreenPos(item.Data.StartTime + item.Data.Duration);
        }

        /// <summary>
        /// Returns the DataContext of the first child with the same UniqueId, or null if there is
        /// none.
        /// </summary>
        public object GetDataContextFromItemData(ItemData item)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (((TimelineBaseItem)this.Children[i]).Data.UniqueId == item.UniqueId)
                {
                    return ((TimelineBaseItem)this.Children[i]).DisplayElement.DataContext;
                }
            }
            return null;
        }

        public bool IsAnyItemAtPos(Point pt, int nFilter)
        {
            return GetTopMostTimeLineItemAtPoint(pt, nFilter) != null;
        }

        /// <summary>
        /// UpdateLayout flushes pending measure and arrange so the hit test sees current positions.
        /// At scale 10, timestamp 4 maps to x 40, and items within 37 to 43 pixels that pass the
        /// base-item filter are returned.
        /// </summary>
        public List<ItemData> GetItemsAtTimestamp(double fTimestamp)
        {
            this.UpdateLayout();
            List<TimelineBaseItem> tlItems = GetTimeLineItemsAtXRange(this.TimeToScreenPos(fTimestamp), SEARCH_DELTA, TimelineBaseItem.FilterBaseItem);

            List<ItemData> dataList = new List<ItemData>();
            for (int i = 0; i < tlItems.Count; i++)
            {
                dataList.Add(tlItems[i].Data);
            }

            return dataList;
        }

        public bool HasItems
        {
            get
            {
                return (this.Children.Count > 0);
            }
        }

        /// <summary>
        /// Data is returned in child order, which is also the order the organizer receives.
        /// </summary>
        public List<ItemData> GetAllItems()
        {
            List<ItemData> dataList = new List<ItemData>();
            for (int i = 0; i < this.Children.Count; i++)
            {
                dataList.Add(((TimelineBaseItem)this.Children[i]).Data);
            }

            return dataList;
        }

        /// <summary>
        /// Reflects the organizer's last Organize call.
        /// </summary>
        public double GetTotalDuration()
        {
            return m_ItemOrganizer.GetTotalDuration();
        }

        /// <summary>
        /// Rebuilds the visual for the matching child at the same index, carrying over the old
        /// StartTime. If nothing matches, it only reorganizes.
        /// </summary>
        public void UpdateItemData(ItemData item)
        {
            for (int i = 0; i < this.Children.Count; i++)
            {
                if (((TimelineBaseItem)this.Children[i]).Data.UniqueId == item.UniqueId)
                {
                    TimelineBaseItem newItem = TimelineItemFactory.CreateItemFromItemData(item, m_bActionControlsEnabled);
                    newItem.Data.StartTime = ((TimelineBaseItem)this.Children[i]).Data.StartTime;
                    this.Children.RemoveAt(i);
                    this.Children.Insert(i, newItem);
                    break;
                }
            }
            HandleOrganizeItems(false);
        }

        #endregion // Visual Tree Traversing
    }
}
