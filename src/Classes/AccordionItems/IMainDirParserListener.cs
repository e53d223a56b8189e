/*
 * Listener extension for the main folder parser. It adds URI-based, effect-XML and overlay items,
 * passes a BackgroundWorker to two of the add methods, and reacts to files being deleted, renamed
 * or created.
 */
using MovieStudio.Interop.EffectXml;
using Peru;
using System.ComponentModel;

namespace MovieStudio.Classes.AccordionItems
{
    internal interface IMainDirParserListener : IDirParserListener
    {
        void AddUribasedItem(Uri NewUri, BackgroundWorker w);
        void OnFileDeleted(Uri uri);
        void OnFileRenamed(Uri OldUri, Uri NewUri);
        void OnFileCreated(Uri NewUri);
        void AddEffectXmlbasedItem(EffectXml xml, BackgroundWorker w);
        void AddOverlaybasedItem(OverlayPreviewItem.OverlayType type);
    }
}
