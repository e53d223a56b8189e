/*
 * A bindable record for one file in a conversion: the preview item, a progress value and a
 * progress image. Each setter stores the value and raises PropertyChanged with that property's
 * name, so bound views refresh.
 */
using System; 
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionItems;
using Peru;
using System.ComponentModel;

namespace MovieStudio.Convert.Classes {
    public class ConverterProgressItem : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        private VideoPreviewItem m_item;
        public VideoPreviewItem Item {
            get { return m_item; }
            set { m_item = value; firePropertyChanged("Item"); }
        }

        /// <summary>
        /// The backing field for Progress, which is declared further down.
        /// </summary>
        private double m_progress;
        public System.Windows.Media.ImageSource ProgressImage {
            get { return m_progressImage; }
            set { m_progressImage = value; firePropertyChanged("ProgressImage"); }
        }

        private System.Windows.Media.ImageSource m_progressImage;

        public double Progress {
            get { return m_progress; }
            set { m_progress = value; firePropertyChanged("Progress"); }
        }



        /// <summary>
        /// Sends no event when nothing is subscribed.
        /// </summary>
        private void firePropertyChanged(string sName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
        }
    }
}
