/*
 * Adds drag-out support to a file list box. Pressing the left button on an item remembers that
 * item and the press point. Moving beyond the system drag distance then starts a copy drag
 * carrying a TransferObject built from the item. The three state fields link the mouse handlers,
 * and ResetState clears them on button up, on Escape during a drag and after DoDragDrop returns.
 * Drag enter and leave over the list itself are marked handled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Interop;
using MovieStudio.Classes.TransferItems;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MovieStudio.Classes.AccordionItems
{
    public class DragDropFileListbox : FileListBox
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// True between a press on an item and the next reset; mouse moves are ignored while it is
        /// false.
        /// </summary>
        private bool m_bIsMouseDown;
        /// <summary>
        /// Item under the press; null when the press missed every item.
        /// </summary>
        private IPreviewItem m_DraggedObject;
        /// <summary>
        /// Keeps the move handler from starting a second drag while one is running.
        /// </summary>
        private bool m_bIsDragging;
        /// <summary>
        /// Press position relative to the list, compared with later positions to detect the drag
        /// threshold.
        /// </summary>
        private Point m_ptEventStartPosition;

        public DragDropFileListbox(AccordionListbox.AccordionListbox listBox, IDirParser parser, Filetypes[] allowedFiletypes, Type previewItemtype, string sLastFolderKey) :
            base(listBox, parser, allowedFiletypes, previewItemtype, sLastFolderKey)
        {
            m_bIsDragging = false;

            m_ListBox.SelectionMode = SelectionMode.Single;
            // Preview (tunneling) events reach this class before the list box's own handlers see
            // the input.
            m_ListBox.PreviewMouseMove += new MouseEventHandler(m_ListBox_PreviewMouseMove);
            m_ListBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(m_ListBox_PreviewMouseLeftButtonDown);
            m_ListBox.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(m_ListBox_PreviewMouseLeftButtonUp);
            m_ListBox.PreviewQueryContinueDrag += new QueryContinueDragEventHandler(m_ListBox_PreviewQueryContinueDrag);
            m_ListBox.PreviewDragEnter += new DragEventHandler(m_ListBox_PreviewDragEnter);
            m_ListBox.PreviewDragLeave += new DragEventHandler(m_ListBox_PreviewDragLeave);
        }
        private void ResetState()
        {
            m_bIsMouseDown = false;
            m_DraggedObject = null;
            m_bIsDragging = false;
        }

        private void DeinitializeAdorners()
        {
        }

        void m_ListBox_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Handling the preview drag events stops the list box's own handlers, unless
            // registered for handled events, from processing drags over it.
            e.Handled = true;
        }

        void m_ListBox_PreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        void m_ListBox_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Only Escape is acted on; other key or button changes leave the decision to WPF's
            // default handling.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                ResetState();
                DeinitializeAdorners();

                e.Handled = true;
            }
        }

        void m_ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Button up ends any pending press, so a later move without a new press cannot start a
            // drag.
            ResetState();
        }

        void m_ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox)
            {
                // Cleared first so that a press on empty space forgets the item from an earlier
                // press.
                m_DraggedObject = null;
                ListBox lb = (ListBox)sender;
                Point p = e.GetPosition(lb);
                HitTestResult result = VisualTreeHelper.HitTest(m_ListBox, p);

                if (result != null)
                {
                    // The ListBoxItem found from the hit visual supplies the row data; the cast
                    // requires its Content to be an IPreviewItem and throws otherwise.
                    ListBoxItem lbi = utils.FindParent<ListBoxItem>(result.VisualHit);
                    if (lbi != null)
                    {
                        IPreviewItem data = (IPreviewItem)lbi.Content;
                        if (data != null)
                        {
                            m_bIsMouseDown = true;
                            m_DraggedObject = data;
                            m_ptEventStartPosition = p;
                        }
                    }
                }
            }
        }

        private void m_ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (sender is ListBox)
            {
                if (m_bIsMouseDown)
                {
                    if (m_DraggedObject != null)
                    {
                        Point curPoint = e.GetPosition(sender as ListBox);
                        if (!m_bIsDragging)
                        {
                            // Either axis alone is enough. Example: with a minimum horizontal
                            // distance of 4, a move from X=10 to X=15 (difference 5) starts a
                            // drag, while a move to X=14 does not.
                            if (System.Math.Abs(curPoint.X - m_ptEventStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                                System.Math.Abs(curPoint.Y - m_ptEventStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance)
                            {
                                // object is dragged

                                DragStarted();
                            }
                        }
                    }
                }
            }
        }

        private void DragStarted()
        {
            log.Info("Filelistbox - prepare dragging");
            // A null TransferObject leaves the state untouched, so each further move retries until
            // the button is released.
            TransferObject data = TransferObjectFactory.createFromPreviewItem(m_DraggedObject);
            if (data != null)
            {
                HandleStoreCurrentFolder();

                // Set before DoDragDrop so the move handler will not start another drag during
                // this one.
                m_bIsDragging = true;

                DataObject dataObject = new DataObject(TransferObject.DraggingId, data);
                try
                {
                    log.Info("Filelistbox - starting dragging");
                    // DoDragDrop blocks until the drop completes or is cancelled; targets are
                    // offered Copy only.
                    DragDrop.DoDragDrop(m_ListBox, dataObject, DragDropEffects.Copy);
                    log.Info("Filelistbox - end dragging");
                }
                catch (Exception ex)
                {
                    // Failures during the drag are logged and swallowed; the state is reset either
                    // way.
                    log.Exception(ex);
                }
                ResetState();
            }
        }

    }

}
