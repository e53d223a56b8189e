/*
 * Parser contract driven by a ThemeXml instead of a folder, reporting what it finds to an
 * IThemeDirParserListener.
 */
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.Classes.AccordionItems
{
    internal interface IThemeItemParser
    {
        void ParserInitInitial();
        void SetListener(IThemeDirParserListener listener);
        bool SetCurrentThemeXml(ThemeXml theme);
    }
}
