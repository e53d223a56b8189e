/*
 * Delegate for handing a TransferObject to a receiver, as the OnSendingItem events do.
 */
using MovieStudio.Classes.TransferItems;

namespace MovieStudio.Classes.AccordionItems
{
    public delegate void ItemTransferHandler(TransferObject ddo);
}
