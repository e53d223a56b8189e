/*
 * Carries an EffectXml through the drop managers, fixing its duration and filter value from the
 * effect type when it is constructed.
 */
using MovieStudio.Interop.EffectXml;
using MovieStudio.Interop.ItemData;
using System;

namespace MovieStudio.Classes.TransferItems
{
    /// <summary>
    /// tranfers effectXml-Object through DropManagers
    /// </summary>
    public class EffectXmlItemTransferObject : TransferObject
    {
        private EffectXml m_EffectXml;
        private double m_fDuration;

        public EffectXmlItemTransferObject(EffectXml EffectXml)
        {
            m_EffectXml = EffectXml;
            // Transitions get the default transition length and a filter value equal to the
            // chained plus transition filter values; any other effect gets -1 as duration and the
            // floating filter value.
            m_fDuration = m_EffectXml.GetEffectType == EffectXml.EffectType.et_Transition ? GlobalDefines.DefaultTransitionItemLength : -1;
            m_nFilterValue = m_EffectXml.GetEffectType == EffectXml.EffectType.et_Transition ? FilterChainedTransferredObject + FilterTransitionTransferredObject : FilterFloatingTransferredObject;
        }

        public double Duration
        {
            get { return m_fDuration; }
        }

        public EffectXml effectXml
        {
            get { return m_EffectXml; }
        }
    }
}
