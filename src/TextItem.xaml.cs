/*
 * Timeline shape for a text item that wraps a TextItemData. The first constructor builds default
 * data for a given text and duration, and the second wraps data it is given. Both constructors set
 * the shape's height from GlobalDefines and use the control as its own DataContext, so bindings
 * reach Caption. Caption reads the text from the data each time it is read. The "Caption" change
 * notice is raised only through firePropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MovieStudio.Classes;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for TextItem.xaml
    /// </summary>
    public partial class TextItem : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with fresh data. The data-taking constructor replaces it.
        /// </summary>
        private MovieStudio.Interop.ItemData.TextItemData m_data = new MovieStudio.Interop.ItemData.TextItemData();

        public TextItem(string sText, double fDuration)
        {
            InitializeComponent();

            this.DataContext = this;

            // ReferenceId is -1 here and StartTime is 0, so a new item starts at the beginning
            // with the given duration, Arial at size 72.
            m_data.ReferenceId = -1;
            m_data.StartTime = 0;
            m_data.Duration = fDuration;
            m_data.Text = sText;
            m_data.TargetRect = new MovieStudio.Interop.ItemData.MovieStudioRect(0.1, 0.1, 0.8, 0.8);
            m_data.ContentAlign = new MovieStudio.Interop.ItemData.MovieStudioAlign(0.5, 0.5);
            m_data.FontSize = 72;
            m_data.FontColor = new MovieStudio.Interop.ItemData.MovieStudioColor(1, 1, 1, 1);
            m_data.FontFamily = "Arial";

            this.Height = GlobalDefines.timeline_textitem_height;
        }
        private void m_data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            firePropertyChanged("Caption");
        }

        /// <summary>
        /// Creates the timeline shape from the provided data.
        /// </summary>
        public TextItem(MovieStudio.Interop.ItemData.TextItemData data)
        {
            InitializeComponent();

            this.DataContext = this;
            m_data = data;
            this.Height = GlobalDefines.timeline_textitem_height;
        }
        /// <summary>
        /// Bindings read the text again only when a "Caption" change is raised, because this getter
        /// returns whatever m_data.Text holds at that moment.
        /// </summary>
        public string Caption
        {
            get
            {
                return m_data.Text;
            }
        }
        public MovieStudio.Interop.ItemData.TextItemData Data
        {
            get
            {
                return m_data;
            }
        }

        private void firePropertyChanged(string name)
        {
            // The null check means no event is raised when there are no subscribers.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
