/*
 * Preview item for a file URI; TransferObjectFactory calls EnsureItemInitialized before it reads
 * Error and Duration.
 */
using Peru;
using System.ComponentModel;

namespace MovieStudio.Classes.AccordionItems
{
	public interface IUriBasedPreviewItem : IPreviewItem, INotifyPropertyChanged
    {
        void EnsureItemInitialized();
        Uri Uri { get; set; }
        double Duration { get; }
        bool Error { get; }
    }
}
