/*
 * Base contract for list box preview items: a Selected flag with change notification, a label, and
 * control over thumbnail, size and pending threads.
 */
using System.ComponentModel;

namespace MovieStudio.Classes.AccordionItems
{
	public interface IPreviewItem : INotifyPropertyChanged
    {
        bool Selected { get; set; }
        string Label { get; }

        void ReloadThumbnail();
        void RefreshSize();
        void CancelPendingThreads();
    }
}
