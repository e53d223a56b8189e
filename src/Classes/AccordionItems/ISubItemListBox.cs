/*
 * Contract implemented by DragDropSubThemesListBox: clear the list, then fill it from a ThemeXml.
 */
using MovieStudio.Interop.ThemeXml;

namespace MovieStudio.Classes.AccordionItems
{
    public interface ISubItemListBox
    {
        void Clear();
        void AddItemsFromTheme(ThemeXml xml);
    }
}
