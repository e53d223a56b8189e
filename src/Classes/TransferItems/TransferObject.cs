/*
 * Base drag-and-drop payload: it holds a bit-flag filter value and exposes one fixed identifier
 * for the data format.
 */
namespace MovieStudio.Classes.TransferItems
{
    public class TransferObject
    {
        /// <summary>
        /// The three flags are distinct powers of two, so any combination can be stored in one int
        /// and tested with a bitwise AND.
        /// </summary>
        public const int FilterChainedTransferredObject = 1;
        public const int FilterFloatingTransferredObject = 2;
        public const int FilterTransitionTransferredObject = 4;

        /// <summary>
        /// Static and constant, so every payload type shares one format identifier.
        /// </summary>
        public static string DraggingId
        {
            get { return "TransferObject"; }
        }

        public TransferObject()
        {
            m_nFilterValue = 0;
        }

        public int FilterValue
        {
            get { return m_nFilterValue; }
            set { m_nFilterValue = value; }
        }

        protected int m_nFilterValue;
    }
}
