/*
 * Displays a transition on the timeline and binds to itself, so the XAML can use
 * TransitionItemname and TransitionItemIcon. One constructor builds new data from an EffectXml;
 * the other wraps existing TransitionItemData and looks up the icon and name through the
 * TransitionDetailProvider from MainWindow.
 */
using System;
using System.Windows.Media;
using LANGID = LangID2.Interop.LanguageID;
using LANG= Ash_Lang2.Interop.Lang;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Peru;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using MovieStudio.Dialogs;
using MovieStudio.Interop.EffectXml;
using MovieStudio.Classes;
using MovieStudio.Controls;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for TransitionItem.xaml
    /// </summary>
    public partial class TransitionItem : System.Windows.Controls.UserControl
    {
        public TransitionItem(double fDuration, EffectXml effectXml)
        {
            InitializeComponent();
            this.DataContext = this;

            // Writes into the TransitionItemData from the field initializer, which exists before
            // the constructor body runs.
            m_data.URI = effectXml.GetEffectUriRelative();
            m_iconURI = effectXml.GetIconURIForSize(96);
            // The localized name falls back to the effect's default text.
            m_sName = Ash_Lang2.AshLangManager.GetLocalString(effectXml.GetTextID(), effectXml.GetDefaultText());        
            m_data.Duration = fDuration;    

            Height = GlobalDefines.timeline_transitionitem_height;

        }

        public TransitionItem(TransitionItemData data)
        {
            InitializeComponent();
            this.DataContext = this;

            // Replaces the initializer's object with the one passed in, so changes made through
            // Data reach the caller's object.
            m_data = data;
            TransitionDetailProvider provider = MainWindow.Instance.GetTransitionDetailProvider();
            m_iconURI = provider.GetIconUri96(m_data.URI);
            m_sName = provider.GetLocalizedName(m_data.URI);
            
            this.Height = GlobalDefines.timeline_transitionitem_height;

        }

        public string TransitionItemname
        {
            get
            {
                return m_sName;
            }
        }

        /// <summary>
        /// Builds and freezes a new BitmapImage on every read; returns null when there is no icon.
        /// </summary>
        public ImageSource TransitionItemIcon
        {
            get
            {
                if (m_iconURI != null)
                {
                    var bitmap = new System.Windows.Media.Imaging.BitmapImage(
                            new System.Uri(m_iconURI.ToString()));
                    if (bitmap.CanFreeze)
                    {
                        bitmap.Freeze();
                    }
                    return bitmap;
                }
                return null;
            }
        }

        /// <summary>
        /// Exposed as the base ItemData type.
        /// </summary>
        public ItemData Data
        {
            get
            {
                return m_data;
            }
        }

        private Peru.Uri m_iconURI;
        private string m_sName;
        private TransitionItemData m_data = new TransitionItemData();
    }
}
