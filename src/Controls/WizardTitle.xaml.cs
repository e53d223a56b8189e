/*
 * A user control for a wizard header whose DataContext is its own WizardTitleData object. The
 * title, description and image are changed by setting properties on Data. Each setter raises
 * PropertyChanged so bindings in the markup refresh.
 */
namespace MovieStudio.Controls
{
	using System;
	using System.Windows;
	using System.Windows.Automation;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;
    using System.ComponentModel;
    using System.Windows.Media.Effects;

	public partial class WizardTitle : UserControl
	{
        public WizardTitleData Data { get; private set; }
        
        public WizardTitle()
		{
			this.InitializeComponent();

            // Data is created once per control and only this class can replace it, so callers
            // always change the same bound object.
            Data = new WizardTitleData();
            this.DataContext = Data;
		}

        /// <summary>
        /// Every setter raises PropertyChanged with the property's name, even when the new value
        /// equals the old one.
        /// </summary>
        public class WizardTitleData : INotifyPropertyChanged
        {
            private string m_sTitle;
            private string m_sDescription;
            private ImageSource m_imageSource;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Title
            {
                get { return m_sTitle; }
                set
                {
                    m_sTitle = value;
                    firePropertyChanged("Title");
                }
            }

            public string Description
            {
                get { return m_sDescription; }
                set
                {
                    m_sDescription = value;
                    firePropertyChanged("Description");
                }
            }

            public ImageSource Image
            {
                get { return m_imageSource; }
                set
                {
                    m_imageSource = value;
                    firePropertyChanged("Image");
                }
            }


            private void firePropertyChanged(String sName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(sName));
                }
            }
        }
	}
}
