/*
 * Forwards treeview selection to a file list box by passing the selected item's Uri to
 * SetCurrentFolderUri; clicks are ignored.
 */
using System;

namespace MovieStudio.Classes
{
    using Common.FilesystemTreeview;
    using MovieStudio.Classes.AccordionItems;
    using Peru;

    public class Treeview_FileList_EventBridge : ITreeviewEventListener
    {
        IFileListBox m_FileListBox;

        public Treeview_FileList_EventBridge(IFileListBox fileListBox)
        {
            m_FileListBox = fileListBox;
        }
        /******************************************
        * ITreeviewEventListener Implementations
        *************************************/
        public void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx)
        {
        }
        public void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx)
        {
            // With no file list box given to the constructor, selections are silently dropped.
            if(m_FileListBox != null) {
                Uri uri = treeviewItemEx.uri;
                m_FileListBox.SetCurrentFolderUri(uri);
            }
        }
    }
}
