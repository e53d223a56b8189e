/*
 * Enumerates the outcome codes an item operation can report back to its caller.
 */
namespace MovieStudio.TimelinePanel.InnerItems
{
    public enum ItemResults
    {
        ir_ok,
        ir_replaced,
        ir_not_allowed,
        ir_not_supported,
        ir_additional_items_deleted
    }
}
