using Adav2.Interop;
using System;
using System.ComponentModel;
using System.Windows.Threading;


namespace MovieStudio.Adav.classes
{
    /// <summary>
    /// Wraps the ADAV drive class to show a nice context menu with available burning functions
    /// </summary>
    public class CustomDrive : INotifyPropertyChanged
    {
        /// <summary>
        /// The ADAV low-level drive
        /// </summary>
        public Drive ADAVDrive { get; set; }

        DispatcherTimer m_timer = new DispatcherTimer();

        /// <summary>
        /// creates a new CustomDrive wrapper
        /// </summary>
        public CustomDrive()
        {
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            FireHasDiscChanged();
        }

        /// <summary>
        /// Bindings to HasDisc re-read ADAVDrive.HasDisc only when this event is raised. The drive
        /// state is not observed here.
        /// </summary>
        public void FireHasDiscChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("HasDisc"));
            }
        }

        /// <summary>
        /// Name and HasDisc read ADAVDrive without a null check, so ADAVDrive must be set before
        /// binding.
        /// </summary>
        public String Name
        {
            get
            {
                return this.ADAVDrive.Name;
            }
        }

        public Boolean HasDisc
        {
            get
            {
                return this.ADAVDrive.HasDisc;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
