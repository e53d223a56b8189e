/*
 * Carries the text id of a theme page as a plain get/set value. The constructor stores the given
 * id, which replaces the empty-string default.
 */
using System;
using System.ComponentModel;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.CreateMovie.Classes
{
    public class ThemePageData : INotifyPropertyChanged
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public event PropertyChangedEventHandler PropertyChanged;

        private string m_sThemeTextId = "";

        public ThemePageData(string sThemeTextId)
        {
            m_sThemeTextId = sThemeTextId;
        }

        public string ThemeTextId
        {
            get { return m_sThemeTextId; }
            set { m_sThemeTextId = value; }
        }

        /// <summary>
        /// Raises PropertyChanged with the given property name. It does nothing when no handler is
        /// attached, so an instance with no bindings is never affected.
        /// </summary>
        private void firePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
