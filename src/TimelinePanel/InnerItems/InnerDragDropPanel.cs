using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MovieStudio.Classes.TransferItems;
using MovieStudio.Classes.ItemProcessor;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MovieStudio.Classes;
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.TimelinePanel.InnerItems
{
	public class InnerDragDropPanel : InnerItemPanel
	{
		static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		public delegate bool ItemActionHandler(ItemData item, MainCommands command, double fTime);
		public event ItemActionHandler OnItemAction;

		public enum DragAndDropHandlerState
		{
			DragStart,
			DragEnd,
			InDrag,
			ItemDropped
		};
		public delegate void DragAndDropStateHandler(DragAndDropHandlerState state, bool bFloatingObject);
		public event DragAndDropStateHandler OnDragDropState;

		const int DRAG_WAIT_COUNTER_LIMIT = 5;
		const int SNAP_DELTA = 10;
		const int SNAP_CUT_DELTA = 10;
		const int SNAP_MIN_ITEM_WIDTH = 5;

		//filter flags of transferred objects
		const int TRANSFER_MAGNETIC = 1;
		const int TRANSFER_FLOATING = 2;
		const int TRANSFER_TRANSITION = 4;

		//filter flags of timeline items
		const int ITEM_MAGNETIC = 2;
		const int ITEM_FLOATING = 4;
		const int ITEM_AUDIO_TRANSITION = 16;
		const int ITEM_FLOATING_VIDEO = 32;
		const int ITEM_ADVANCED_FLOATING_AUDIO = 64;
		const int ITEM_FLOATING_VIDEO_PART = 128;

		#region Private objects
		//required for snapping and other calcs
		private Dictionary<long, TimelineBaseItem> VisualItemsList = new Dictionary<long, TimelineBaseItem>();
		private DragAdorner m_dragAdorner = null;
		private ScrollViewer m_Scrollviewer = null;
		private TimelineBaseItem m_StartDragObject = null;
		private TimelineBaseItem m_CuttingObject = null;
		private TimelineBaseItem m_ExternalDropObject = null; //needed to keep track of external 
		//element (we need the parent with the Uid for snapping, which is not availeble in drop operation)
		private int m_BestPosition;
		private int m_StartPosition;
		private bool m_bIsMouseDown = false;
		private bool m_bIsInternalDragging = false;
		private bool m_bIsExternalDragging = false;
		private bool m_bIsCutting = false;
		private Point m_ptEventStartPosition;
		private int m_nDragScrollWaitCounter;
		private bool m_bDraggingAllowed = true;
		private ICursorHandlingProvider m_CursorHandlingProvider;
		List<TimelineBaseItem> m_ItemsAtMousePos  = null;
		MainCommands m_ActualItemCommand = MainCommands.none;
		TimelineBaseItem m_FirstSelectedItem = null;
		bool m_bHandlersRegistered = false;
		bool m_bDragSelection = false;
		#endregion
		public InnerDragDropPanel(ScrollViewer scrollviewer, ICursorHandlingProvider cursorHandlingProvider)
			: base(true)
		{
			m_BestPosition = -1;
			m_StartPosition = -1;
			m_Scrollviewer=scrollviewer;
			m_CursorHandlingProvider = cursorHandlingProvider;
			AllowDrop = true;
			m_FirstSelectedItem = null;
			m_ActualItemCommand = MainCommands.none;
			Loaded += new RoutedEventHandler(DragDropPanel_Loaded);			
		}

		void DragDropPanel_Loaded(object sender, RoutedEventArgs e)
		{
			if (!m_bHandlersRegistered)
			{
				PreviewMouseLeftButtonDown += new MouseButtonEventHandler(DragDropPanel_PreviewMouseLeftButtonDown);
				PreviewMouseLeftButtonUp += new MouseButtonEventHandler(DragDropPanel_PreviewMouseLeftButtonUp);
				PreviewMouseMove += new MouseEventHandler(DragDropPanel_PreviewMouseMove);
				MouseLeave += new MouseEventHandler(InnerDragDropPanel_MouseLeave);
				PreviewDrop += new DragEventHandler(DragDropPanel_PreviewDrop);
				PreviewQueryContinueDrag += new QueryContinueDragEventHandler(DragDropPanel_PreviewQueryContinueDrag);
				PreviewDragEnter += new DragEventHandler(DragDropPanel_PreviewDragEnter);
				PreviewDragOver += new DragEventHandler(DragDropPanel_PreviewDragOver);
				PreviewDragLeave += new DragEventHandler(DragDropPanel_PreviewDragLeave);
			}
			m_bHandlersRegistered = true;
			m_bDraggingAllowed = true;
		}

		void DragDropPanel_PreviewDragEnter(object sender, DragEventArgs e)
		{
			//1. check if this is an external drag
			if (!m_bIsInternalDragging && !m_bIsExternalDragging)
			{
				m_bIsExternalDragging = StartExternalDragging(e);
			}

			if (!m_bIsInternalDragging)
			{
				e.Effects = m_bIsExternalDragging==true ? DragDropEffects.Copy : DragDropEffects.None;
			}
			e.Handled = true;
		}

		void DragDropPanel_PreviewDragLeave(object sender, DragEventArgs e)
		{
			//1. check if this is an external drag
			if (!m_bIsInternalDragging)
			{
				e.Effects = m_bIsExternalDragging == true ? DragDropEffects.Copy : DragDropEffects.None;
			}
			e.Handled = true;
		}

		void CleanAllHoveredVisualItems()
		{
			foreach (var keyValuePair in VisualItemsList)
			{
				keyValuePair.Value.moveTo(0);
			}
			VisualItemsList.Clear();
		}

		//(interne) Items, die im Bereich des MousePos liegen, werden in VisualItemsList aufgenommen
		bool UpdateSnappingElementsAtMousePos(Point p, bool bIsTransitionItem)
		{
			List<TimelineBaseItem> list = GetTimeLineItemsAtXRange(p.X, SNAP_DELTA * 2, ITEM_MAGNETIC);

			//2. add all elements that are placed at position p and check if they truely snap
			foreach (TimelineBaseItem t in list)
			{
				if (!VisualItemsList.ContainsKey(t.UniqueId))
				{
					VisualItemsList.Add(t.UniqueId, t);					
				}
			}

			//3. now for each element in the drag list decide if we are close enough to any element currently dragged
			//collect all keys of element that are still in visual items list
			var keySet = new List<long>(VisualItemsList.Keys);
			
			double fBestValue = 1E50;
			m_BestPosition = -1;
			// With a single candidate, a transition item only counts when it lands on an audio
			// transition, so the front/back snapping below is skipped.
			bool bSearchingForTransitionItem = (bIsTransitionItem) && (keySet.Count() == 1);
			bool bTransitionItemToner = false;

			for (int i = 0; i < keySet.Count(); i++)
			{
				TimelineBaseItem t = VisualItemsList[keySet[i]];
				double dStart = GetItemScreenStartPos(t);
				double dFront = Math.Abs(dStart - p.X);
				// dBack is the distance from the cursor to the item end: with start 100, width 50
				// and cursor at 148 it is |100 - 148 + 50| = 2.
				double dBack = Math.Abs(dStart - p.X + t.ActualWidth);
				if ((!bTransitionItemToner) && ((bIsTransitionItem) && (((t.FilterValue & ITEM_AUDIO_TRANSITION) > 0))))
				{
					bTransitionItemToner = true;
					// A transition item dropped over an audio transition takes that item's index,
					// and the later snap checks no longer override it.
					m_BestPosition = InternalChildren.IndexOf(t);
				}

				if (!bSearchingForTransitionItem && ((dFront < SNAP_DELTA) || (dBack < SNAP_DELTA)))
				{
					if (dFront < dBack)
					{
						if (dFront < fBestValue)
						{
							fBestValue = dFront;
							// Snapping to the front inserts before the item, and snapping to the
							// back (below) inserts after it at index + 1.
							if (!bTransitionItemToner)
							  m_BestPosition = InternalChildren.IndexOf(t);
						}
						// The neighbour is shifted by SNAP_DELTA pixels to open a visible gap;
						// moveTo(0) puts it back when it is no longer close.
						t.moveTo(SNAP_DELTA);
					}
					else
					{
						if (dBack < fBestValue)
						{
							fBestValue = dBack;
							if (!bTransitionItemToner)
							  m_BestPosition = InternalChildren.IndexOf(t) + 1;
						}
						t.moveTo(-SNAP_DELTA);
					}
				}
				else //Not close to a snapping item, make sure to toner 
				{
					t.moveTo(0);
					// Removing the key while iterating is allowed because the loop walks a copy of
					// the keys taken beforehand.
					VisualItemsList.Remove(t.UniqueId);
				}
			}
			// The drop is accepted when nothing magnetic is near, when a transition target was
			// found, or when at least one item is still within snapping range.
			return ((list.Count == 0) || bTransitionItemToner || ((!bSearchingForTransitionItem) && (VisualItemsList.Count > 0)));
		}

		bool CheckItemsStartPositions(List<TimelineBaseItem> items, double fReferencePos, out double fResult)
		{
			bool ret = false;
			fResult = 0;
			foreach (TimelineBaseItem item in items)
			{
				double startPos = GetItemScreenStartPos(item);
				fResult = startPos - fReferencePos;
				if (Math.Abs(fResult) < SNAP_DELTA)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		bool CheckItemsEndPositions(List<TimelineBaseItem> items, double fReferencePos, out double fResult)
		{
			bool ret = false;
			fResult = 0;
			foreach (TimelineBaseItem item in items)
			{
				double endPos = GetItemScreenEndPos(item);
				fResult = endPos - fReferencePos;
				if (Math.Abs(fResult) < SNAP_DELTA)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		double GetReferenceOffset(Point p)
		{
			double fResult = 0;
			if (m_dragAdorner != null)
			{
				Vector initialOffset = m_dragAdorner.GetInitialOffset();

				//first check the item start positions
				List<TimelineBaseItem> list = GetTimeLineItemsAtXRange(p.X - initialOffset.X, SNAP_DELTA, 8);
				// Filter value 8 is used for start-edge candidates and 16 for end-edge candidates;
				// the first edge within SNAP_DELTA wins, and the play cursor is checked only if no
				// edge matched.
				if (CheckItemsStartPositions(list, p.X - initialOffset.X, out fResult))
				{
					return fResult;
				}

				list = GetTimeLineItemsAtXRange(p.X - initialOffset.X, SNAP_DELTA, 16);
				if (CheckItemsEndPositions(list, p.X - initialOffset.X, out fResult))
				{
					return fResult;
				}

				//then check the cursor position
				double fCursorPos = m_CursorHandlingProvider.GetCursorPosition() * m_fScale;
				// Example: with the cursor at 205 px and the grey box's left edge at 200 px, the
				// offset is 5, which moves the box onto the cursor.
				double fDelta = fCursorPos - (p.X - initialOffset.X);
				if (Math.Abs(fDelta) < SNAP_DELTA)
				{
					return fDelta;
				}
			}
			return 0;
		}

		void DragDropPanel_PreviewDragOver(object sender, DragEventArgs e)
		{
			//1. check if this is an external drag
			bool bInDrag = m_bIsInternalDragging || m_bIsExternalDragging;

			if ( (bInDrag) && 
				 (e.Data.GetDataPresent(TransferObject.DraggingId))
			   )
			{
				//Before we update, we get some info
				var obj = (TransferObject)e.Data.GetData(TransferObject.DraggingId);
				Point screenPos = e.GetPosition(m_Scrollviewer);
				Point actPos = e.GetPosition(this);

				if ((obj.FilterValue & TRANSFER_MAGNETIC) > 0)
				{
					//2. Update hovered visual items
					bInDrag = UpdateSnappingElementsAtMousePos(actPos, ((obj.FilterValue & TRANSFER_TRANSITION) > 0));
				}
				else if (((obj.FilterValue & TRANSFER_FLOATING) > 0))
				{
					// Only Control on its own turns on floating snapping; Control+Shift does not,
					// because this compares for equality.
					if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						// The offset shifts only the preview position; DropFloatingElement works
						// out the same offset again when the item is dropped.
						screenPos.X += GetReferenceOffset(actPos);
					}
				}

				//3. Update Dragging Adorner
				UpdateDragAdorner(screenPos);

				//4. Check if and we need to scroll to display the whole item
				HandleDragScrolling(e);
				if (OnDragDropState != null)
				{
					OnDragDropState(DragAndDropHandlerState.InDrag, (((obj.FilterValue & TRANSFER_FLOATING) > 0)));
				}
			}

			//5. set effect
			if (!bInDrag)
			{
				e.Effects = DragDropEffects.None;
			}
			else
			{
				e.Effects = m_bIsInternalDragging == true ? DragDropEffects.Move : DragDropEffects.Copy;
			}
			e.Handled = true;
		}

		void DragDropPanel_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			//check for pressed Escape key
			if (e.EscapePressed)
			{
				e.Action = DragAction.Cancel;
				//give the panel the chance do clean up stuff
				ResetState();
				DeinitializeAdorners();
				e.Handled = true;
			}
		}

		//Element is getting dragged (from the panel), dropping it snapping position, delete and replace original position item
		bool DropSnappedElement(DragEventArgs e, TimelineBaseItem droppedItem, bool bInternalDragDrop)
		{
			//In newer implementation, the position may not found at the end of the item
			//get here the migth have been two dragging positions moving left and right
			//so the value may be either incorrect

			if (m_BestPosition < 0)
				m_BestPosition = Math.Max(m_StartPosition, 0); //we drop outside timeline, so process this as simple operation

			// If the best position equals the original index, the item stays where it is, and the
			// caller then keeps the original item instead of removing it.
			bool bInPlaceSnapping = m_BestPosition == m_StartPosition;
			// The start position is used only once, so a second dropped item cannot compare itself
			// against the first item's origin.
			m_StartPosition = -1;
			if (!bInPlaceSnapping)
			{
				//Now we have the drop position, insert the item there
				//Note: use a flag to suppress the removement of the adorners, in the next operation
				InsertItem(droppedItem, m_BestPosition, false);
			}
			return bInPlaceSnapping;
		}

		//Element is getting dragged, dropping it free moving position, delete and replace original position item
		void DropFloatingElement(DragEventArgs e, TimelineBaseItem droppedItem, bool bInternalDragDrop)
		{
			bool bCanBeAdded = false;

			//1. calc the "new" start position on (either internal or external dragging) - do not use
			// the drop position if the new drag preview is present
			// we got a bug here. -> if we put the item on an single video, the calculuated position 
			// differs from the grey box. We need to use a more simlified approach here: use the render position
			Point screenPos = e.GetPosition(m_Scrollviewer);

			if (m_dragAdorner != null)
			{
				//The drop position is always the upper left position of the grey box
				screenPos.X += m_Scrollviewer.HorizontalOffset;
				if (Keyboard.Modifiers == ModifierKeys.Control)
				{
					screenPos.X += GetReferenceOffset(e.GetPosition(this));
				}
				screenPos.X -= m_dragAdorner.GetInitialOffset().X;
			}

			//ok, we check is this position is possible
			screenPos.X = Math.Min(Math.Max(screenPos.X, 0), TimeToScreenPos(GetTotalDuration()));

			TimelineBaseItem overItem = GetTopMostTimeLineItemAtXPos(screenPos.X, TimelineBaseItem.FilterChainedVideoPictureItemData);
			if (overItem != null)
			{
				// A copy is taken before the data is changed, so that an internal move that gets
				// rejected can put the item back in its earlier state.
				TimelineBaseItem newDroppedItem = (TimelineBaseItem)droppedItem.Clone();
				IReferenceItemData editDropRefItem = droppedItem.Data as IReferenceItemData;
				if (editDropRefItem != null)
				{
					bCanBeAdded = true;
					editDropRefItem.ReferenceId = overItem.UniqueId;
					// StartTime is set only after ReferenceId, as in
					// AddItemAtNearestCursorPosition.
					droppedItem.Data.StartTime = ScreenToTime(screenPos.X);
					if (bInternalDragDrop)
					{
						//Special case: We clamp the item only when it is to long
						double fPreviewDuration = Math.Max(0, Math.Min(droppedItem.Data.Duration, GetTotalDuration() - droppedItem.Data.StartTime));
						// Anything shorter than 0.2 s is treated as not fitting on the timeline.
						if (fPreviewDuration < 0.2)
						{
							AddItem(newDroppedItem, false); //fall back into old state
							bCanBeAdded = false;
						}
					}
					else if ((droppedItem.FilterValue & ITEM_FLOATING_VIDEO) > 0)
					{
						double fOldDuration = droppedItem.Data.Duration;
						// A floating video is cut so it ends with the clip under it. Example: a
						// clip spanning 10 s to 14 s and a drop at 12 s limits an 8 s item to 2 s.
						droppedItem.Data.Duration = Math.Max(0, Math.Min(fOldDuration, overItem.Data.StartTime + overItem.Data.Duration - ScreenToTime(screenPos.X)));
						if (droppedItem.Data.Duration < 0.2)
						{
							//on dragging over the end of the video (no blocking item is there),the last hover is not updated, so 
							//the new duration is incorrect
							droppedItem.Data.Duration = Math.Max(0, Math.Min(fOldDuration, GetTotalDuration() - ScreenToTime(screenPos.X)));
							if (droppedItem.Data.Duration < 0.2)
							{
								bCanBeAdded = false;
							}
						}
					}
					else if ((droppedItem.FilterValue & ITEM_FLOATING_VIDEO_PART) > 0)
					{
						droppedItem.Data.Duration = Math.Max(0, Math.Min(droppedItem.Data.Duration, GetTotalDuration() - ScreenToTime(screenPos.X)));
						if (droppedItem.Data.Duration < 0.2)
						{
							bCanBeAdded = false;
						}
					}
					if (bCanBeAdded)
					{
						AddItem(droppedItem, false);
					}
				}
			}
			// The effect is cleared so the drag source does not treat the drop as a move as well.
			e.Effects = DragDropEffects.None;
			if (!bCanBeAdded)
			{
				utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_not_allowed);
			}
		}


		/// <summary>
		/// This sorts by descending start time so that later items are inserted first and earlier
		/// indexes stay valid. It never returns 0, so equal start times are not in a fixed order.
		/// </summary>
		static int DescItemTimeComparer(TimelineBaseItem i1, TimelineBaseItem i2)
		{
			if (i1.Data.StartTime > i2.Data.StartTime)
				return -1;
			return 1;
		}

		void CleanUpItems()
		{
			bool bMessageShown = false;
			bool bItemRemoved = true;
			// Only one item is removed per pass and the scan then starts again from the end,
			// because removing an item can make another one not allowed.
			while ((bItemRemoved) && (InternalChildren.Count > 0))
			{
				bItemRemoved = false;
				for (int i = InternalChildren.Count - 1; i >= 0; i--)
				{
					if (!IsActualItemAllowedDetail(i))
					{
						bItemRemoved = true;
						bMessageShown = true;
						InternalChildren.RemoveAt(i);
						break;
					}
				}
			}
			if (bMessageShown)
			{
				utils.HandleTimelinePanelMessage(MainWindow.Instance,ItemResults.ir_additional_items_deleted );
			}
		}

		void DragDropPanel_PreviewDrop(object sender, DragEventArgs e)
		{
			// A drop that DragOver rejected is consumed here without doing anything.
			if (e.Effects == DragDropEffects.None)
			{
        e.Handled = true;
				return;
			}
			bool bNotAllowed = false;
			List<TimelineBaseItem> droppedItems = null;
			bool bObjectIsInItemList = false;
			bool bLocalDrop = false;
			bool bAddedItems = false;
			log.Info("dropping - internal: " + m_bIsInternalDragging.ToString() + " / external " + m_bIsExternalDragging.ToString());
			//1. Check if this is a real drag event
			if ((m_bIsInternalDragging == true) || (m_bIsExternalDragging == true))
			{
				//addtional internal drag stuff
				if ((m_StartDragObject != null) && (m_bIsInternalDragging))
				{
					bLocalDrop = true;
					// Clones of the selection are inserted, and the originals are removed
					// afterwards from a fresh, non-cloned selection list.
					droppedItems = GetSelectedItems(true);
					foreach (TimelineBaseItem i in droppedItems)
					{
						if (i.Data.UniqueId == m_StartDragObject.Data.UniqueId)
						{
							bObjectIsInItemList = true;
							log.Info("internal dropping - item is in list");
							break;
						}
					}
					if (!bObjectIsInItemList)
					{
						// If the dragged item was not selected, it is moved together with the
						// selection.
						droppedItems.Add(m_StartDragObject.Clone());
						bAddedItems = true;
					}
				}
				else if (m_bIsExternalDragging)
				{
					droppedItems = new List<TimelineBaseItem>();
					//depending on the origin of the drag operation we may find a TransferObject contained in the DragEventArgs-data
					//we may find a single Easy-TimelineBaseItem in m_ExternalDropObject, which is part of the original externaldrop object list
					//we may need to create a new TimelineBaseItem

					if (m_ExternalDropObject != null)
					{
						log.Info("dropping - externalDropObject exists");
						droppedItems.Add(m_ExternalDropObject);
						bAddedItems = true;
					}
					else
					{
						var tObject = (TransferObject)e.Data.GetData(TransferObject.DraggingId);
						if (tObject != null)
						{
							log.Info("dropping - TransferObject available");
							TimelineBaseItem dataEx = TimelineItemFactory.CreateItemFromTransferredObject(tObject);
							if (dataEx != null)
							{
								log.Info("dropping - could create item from transfer object");
								droppedItems.Add(dataEx);
								bAddedItems = true;
							}
						}
						else if ((e.Data is DataObject) && ((DataObject)e.Data).ContainsFileDropList())
						{
							log.Info("dropping - filelist detected");
							foreach (string s in ((DataObject)e.Data).GetFileDropList())
							{
								Peru.Uri uri = Peru.Pathes.NativePathToUri(s);
                TimelineBaseItem dataEx = TimelineItemFactory.CreateItemFromUriObject(uri);
								if (dataEx != null)
								{
									droppedItems.Add(dataEx);
									bAddedItems = true;
								}
								else
								{
									bNotAllowed = true;
								}
							}
						}
					}
					// This cleanup applies only to external drags; internal drags are cleaned up
					// after DoDragDrop returns in StartInternalDragging.
					DeinitializeAdorners();
					ResetState();
				}



				if (bNotAllowed)
				{
					log.Info("dropping - show codec error");
					MainWindow.Instance.ShowCodecError();
				}
				//2. process the items, depending on their own properties
				if (droppedItems != null)
				{
					log.Info("dropping - item list prepared");
					droppedItems.Sort(DescItemTimeComparer);
					bool bInPlaceDropping = false;
					foreach (TimelineBaseItem item in droppedItems)
					{
						if ((item.FilterValue & ITEM_MAGNETIC) > 0)
						{
							log.Info("dropping - snapping element");
							// Only the last magnetic item's result decides whether the original
							// stays in place.
							bInPlaceDropping = DropSnappedElement(e, item, bLocalDrop);
							continue;
						}
						else if ((item.FilterValue & ITEM_FLOATING) > 0)
						{
							log.Info("dropping - floating element");
							DropFloatingElement(e, item, bLocalDrop);
							continue;
						}
						// Every dropped item must be either magnetic or floating.
						throw new Exception("timelinebaseitem not corrected initialized");
					}

					if (bLocalDrop)
					{
						droppedItems = GetSelectedItems(false);
						if (droppedItems != null)
						{
							if ((!bObjectIsInItemList) && (!bInPlaceDropping))
							{
								droppedItems.Add(m_StartDragObject);
							}
							foreach (TimelineBaseItem i in droppedItems)
							{
								// For an in-place drop the original dragged item is kept, and only
								// the other originals are removed.
								if ((!bInPlaceDropping) || (i.Data.UniqueId != m_StartDragObject.Data.UniqueId))
								{
									InternalChildren.Remove(i);
								}
							}
						}
					}
				}

				//Before we rebuild and cleanup the items, we iterate first item the list and search
				//for items that are no longer allowed. A single media type can be inserted in two
				//or more different timeline panels (e.g. video-effects, audio-tracks) so we need
				//the option to ignore and delete the current (armed) item
				CleanUpItems();

				HandleOrganizeItems(true);
				if (bAddedItems)
				{
					if (OnDragDropState != null)
					{
						OnDragDropState(DragAndDropHandlerState.ItemDropped, false);
					}
				}
			}
			e.Handled = true;
		}
		#region Mouse and DragDrop Logic

		void DragDropPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			bool bDragging = m_bIsCutting || m_bIsInternalDragging || m_bIsExternalDragging;
			if (m_bIsCutting)
			{
				if (m_CuttingObject != null)
				{
					// The resize result is in pixels; it is turned into start and length times for
					// ItemResizer before the width is applied.
					Rect newRect = m_CuttingObject.GetResizingResult();
					ItemResizer resizer = new ItemResizer(ScreenToTime(newRect.X), ScreenToTime(newRect.Width));
					resizer.process(m_CuttingObject.Data);
					m_CuttingObject.Width = newRect.Width;
					DeinitializeAdorners();
					HandleOrganizeItems(true);
				}
			}			
			ResetState();

			if (bDragging)
			{
				// After any drag or cut, this call with null makes the item at the mouse the new
				// selection anchor.
				UpdateSelections(null,false,false,false);				
			}
			else if (m_bDragSelection)
			{
				bool bCtrl = (((int)Keyboard.Modifiers & (int)ModifierKeys.Control) > 0);
				bool bShift = (((int)Keyboard.Modifiers & (int)ModifierKeys.Shift) > 0);

				// A click on an already selected item without modifiers selects just that item,
				// but only on mouse up, so that a drag can still move the whole selection.
				if (!bCtrl && !bShift)
				{
					UpdateSelections(m_ItemsAtMousePos, bCtrl, bShift, false);
				}
			}
			m_bDragSelection = false;
		}

		//http://www.codeproject.com/Articles/21058/Simple-Movable-Resizable-and-Rotatable-Signature-U.aspx
		void UpdateHovers(TimelineBaseItem hoveredItem, double fScreenPosX, bool bMouseNearCursor)
		{
			bool bCuttingHovered = false;
			bool bItemHovered = false;
			if (DraggingAllowed)
			{
				for (int i= 0; i < InternalChildren.Count; i++)
				{
					var item = (TimelineBaseItem)InternalChildren[i];
					bool bModified = item.SetHovered(item == hoveredItem);
					if (item.GetHovered)
					{
						double startPos = GetItemScreenStartPos(item);
						double endPos = GetItemScreenEndPos(item);
						double dWidth = endPos - startPos;
						// An item is given an edge zone only if it is wider than
						// SNAP_MIN_ITEM_WIDTH. The end edge is checked first, so on narrow items
						// the end wins where the two zones overlap.
						if ((dWidth > SNAP_MIN_ITEM_WIDTH) && ((endPos - fScreenPosX) < SNAP_CUT_DELTA))
						{
							// CuttingHovered is 2 for the end edge and 1 for the start edge;
							// CuttingStarted treats 1 as cutting from the start.
							item.CuttingHovered = 2;
							bCuttingHovered = true;
						}
						else if ((dWidth > SNAP_MIN_ITEM_WIDTH) && ((fScreenPosX - startPos) < SNAP_CUT_DELTA))
						{
							item.CuttingHovered = 1;
							bCuttingHovered = true;
						}
						else
						{
							item.CuttingHovered = 0;
							bItemHovered = true;
						}
					}
					else 
					{
						item.CuttingHovered = 0;
					}
					if (bModified)
					{
						Panel.SetZIndex(InternalChildren[i], ((TimelineBaseItem)InternalChildren[i]).zOrder);
					}
				}
			}
			if (DraggingAllowed && bMouseNearCursor)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.ScrollWE;
			}
			else if (bCuttingHovered)
			{
				Mouse.OverrideCursor = System.Windows.Input.Cursors.ScrollWE;
			}
			else if (bItemHovered)
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
			else
			{
				Mouse.OverrideCursor = null;
			}
			// While the item has an action available, the hand cursor overrides every other
			// cursor.
			if (m_ActualItemCommand != MainCommands.none) 
			{
				Mouse.OverrideCursor = Cursors.Hand;
			}
		}


		public bool PositionCursorDraggingAllowed()
		{
			return DraggingAllowed && (m_ActualItemCommand == MainCommands.none);
		}



		//Will never be called when DragDrop fires
		void InnerDragDropPanel_MouseLeave(object sender, MouseEventArgs e)
		{
			//1. Check if this is a real drag event
			if (e.LeftButton!=MouseButtonState.Pressed)
			{
				DeinitializeAdorners();
				ResetState();
			}
			Mouse.OverrideCursor = null;
			UpdateHovers(null, -1, false);
		}

		void CheckForActualItemAction(MouseEventArgs e)
		{
			// m_ItemsAtMousePos is filled by the mouse move handler; the mouse down handler also
			// expects it to be set.
			if (m_ItemsAtMousePos.Count > 0)
			{
				m_ActualItemCommand = m_ItemsAtMousePos[0].GetActualItemCommand(e);
			}
			else
			{
				m_ActualItemCommand = MainCommands.none;
			}
		}

		void DragDropPanel_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (sender is InnerDragDropPanel)
			{
				Point actPos = e.GetPosition((InnerDragDropPanel)sender);
				m_ItemsAtMousePos = GetTimeLineItemsAtPoint(actPos, TimelineBaseItem.FilterBaseItem);
				CheckForActualItemAction(e);
				if (m_bIsMouseDown)
				{
					//if this is the first time the mouse is moved we check if we are realy going to DragDrop
					if (m_StartDragObject != null)
					{
						if ((!m_bIsInternalDragging) &&
						    ((Math.Abs(actPos.X - m_ptEventStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                (Math.Abs(actPos.Y - m_ptEventStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance) ))
						{
							m_bDragSelection = false;
							// The drag starts only after the mouse moves past the system drag
							// distance, so a plain click still counts as a selection.
							StartInternalDragging(e.GetPosition(m_StartDragObject));
						}
					}
					else if (m_CuttingObject != null)
					{
						if (!m_bIsCutting)
						{
							if ((Math.Abs(actPos.X - m_ptEventStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance) ||
								(Math.Abs(actPos.Y - m_ptEventStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance))
							{
								m_bDragSelection = false;
								CuttingStarted(actPos);
								// The return skips the resize update for this move; the next move
								// moves the edge.
								return;
							}
						}
						if (m_bIsCutting)
						{
							if (m_CuttingObject != null)
							{
								m_CuttingObject.UpdateResizingPosition(actPos.X, m_fScale);
							}
						}
					}
				}
				else
				{
					var fX = e.GetPosition((InnerDragDropPanel)sender).X;
					// X must be positive, so the value -1 passed for "no item" never counts as
					// near the cursor.
					bool bMouseNearCursor = (fX > 0) && Math.Abs(TimeToScreenPos(m_CursorHandlingProvider.GetCursorPosition()) - fX) < SNAP_CUT_DELTA;
					if (m_ItemsAtMousePos.Count > 0)
					{
						UpdateHovers(m_ItemsAtMousePos[0], fX, bMouseNearCursor); 
					}
					else
					{
						UpdateHovers(null, -1, bMouseNearCursor);
					}
				}
			}
		}

		bool IsSameSelectionType(TimelineBaseItem item1, TimelineBaseItem item2)
		{
			if ((item1 == null) && (item2 == null))
				return true;
			if ((item1 == null) || (item2 == null))
				return false;
			
			bool b1 = Classes.utils.IsReferenceItem(item1.Data);
			bool b2 = Classes.utils.IsReferenceItem(item2.Data);
			return (b1 == b2);
		}

    TimelineBaseItem getFirstIdenticalItemType(TimelineBaseItem refitem, List<TimelineBaseItem> Items)
    {
      if ((Items==null) || (Items.Count==0))
        return null;

      foreach (var item in Items)
      {
        if (Classes.utils.IsReferenceItem(refitem.Data) == Classes.utils.IsReferenceItem(item.Data))
          return item;
      }
      return null;
    }

    void UpdateSelections(List<TimelineBaseItem> ItemsAtMousePos, bool bCtrl, bool bShift, bool bMouseDown)
		{
			TimelineBaseItem itemAtMousePos = null;
			if ((ItemsAtMousePos != null) && (ItemsAtMousePos.Count > 0))
			{
				itemAtMousePos = ItemsAtMousePos[0];
			}

			// Precondition: with bMouseDown set, ItemsAtMousePos must not be empty, because
			// itemAtMousePos is read here.
			if ((bMouseDown) && (!bShift) && (!bCtrl) && (itemAtMousePos.Selected))
			{
				m_bDragSelection = true; //wait for mouseup
				return;
			}

			if ((m_FirstSelectedItem == null) || (itemAtMousePos == null) || ((!bShift) && (!bCtrl)))
			{
				m_FirstSelectedItem = itemAtMousePos;
			}

			//Handling if the second selected item is of a different type (copy+paste from audio to video etc.)
			//1. Ctrl selection
			if ((m_FirstSelectedItem != null) && (ItemsAtMousePos != null) && (ItemsAtMousePos.Count > 0))
			{
				// Ctrl-clicking an item of a different reference kind starts a new selection with
				// that item as the anchor.
				if ((bCtrl) && (!IsSameSelectionType(m_FirstSelectedItem, ItemsAtMousePos[0])))
				{
					m_FirstSelectedItem = ItemsAtMousePos[0];
					itemAtMousePos = m_FirstSelectedItem;
					for (int i = 0; i < InternalChildren.Count; i++)
					{
						var item = (TimelineBaseItem)InternalChildren[i];
						if (item != itemAtMousePos)
						{
							item.Selected = false;
						}
					}
				}
			}

			//2. Simple mouse move selection
			if ((m_FirstSelectedItem != null) && (ItemsAtMousePos != null) && (ItemsAtMousePos.Count > 0))
			{
				if ((bShift) && (!IsSameSelectionType(m_FirstSelectedItem, ItemsAtMousePos[0])))
				{
          //since shift is combined with other selection types like ctrl, 
          //we check if the firstselected type is available in the list of found items

          TimelineBaseItem item = getFirstIdenticalItemType(m_FirstSelectedItem, ItemsAtMousePos);
          if (item == null)
          {
            // If no item of the anchor's kind is under the mouse, Shift falls back to selecting
            // only the clicked item.
            m_FirstSelectedItem = ItemsAtMousePos[0];
            itemAtMousePos = m_FirstSelectedItem;
            ForceSingleItemSelection(itemAtMousePos, true);
            return;
					}
          else
          {
            itemAtMousePos = item;
          }
				}
			}

			if (bShift)
			{
				//search all items between these two and select them
				double startTime = Math.Min(m_FirstSelectedItem.Data.StartTime, itemAtMousePos.Data.StartTime);
				double endTime = Math.Max(m_FirstSelectedItem.Data.StartTime + m_FirstSelectedItem.Data.Duration, itemAtMousePos.Data.StartTime + itemAtMousePos.Data.Duration);
				for (int i = 0; i < InternalChildren.Count; i++)
				{
					var item = (TimelineBaseItem)InternalChildren[i];
					// An item is selected if its start or its end lies strictly inside the range;
					// the bounds themselves do not count, so the anchor is selected only when
					// another item defines a wider range.
					item.Selected = ( ((item.Data.StartTime > startTime) && (item.Data.StartTime < endTime))
						            || ((item.Data.StartTime + item.Data.Duration > startTime) && (item.Data.StartTime + item.Data.Duration < endTime)))
								    && IsSameSelectionType(item, m_FirstSelectedItem);
				}
			}
			else
			{
				for (int i = 0; i < InternalChildren.Count; i++)
				{
					var item = (TimelineBaseItem)InternalChildren[i];
					if (item == itemAtMousePos)
					{
						// Ctrl toggles the item, but only when it matches the anchor's kind.
						item.Selected = bCtrl ? !item.Selected && IsSameSelectionType(item, m_FirstSelectedItem) : IsSameSelectionType(item, m_FirstSelectedItem);
					}
					else if (!bCtrl)
					{
						item.Selected = false;
					}
				}
			}
		}

    private bool CommandNeedsSingleItemSelection(MainCommands command)
    {
      switch (command)
      {
        case MainCommands.itemaddeffect:
        case MainCommands.itemedittext:
        case MainCommands.itemstartend:
        case MainCommands.itemnormalize:
        case MainCommands.itemsplitting:
          {
            return true;
          }
      }
      return false;
    }

    public void ForceSingleItemSelection(TimelineBaseItem itemToSelect, bool bNeedSingleItemOnly)
    {
      for (int i = 0; i < InternalChildren.Count; i++)
      {
        var item = (TimelineBaseItem)InternalChildren[i];
        if (bNeedSingleItemOnly)
        {
          item.Selected = (item == itemToSelect);
        }
        else
        {
          item.Selected = (item == itemToSelect) || item.Selected;
        }
      }
    }

		void DragDropPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (sender is InnerDragDropPanel)
			{
				m_StartDragObject = null;
				m_CuttingObject = null;
				m_ExternalDropObject = null;
				if (!m_CursorHandlingProvider.IsEditingBlocked())
				{
          //1. left doubleclick -> open edit-dialog for this item (so) skip all other stuff here
					if (m_ItemsAtMousePos.Count > 0)
					{
						if (e.ClickCount >= 2)
						{
              if (m_ActualItemCommand == MainCommands.none)
              {
                MainCommands command = m_ItemsAtMousePos[0].GetDoubleclickCommand();
                if (command != MainCommands.none)
                {
                  m_CuttingObject = null;
                  m_StartDragObject = null;
                  
                  //Items are in position as detected

                  ForceSingleItemSelection(m_ItemsAtMousePos[0], true);
                  if (OnItemAction != null)
                  {
                    //retrieve the actual doubleclicked position
                    m_CursorHandlingProvider.SetCursorPosition(ScreenToTime(e.GetPosition((InnerDragDropPanel)sender).X), true);
                    // The time passed is the offset of the double click inside the item.
                    OnItemAction(m_ItemsAtMousePos[0].Data.Clone(false), command, ScreenToTime(e.GetPosition((InnerDragDropPanel)sender).X) - m_ItemsAtMousePos[0].Data.StartTime);
                    return;
                  }
                }
              }
						}
						//2. Aktionen, die im TimelineBaseItem festgelegt sind (wie z.B. einen Effeftn anlegen)
            else if (m_ActualItemCommand != MainCommands.none)
            {
              bool bNeedSingleItemOnly = CommandNeedsSingleItemSelection(m_ActualItemCommand);
              ForceSingleItemSelection(m_ItemsAtMousePos[0], bNeedSingleItemOnly);
              if (OnItemAction != null)
              {
                OnItemAction(m_ItemsAtMousePos[0].Data.Clone(false), m_ActualItemCommand, -1);
                return;
              }
						}
						else 
						{
							//3. This is a item dragging ))or clicking) action
							//update item selection
							bool bCtrl = (((int)Keyboard.Modifiers & (int)ModifierKeys.Control) > 0);
							bool bShift = (((int)Keyboard.Modifiers & (int)ModifierKeys.Shift) > 0);
							UpdateSelections(m_ItemsAtMousePos, bCtrl, bShift, true);
							if (DraggingAllowed)
							{
								if (m_ItemsAtMousePos[0].CuttingHovered > 0)
								{
									m_CuttingObject = m_ItemsAtMousePos[0];
								}
								else if (m_ItemsAtMousePos[0].GetHovered)
								{
									m_StartDragObject = m_ItemsAtMousePos[0];
								}
								// Mouse down counts as a drag or cut start only when an edge or
								// the item body was hovered.
								m_bIsMouseDown = (m_StartDragObject != null) || (m_CuttingObject != null);
								if (m_bIsMouseDown) //initialize new mouse capture object
								{
									m_ptEventStartPosition = e.GetPosition((InnerDragDropPanel)sender);
								}
							}
						}
					}
					else
					{
						TimelineBaseItem itemAtMousePos = GetTopMostTimeLineItemAtXPos(e.GetPosition((InnerDragDropPanel)sender).X, TimelineBaseItem.FilterBaseItem);
						ForceSingleItemSelection(itemAtMousePos, true); //just to clean up
					}
				}
			}
		}

		void ResetState()
		{
			if (OnDragDropState != null)
			{
				OnDragDropState(DragAndDropHandlerState.DragEnd, false);
			}
			Mouse.Capture(null);
			m_bIsMouseDown = false;
			m_bIsInternalDragging = false;
			m_bIsExternalDragging = false;
			m_bIsCutting = false;
			m_StartDragObject = null;
			m_CuttingObject = null;
			m_ExternalDropObject = null;

			//Clean Up all hovered visual shadow items
			CleanAllHoveredVisualItems();
			// The counter starts at the limit, so the first time an edge is hovered the view
			// scrolls at once.
			m_nDragScrollWaitCounter = DRAG_WAIT_COUNTER_LIMIT;
		}

		double getItemStartOffset(ItemData item)
		{
			var videoClass = item as VideoItemData;
			if (videoClass != null)
			{
				return videoClass.VideoStartTime;
			}
			return 0;
		}

		private void CuttingStarted(Point MousePosOnPanel)
		{
			if (!DraggingAllowed)
				return;

			m_bIsCutting = true;

			if (m_CuttingObject != null)
			{
				Point p = GetItemStartPoint(m_CuttingObject);
				// The item is raised above its neighbours while it is resized, and UpdateLayout
				// makes sure its actual size is current.
				Panel.SetZIndex(m_CuttingObject, 10000); //max
				UpdateLayout();
				m_CuttingObject.StartResizing(p.X,
					TimeToScreenVec(m_CuttingObject.Data.Duration), 
					TimeToScreenVec(m_CuttingObject.Data.GetMaximumAllowedDuration()),
					TimeToScreenVec(getItemStartOffset(m_CuttingObject.Data)), 
					m_CuttingObject.ActualHeight,
					(m_CuttingObject.CuttingHovered == 1)); //start or end cutting
				m_CuttingObject.UpdateResizingPosition(MousePosOnPanel.X, m_fScale);
			}
		}

		public List<ItemData> GetSelectedItems()
		{
			List<ItemData> items = new List<ItemData>();
			foreach (TimelineBaseItem i in InternalChildren)
			{
				if (i.Selected)
				{
					items.Add(i.Data);
				}
			}
			return items;
		}

		List<TimelineBaseItem> GetSelectedItems(bool bCloneItems) //Clone flag
		{
			List<TimelineBaseItem> items = new List<TimelineBaseItem>();
			foreach (TimelineBaseItem i in InternalChildren)
			{
				if (i.Selected)
				{
					if (bCloneItems)
					{
						items.Add(i.Clone());
					}
					else
					{
						items.Add(i);
					}
				}
			}
			return items;
		}

		bool StartExternalDragging(DragEventArgs e) //return value = false:= cancel the action
		{
			if (!DraggingAllowed)
				return false;
					
			var ddo = (TransferObject)e.Data.GetData(TransferObject.DraggingId);
			if (ddo != null)
			{
				if (OnDragDropState != null)
				{
					OnDragDropState(DragAndDropHandlerState.DragStart, (((ddo.FilterValue & TRANSFER_FLOATING) > 0)));
				}

				Point actualMousePos = e.GetPosition(this);
				return InitializeDragAdornerExternal(actualMousePos, ddo);
			}
			else if ((e.Data is DataObject) && ((DataObject)e.Data).ContainsFileDropList())
			{
				foreach (string s in ((DataObject)e.Data).GetFileDropList())
				{

          Peru.Uri uri = Peru.Pathes.NativePathToUri(s);
					// Any one supported file is enough to accept the drag; unsupported files are
					// reported on drop.
					if (MainWindow.Instance.GuessCanHandleFile(uri,Filetypes.Video, Filetypes.Image, Filetypes.Audio))
					{
						return true;
					}
				}
			}
			return false;
		}

		bool InitializeDragAdornerExternal(Point actualMousePos, TransferObject ddo)
		{
			try
			{
				// Only one adorner and external item is created per drag; later DragEnter events
				// reuse them.
				if ((m_dragAdorner == null) && (m_ExternalDropObject==null))
				{
					m_ExternalDropObject = TimelineItemFactory.CreateItemFromTransferredObject(ddo);
          if (m_ExternalDropObject == null)
          {
            return false;
          }
					AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
					m_dragAdorner = new DragAdorner(adornerLayer, m_ExternalDropObject.Data.Duration * m_fScale, m_ExternalDropObject.PreferredHeight, 0.5);
					m_dragAdorner.UpdatePosition(actualMousePos.X, actualMousePos.Y);
					//Stellt Mouse im Adorner bereit
					Mouse.Capture(m_dragAdorner);
					return true;
				}
			}
			catch (Exception e)
			{
				log.Exception(e);
			}
			return false;
		}

		void StartInternalDragging(Point ActualPointOnClickedElement)
		{
			if (!DraggingAllowed)
				return;

			m_bIsInternalDragging = true;
			m_StartPosition = InternalChildren.IndexOf(m_StartDragObject);
			// m_dragAdorner is still null here because the adorner is only built afterwards by
			// InitializeDragAdornerInternal, so this call passes null to Mouse.Capture.
			Mouse.Capture(m_dragAdorner);

      TransferObject dataEx = TransferObjectFactory.createFromTimelineItem(m_StartDragObject);
      DataObject eventData = new DataObject(TransferObject.DraggingId, dataEx);
      if (OnDragDropState != null)
      {
        OnDragDropState(DragAndDropHandlerState.DragStart, (((dataEx.FilterValue & TRANSFER_FLOATING) > 0)));
      }

			InitializeDragAdornerInternal(m_ptEventStartPosition, ActualPointOnClickedElement);
	

			try
			{
				// DoDragDrop blocks until the drag ends, and the drop handlers on this panel run
				// inside it; the state is reset afterwards so that a cancelled drag or a drop
				// outside the panel also leaves no adorner or flags behind.
				DragDrop.DoDragDrop(this, eventData, DragDropEffects.Move);
			}
			catch (Exception e)
			{
				log.Exception(e);
			}
			DeinitializeAdorners();
			ResetState();
		}

		void InitializeDragAdornerInternal(Point startPositionOnPanel, Point actualPointOnClickedElement)
		{
			if ((m_dragAdorner == null) && (m_StartDragObject != null))
			{
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
				m_dragAdorner = new DragAdorner(m_StartDragObject, adornerLayer, 0.5, actualPointOnClickedElement.X, actualPointOnClickedElement.Y, (m_StartDragObject.Data.Duration * m_fScale));
				m_dragAdorner.UpdatePosition(startPositionOnPanel.X, startPositionOnPanel.Y);
			}
		}

		void UpdateDragAdorner(Point currentPosition)
		{
			if (m_dragAdorner != null)
			{
				m_dragAdorner.UpdatePosition(currentPosition.X, currentPosition.Y);
			}
		}

		//Delete current duplicated item in the background
		void DeinitializeAdorners()
		{
			if (m_dragAdorner != null)
			{
				m_dragAdorner.Destroy();
				m_dragAdorner = null;
			}
			if (m_CuttingObject != null)
			{
				m_CuttingObject.EndResizing();
			}
		}

		#endregion

		#region Public Methods
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		new public UIElementCollection Children
		{
			// Children is hidden so code outside this panel cannot reach the collection directly;
			// this class itself works on InternalChildren.
			get { throw new InvalidOperationException(); }
		}

		public override void InsertItem(TimelineBaseItem item, int nIndex, bool bReorganizeItems=true)
		{
			item.EnableActionControls = true;
			base.InsertItem(item,nIndex,bReorganizeItems);
		}

		public void AddItem(TimelineBaseItem item, bool bReorganizeItems=true)
		{
			InsertItem(item,GetItemCount(),bReorganizeItems);
		}

		//priority: Use Time
    public void AddItemAtNearestCursorPosition(TransferObject ddo, double fCursorPosition, bool bReorganizeItems = true)
		{
			TimelineBaseItem item = TimelineItemFactory.CreateItemFromTransferredObject(ddo);
			if (item == null)
			{
				utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_not_supported);
				return;
			}
			log.Info("adding item to timeline position: " + fCursorPosition.ToString());
			var overItem = GetTopMostTimeLineItemAtXPos(TimeToScreenPos( fCursorPosition), TimelineBaseItem.FilterChainedVideoPictureItemData);

			//If this item has floating capabiliy, no other items are avaiable at this moment (empty video track)
			if (((item.FilterValue & ITEM_FLOATING) > 0) && (overItem == null))
			{
				foreach (TimelineBaseItem i in InternalChildren)
				  if ((i.FilterValue & ITEM_MAGNETIC) > 0)
				  {
					  overItem = i;
						fCursorPosition = i.Data.StartTime;
					  break;
				  }
			}
			
			if (overItem == null)
			{
        //1. Snapping elements get dropped at the beginning of the timeline
        if ((item.FilterValue & ITEM_MAGNETIC) != 0)
        {
					AddItem(item, bReorganizeItems);
					return;
        }
        else
        {
					utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_not_allowed);
					return;
        }
      }
    

			if ((item.FilterValue & ITEM_FLOATING) > 0)
			{
				var editDropRefItem = item.Data as IReferenceItemData;
				double fEditCorrectionOffset = 0;
				if (editDropRefItem != null)
				{
					//Die Reihenfolge ist wichtig, sonst setzen wir gleich den refid um!
					editDropRefItem.ReferenceId = overItem.UniqueId;
					item.Data.StartTime = fCursorPosition - fEditCorrectionOffset;
					if ((item.FilterValue & ITEM_FLOATING_VIDEO) != 0)
					{
						double fOldDuration = item.Data.Duration;
						item.Data.Duration = Math.Max(0, Math.Min(fOldDuration, overItem.Data.StartTime + overItem.Data.Duration - (fCursorPosition - fEditCorrectionOffset)));
						if (item.Data.Duration < 0.2)
						{
							item.Data.Duration = Math.Max(0, Math.Min(fOldDuration, GetTotalDuration() - (fCursorPosition - fEditCorrectionOffset)));
							if (item.Data.Duration < 0.2) //this one does not fit
							{
								utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_not_allowed);
								return;
							}
						}
					}
					else if ((item.FilterValue & ITEM_FLOATING_VIDEO_PART) != 0)
					{
						item.Data.Duration = Math.Max(0, Math.Min(item.Data.Duration, GetTotalDuration() - (fCursorPosition - fEditCorrectionOffset)));
						if (item.Data.Duration < 0.2)
						{
							utils.HandleTimelinePanelMessage(MainWindow.Instance, ItemResults.ir_not_allowed);
							return;
						}
					}
				}
				AddItem(item, bReorganizeItems);
				if ((item.FilterValue & ITEM_ADVANCED_FLOATING_AUDIO) > 0)
				{
          // Advanced floating audio moves the play cursor to the middle of the item. Example:
          // start 4 s and length 2 s give 5 s.
          double fNewCursorPos = item.Data.StartTime + (item.Data.Duration / 2);
					m_CursorHandlingProvider.SetCursorPosition(fNewCursorPos - fEditCorrectionOffset, true);
				}
				return;
			}

			
			int dropItemPosition = 0;
			for (int i = 0; i < InternalChildren.Count; i++)
			{
				if (((TimelineBaseItem)InternalChildren[i]).Data.UniqueId == overItem.UniqueId)
				{
					dropItemPosition = i;
					break;
				}
			}


      //Filling a GAP at the beginning?
      bool bIsGap = fCursorPosition < 0.00001;

      ThemeItem.ThemePositionEnum preferredPosition = item.GetPreferredInsertPosition();
      if (preferredPosition!=ThemeItem.ThemePositionEnum.themepos_default)
      { 
        //Ignore gap
        bIsGap = false; 
      
        //Its a transition item so we need to selcet the insert position based on the item flags
        if (preferredPosition == ThemeItem.ThemePositionEnum.themepos_back)
        {
          dropItemPosition++;
        }
      }
      else
      {
        //If cursor position is closer to the item end
        double fDeltaCursorMin = fCursorPosition - overItem.Data.StartTime;
        double fDeltaCursorMax = (overItem.Data.StartTime + overItem.Data.Duration) - fCursorPosition;
        // The item goes after the clip under the cursor when the cursor is closer to that clip's
        // end.
        if (fDeltaCursorMin > fDeltaCursorMax)
        {
          dropItemPosition++;
        }
      }

      //ok, we are either at the very beginning of the timeline(gap) or at the cursor position ==> insert
      if (bIsGap)
      {
				AddItem(item, bReorganizeItems);
      }
      else
      {
        InsertItem(item, dropItemPosition, bReorganizeItems);
      }
		}

		//Item ist allready available, we only need to insert at the end
		public void AddItem(ItemData itemData, bool bReorganizeItems = true)
		{
      var item = TimelineItemFactory.CreateItemFromItemData(itemData, true);
      if (item == null)
      {
        utils.HandleTimelinePanelMessage(MainWindow.Instance,ItemResults.ir_not_supported);
        return; //file has changed and can not be added
      }
			AddItem(item, bReorganizeItems);
		}

		public bool DraggingAllowed
		{
			get { return m_bDraggingAllowed; }
			set { m_bDraggingAllowed = value; }
		}

		#endregion
		#region Helper

		void HandleDragScrolling(DragEventArgs e)
		{
			//Stop processing if we run inside resource limitations
			if (m_Scrollviewer == null)
				return;

			//get actual position of mouse
			Point actualPosition = e.GetPosition(m_Scrollviewer);

      //test if we are on the extreme right side of the scroll panel
      if ((actualPosition.X > (m_Scrollviewer.ActualWidth - 25)) && 
          (actualPosition.X < m_Scrollviewer.ActualWidth) && 
          (actualPosition.Y >= 0) && 
          (actualPosition.Y <= m_Scrollviewer.ActualHeight))
      {
				// While the mouse stays in the 25 px strip on the right, the view scrolls 50 px on
				// every sixth DragOver event.
				if (m_nDragScrollWaitCounter == DRAG_WAIT_COUNTER_LIMIT)
				{
					m_nDragScrollWaitCounter = 0;
					if (m_Scrollviewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
					{
						m_Scrollviewer.ScrollToHorizontalOffset(m_Scrollviewer.HorizontalOffset + 50);
					}
				}
				else
				{
					m_nDragScrollWaitCounter++;
				}
      }
		}

		#endregion
	}
}
