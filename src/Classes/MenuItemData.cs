/*
 * Menu state flags for binding, with Init putting the item into the enabled state. The properties
 * are plain auto-properties, so assigning one does not by itself raise PropertyChanged.
 */
using System.ComponentModel;

namespace MovieStudio.Classes
{
    public class MenuItemData : INotifyPropertyChanged
    {
        public void Init()
        {
            // Disabled and Enabled are separate properties that Init sets to opposite values;
            // nothing else keeps them in step.
            Disabled = false;
            Enabled = true;
        }

        private void notifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public bool Disabled { get; set; }
        public bool Enabled { get; set; }
        public bool SingleFileSelected { get; set; }
        public bool MultiFileSelected { get; set; }
        public bool SingleFileResultVisible { get; set; }
        public bool MultiFileResultVisible { get; set; }
        public bool EnableStore { get; set; }
        public bool EnableUndo { get; set; }
    }
}
