/*
 * File list contract: a current folder URI to show, a way to clear the list, and an OnSendingItem
 * event carrying transfer objects.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Interop;

namespace MovieStudio.Classes.AccordionItems
{
    public interface IFileListBox
    {
        bool SetCurrentFolderUri(Peru.Uri folder);

        event ItemTransferHandler OnSendingItem;

        void ClearFileList();
    }
}
