/*
 * Carries an audio URI and its duration as a transfer object. It is always tagged with the
 * floating filter value inherited from TransferObject.
 */
using System;

namespace MovieStudio.Classes.TransferItems
{
    public class AudioItemTransferObject : TransferObject
    {
        private Peru.Uri m_AudioUri;
        private double m_fDuration;

        public AudioItemTransferObject(Peru.Uri uri, double duration)
            : base()
        {
            // Audio always takes the floating filter value, whereas theme items choose theirs by
            // type.
            m_nFilterValue = FilterFloatingTransferredObject;
            m_AudioUri = uri;
            m_fDuration = duration;
        }
        public Peru.Uri audioUri
        {
            get { return m_AudioUri; }
        }
        public double audioDuration
        {
            get { return m_fDuration; }
        }
    }
}
