/*
 * Offers three view styles for a video list box and tells bindings when the selected style
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MovieStudio.Classes
{
    public class SwitchListboxViewDataContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each style pairs a view kind with a data template key and a panel size key. The two item
        /// styles use the width key, while the list style uses the height key.
        /// </summary>
        private List<VideoDataViewStyle> m_aStyles = new List<VideoDataViewStyle>();
        public SwitchListboxViewDataContext()
            : base()
        {
            m_aStyles.Add(new VideoDataViewStyle(VideoDataViewStyle.ViewStyle.vs_smallitem, "VideoItemdataTemplateSmall", "VideoListboxItemPanelTemplateWidth"));
            m_aStyles.Add(new VideoDataViewStyle(VideoDataViewStyle.ViewStyle.vs_largeitem, "VideoItemdataTemplate", "VideoListboxItemPanelTemplateWidth"));
            m_aStyles.Add(new VideoDataViewStyle(VideoDataViewStyle.ViewStyle.vs_list, "VideoItemdataListTemplate", "VideoListboxItemPanelTemplateHeight"));
       }

        public List<VideoDataViewStyle> Styles
        {
            get
            {
                return m_aStyles;
            }
        }
        
        /// <summary>
        /// Starts as null, because the constructor fills Styles but selects none.
        /// </summary>
        private VideoDataViewStyle m_selectedStyle;

        public VideoDataViewStyle SelectedStyle
        {
            get
            {
                return m_selectedStyle;
            }
            set
            {
                // Raises the event on every assignment, even if the same style is set again.
                m_selectedStyle = value; firePropertyChanged("SelectedStyle");
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void firePropertyChanged(String s) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(s));
        }
    }
}
