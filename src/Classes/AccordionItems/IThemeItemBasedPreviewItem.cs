/*
 * Preview item built from a single ThemeItem, which TransferObjectFactory wraps in a
 * ThemeItemTransferObject.
 */
using System.ComponentModel;
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.Classes.AccordionItems
{
	public interface IThemeItemBasedPreviewItem : IPreviewItem, INotifyPropertyChanged
    {
        ThemeItem Item { get; }
    }
}
