/*
 * Callbacks from an item edit control: the end of editing with its outcome, and changes to the
 * item.
 */
namespace MovieStudio.Controls
{
    public interface ItemEditControlListener
    {
        void EndEdit(bool bEditOk);
        void ItemChanged();
    }
}
