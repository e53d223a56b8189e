/*
 * Preview item backed by an EffectXml, which TransferObjectFactory wraps in an
 * EffectXmlItemTransferObject.
 */
using System.ComponentModel;
using MovieStudio.Interop.EffectXml;

namespace MovieStudio.Classes.AccordionItems
{
    public interface IEffectXmlBasedPreviewItem : IPreviewItem, INotifyPropertyChanged
    {
        EffectXml Xml
        {
            get;
        }
    }
}
