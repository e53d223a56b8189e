/*
 * Listener extension that receives theme XML items found by a parser, together with the
 * BackgroundWorker passed along with each one.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop.ThemeXml;
using Peru;
using System.ComponentModel;

namespace MovieStudio.Classes.AccordionItems
{
    internal interface IThemeDirParserListener : IDirParserListener
    {
        void AddThemeXmlbasedItem(ThemeXml xml, BackgroundWorker w);
    }
}
