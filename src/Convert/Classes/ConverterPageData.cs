/*
 * Holds the converter page's file list and output folder for data binding. Replacing either
 * property through its setter raises PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Peru;
using MovieStudio.Classes.AccordionItems;
using Uri = Peru.Uri;

namespace MovieStudio.Convert.Classes
{
    public class ConverterPageData : INotifyPropertyChanged
    {
        /// <summary>
        /// This field is public, so assigning it directly skips the Files change notification;
        /// changes inside the collection are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<VideoPreviewItem> m_aFiles = new ObservableCollection<VideoPreviewItem>();
        private Uri m_outputFolderURI;

        public event PropertyChangedEventHandler PropertyChanged;

        public ConverterPageData()
        {
        }


        public ObservableCollection<VideoPreviewItem> Files
        {
            get { return m_aFiles; }
            // Replacing the collection notifies bindings to rebind to the new instance.
            set
            {
                m_aFiles = value;
                firePropertyChanged("Files");
            }
        }

        public Uri OutputFolderURI
        {
            get { return m_outputFolderURI; }
            set
            {
                m_outputFolderURI = value;
                firePropertyChanged("OutputFolderURI");
            }
        }

        private void firePropertyChanged(String sPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sPropertyName));
            }
        }

    }
}
