/*
 * Carries a picture's URI and its duration as a transfer object, and marks itself with the
 * FilterChainedTransferredObject filter value from TransferObject.
 */
using System;

namespace MovieStudio.Classes.TransferItems
{
    public class PictureItemTransferObject : TransferObject
    {
        #region Members
        private Peru.Uri m_PictureUri;
        private double m_fDuration;
        #endregion Members

        #region Constructors

        public PictureItemTransferObject(Peru.Uri uri, double duration)
        {
            m_nFilterValue = FilterChainedTransferredObject;
            m_PictureUri = uri;
            m_fDuration = duration;
        }

        #endregion Constructors

        public Peru.Uri pictureUri
        {
            get { return m_PictureUri; }
        }
        public double pictureDuration
        {
            get { return m_fDuration; }
        }
    }
}
