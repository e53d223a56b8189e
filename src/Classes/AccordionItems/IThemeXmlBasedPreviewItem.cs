/*
 * Preview item backed by a whole ThemeXml rather than a single ThemeItem.
 */
using System.ComponentModel;
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.Classes.AccordionItems
{
	public interface IThemeXmlBasedPreviewItem : IPreviewItem, INotifyPropertyChanged
    {
        ThemeXml Xml { get; }
    }
}
