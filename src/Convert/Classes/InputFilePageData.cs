/*
 * Holds the input media files as an observable collection for data binding. Assigning a new list
 * through Files raises PropertyChanged, while adds and removes inside the list are reported by
 * ObservableCollection itself.
 */
using System;
using MovieStudio.Classes.AccordionItems;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MovieStudio.Convert.Classes
{
    public class InputFilePageData : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Starts as an empty collection, so Files is never null unless a caller assigns null.
        /// </summary>
        public ObservableCollection<VideoPreviewItem> m_aFiles = new ObservableCollection<VideoPreviewItem>();
        public ObservableCollection<VideoPreviewItem> Files
        {
            get { return m_aFiles; }
            set {
                m_aFiles = value;
                firePropertyChanged("Files");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached; with
        /// none it does nothing.
        /// </summary>
        private void firePropertyChanged(String sPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sPropertyName));
            }
        }    
    }
}
