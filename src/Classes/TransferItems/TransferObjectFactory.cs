/*
 * Turns timeline items and preview items into TransferObjects for drag-and-drop and item transfer.
 * createFromPreviewItem tests the item against the preview item kinds in a fixed order and returns
 * the matching transfer object. It returns null for an item in error or of an unknown kind, which
 * callers treat as nothing to transfer.
 */
using System;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Classes.AccordionItems;
using MovieStudio.Interop;
using MovieStudio.TimelinePanel;

namespace MovieStudio.Classes.TransferItems
{
    public class TransferObjectFactory
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public static TransferObject createFromTimelineItem(TimelineBaseItem tbi)
        {
            return new TimelineItemTransferObject(tbi);
        }

        public static TransferObject createFromPreviewItem(IPreviewItem item)
        {
            // URI-based items are tested first, so an item that also implements one of the later
            // interfaces is handled here.
            IUriBasedPreviewItem uriItem = item as IUriBasedPreviewItem;
            if (uriItem != null)
            {
                Peru.Uri uri = uriItem.Uri;
                if (uri != null)
                {
                    log.Info("create TransferObject - uriItem: " + uri.ToString());
                }

                // Initialization comes before the Error check and before Duration is read below.
                uriItem.EnsureItemInitialized();
                if (uriItem.Error)
                {
                    log.Info("create TransferObject - uriItem: ITEM ERROR");
                    return null;
                }


                // Video preview items are split by file type: an image file becomes a
                // PictureItemTransferObject with the item's duration, any other file becomes a
                // VideoItemTransferObject.
                if (uriItem is VideoPreviewItem)
                {
                    if (MainWindow.Instance.GuessCanHandleFile(uriItem.Uri, new Filetypes[] { Filetypes.Image }))
                    {
                        return new PictureItemTransferObject(uriItem.Uri, uriItem.Duration);
                    }
                    return new VideoItemTransferObject((VideoPreviewItem)uriItem);
                }
                // Any URI-based item that is not a VideoPreviewItem becomes an
                // AudioItemTransferObject.
                return new AudioItemTransferObject(uriItem.Uri, uriItem.Duration);
            }

            IThemeItemBasedPreviewItem themeItem = item as IThemeItemBasedPreviewItem;
            if (themeItem != null)
            {
                log.Info("create TransferObject - themeItem");
                return new ThemeItemTransferObject(themeItem.Item);
            }

            IEffectXmlBasedPreviewItem effectXmlItem = item as IEffectXmlBasedPreviewItem;
            if (effectXmlItem != null)
            {
                log.Info("create TransferObject - effectXmlItem");
                return new EffectXmlItemTransferObject(effectXmlItem.Xml);
            }

            OverlayPreviewItem overlayItem = item as OverlayPreviewItem;
            if (overlayItem != null)
            {
                log.Info("create TransferObject - OverlayPreviewItem");
                // Overlays get GlobalDefines.DefaultTextItemLength as their length.
                return new OverlayItemTransferObject(overlayItem.Type, overlayItem.DefaultText, GlobalDefines.DefaultTextItemLength);
            }

            // Null for any other item kind; DragDropSubThemesListBox then starts no drag and sends
            // nothing.
            return null;
        }
    }
}
