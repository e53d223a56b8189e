/*
 * Acts as a folder parser that reads no files but produces one overlay item for each value of
 * OverlayPreviewItem.OverlayType. SetListener must be called first with an IMainDirParserListener.
 * CreateItems then passes every enum value, in value order, to that listener. Folder handling does
 * nothing: any folder is accepted and no current folder is reported.
 */
using System;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using Peru;
using MovieStudio.Interop.Video;
using System.Windows;
using MovieStudio.Classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MovieStudio.Interop.ThemeXml;
using Uri = Peru.Uri;

namespace MovieStudio.Classes.AccordionItems {
    public class OverlayFactory : IDirParser
    {
        /// <summary>
        /// Null until SetListener succeeds; calling CreateItems before that throws a
        /// NullReferenceException.
        /// </summary>
        private IMainDirParserListener m_ParserListener;

        public OverlayFactory()
        {
        }

        public void ParserInitInitial()
        {
        }

        public void SetListener(IDirParserListener listener)
        {
            // The as-cast yields null for listeners that are not IMainDirParserListener, and those
            // are rejected with an exception.
            m_ParserListener = listener as IMainDirParserListener;
            if (m_ParserListener == null)
            {
                throw new Exception("Invalid listener commited to parser");
            }
        }

        public bool SetCurrentFolderUri(Peru.Uri folder)
        {
            return true;
        }
        public void CreateItems()
        {
            foreach (OverlayPreviewItem.OverlayType overlayType in Enum.GetValues(typeof(OverlayPreviewItem.OverlayType)))
            {
                m_ParserListener.AddOverlaybasedItem(overlayType);
            }
        }

        public Uri GetCurrentFolderUri()
        {
            return null;
        }
    }
}
