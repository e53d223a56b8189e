/*
 * Contract for a folder parser and its listener. The parser is given a listener and a current
 * folder URI; the listener clears its list and answers whether it can handle a file.
 */
namespace MovieStudio.Classes.AccordionItems
{
    public interface IDirParser
    {
        void ParserInitInitial();
        void SetListener(IDirParserListener listener);
        bool SetCurrentFolderUri(Peru.Uri folder);
        Peru.Uri GetCurrentFolderUri();
    }

    public interface IDirParserListener
    {
        void ClearFileList();
        bool GuessCanHandleFile(Peru.Uri uri);
    }
}
