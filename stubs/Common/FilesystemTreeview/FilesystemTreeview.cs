// Stand-in for the maker's Common library: a folder tree over the real drives and folders, with its controller.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Common.FilesystemTreeview
{
    /// <summary>The tree control; a FolderTreeControl fills it and reports what happens in it.</summary>
    public class FilesystemTreeview : TreeView
    {
    }

    /// <summary>One folder of the tree.</summary>
    public class TreeViewItemEx : TreeViewItem
    {
        /// <summary>The folder, as a folder URI ending in "/".</summary>
        public Peru.Uri uri;

        /// <summary>The folder's native path, ending in a separator.</summary>
        internal string NativePath;

        /// <summary>Whether the subfolders have been read.</summary>
        internal bool Filled;
    }

    public interface ITreeviewEventListener
    {
        void onTreeViewItemClicked(TreeViewItemEx treeviewItemEx);
        void onTreeViewItemSelected(TreeViewItemEx treeviewItemEx);
    }

    public interface IFolderTreeControl
    {
        void SelectFolder(Peru.Uri folder);
        Peru.Uri GetSelectedFolder();
    }

    public interface ITreeviewActionHandler
    {
    }

    /// <summary>
    /// Fills a FilesystemTreeview with the ready drives, reads subfolders when a folder is expanded, and reports
    /// clicks and selections to the listener.
    /// </summary>
    public class FolderTreeControl : IFolderTreeControl, ITreeviewActionHandler
    {
        private readonly FilesystemTreeview m_tree;
        private readonly ITreeviewEventListener m_listener;

        public FolderTreeControl(FilesystemTreeview tree, ITreeviewEventListener listener)
        {
            m_tree = tree;
            m_listener = listener;

            tree.Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.IsReady))
            {
                tree.Items.Add(createItem(drive.RootDirectory.FullName, drive.Name));
            }
            tree.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(tree_Expanded));
            tree.SelectedItemChanged += tree_SelectedItemChanged;
            tree.PreviewMouseLeftButtonUp += tree_PreviewMouseLeftButtonUp;
        }

        /// <summary>Expands the tree down to the folder and selects it; throws when the folder is not in the tree.</summary>
        public void SelectFolder(Peru.Uri folder)
        {
            string target = withSeparator(Peru.Pathes.UriToNativePath(folder));
            ItemCollection items = m_tree.Items;
            TreeViewItemEx found = null;
            while (true)
            {
                TreeViewItemEx child = items.OfType<TreeViewItemEx>()
                    .FirstOrDefault(item => target.StartsWith(item.NativePath, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                {
                    break;
                }
                found = child;
                if (string.Equals(child.NativePath, target, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                fill(child);
                child.IsExpanded = true;
                items = child.Items;
            }
            if (found == null)
            {
                throw new DirectoryNotFoundException("Folder not in the tree: " + target);
            }
            found.IsSelected = true;
            found.BringIntoView();
        }

        public Peru.Uri GetSelectedFolder()
        {
            TreeViewItemEx item = m_tree.SelectedItem as TreeViewItemEx;
            return item == null ? null : item.uri;
        }

        private static TreeViewItemEx createItem(string path, string header)
        {
            TreeViewItemEx item = new TreeViewItemEx();
            item.Header = header;
            item.NativePath = withSeparator(path);
            item.uri = Peru.Pathes.NativePathToUri(item.NativePath);
            // A placeholder child gives the folder its expander until the subfolders are read.
            item.Items.Add(new TreeViewItem());
            return item;
        }

        /// <summary>Replaces the placeholder with the visible subfolders, sorted by name.</summary>
        private static void fill(TreeViewItemEx item)
        {
            if (item.Filled)
            {
                return;
            }
            item.Filled = true;
            item.Items.Clear();
            string[] folders;
            try
            {
                folders = Directory.GetDirectories(item.NativePath);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
            {
                return;
            }
            foreach (string folder in folders.OrderBy(f => f, StringComparer.CurrentCultureIgnoreCase))
            {
                if ((new DirectoryInfo(folder).Attributes & FileAttributes.Hidden) == 0)
                {
                    item.Items.Add(createItem(folder, Path.GetFileName(folder)));
                }
            }
        }

        private static string withSeparator(string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        private void tree_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItemEx item = e.OriginalSource as TreeViewItemEx;
            if (item != null)
            {
                fill(item);
            }
        }

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItemEx item = e.NewValue as TreeViewItemEx;
            if (item != null)
            {
                m_listener.onTreeViewItemSelected(item);
            }
        }

        private void tree_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            while (element is Visual && !(element is TreeViewItemEx))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            TreeViewItemEx item = element as TreeViewItemEx;
            if (item != null)
            {
                m_listener.onTreeViewItemClicked(item);
            }
        }
    }
}
