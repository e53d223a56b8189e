/*
 * Code-behind for the wizard's navigation bar with previous, next, abort and help buttons. A
 * nested WizardNavigationControlData object holds the current page number and the page count,
 * raises change notifications, and serves as the DataContext, so bindings resolve against it.
 * UpdateWizardNavigation fills these values by walking the given page's Prev and Next links. The
 * INavigationControl members map directly onto the named buttons' enabled state and content. Each
 * click handler forwards to the matching public event only when a handler is attached, and the
 * help event receives HelpTopic instead of the routed event arguments.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Common;
using Common.Wizard.Delegates;

using Ash_Lang2.Interop;

namespace MovieStudio.Controls
{
    /// <summary>
    /// Interaktionslogik für WizardNavigationControl.xaml
    /// </summary>
    public partial class WizardNavigationControl : UserControl, Common.INavigationControl
    {
        // Navigation
        public class WizardNavigationControlData : INotifyPropertyChanged
        {
            /// <summary>
            /// Raised by both setters even when the value does not change.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            private int m_nCurrentPageIndex;
            private int m_nMaxPageIndex;

            public int MaxPageIndex
            {
                get { return m_nMaxPageIndex; }
                set { m_nMaxPageIndex = value; firePropertyChanged("MaxPageIndex"); }
            }

            public int CurrentPageIndex
            {
                get { return m_nCurrentPageIndex; }
                set { m_nCurrentPageIndex = value; firePropertyChanged("CurrentPageIndex"); }
            }

            private void firePropertyChanged(string sName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }
        /// <summary>
        /// Assigned once in the constructor; the private setter keeps outside code from replacing
        /// it.
        /// </summary>
        public WizardNavigationControlData Data { get; private set; }

        public WizardNavigationControl()
        {
            InitializeComponent();

            Data = new WizardNavigationControlData();
            // Set after InitializeComponent, so bindings resolve against Data from then on.
            DataContext = Data;
        }

        /// <summary>
        /// The page must not be null. The method walks the Prev and Next chains to their ends, so
        /// the chain must not loop. Example: two pages before and three after give a
        /// CurrentPageIndex of 3 and a MaxPageIndex of 6.
        /// </summary>
        public void UpdateWizardNavigation(IWizardPage page)
        {
            int nPagesBefore = 0;
            int nPagesAfter = 0;

            IWizardPage pageCount = page;

            // Counts the pages before this one; pageCount ends at the first page.
            while (pageCount.Prev != null)
            {
                nPagesBefore++;
                pageCount = pageCount.Prev;
            }

            pageCount = page;
            while (pageCount.Next != null)
            {
                nPagesAfter++;
                pageCount = pageCount.Next;
            }

            // The index is 1-based, so the first page gives 1.
            Data.CurrentPageIndex = nPagesBefore + 1;
            Data.MaxPageIndex = nPagesBefore + nPagesAfter + 1;
        }
        
        #region INavigationControl

        /// <summary>
        /// Reads and writes the button's IsEnabled directly, with no state of its own.
        /// </summary>
        public bool AbortButtonEnabled
        {
            get
            {
                return abortButton.IsEnabled;
            }
            set
            {
                abortButton.IsEnabled = value;
            }
        }

        public event RoutedEventHandler AbortClick;
        public bool HelpButtonEnabled
        {
            get
            {
                return helpButton.IsEnabled;
            }
            set
            {
                helpButton.IsEnabled = value;
            }
        }

        public event HelpClickHandler HelpClick;
        /// <summary>
        /// Handed to HelpClick handlers as given, which can be null when it was never set.
        /// </summary>
        public string HelpTopic { get; set; }

        public bool NextButtonEnabled
        {
            get
            {
                return nextButton.IsEnabled;
            }
            set
            {
                nextButton.IsEnabled = value;
            }
        }

        public string NextButtonText
        {
            get
            {
                // Throws NullReferenceException when the button has no content.
                return nextButton.Content.ToString();
            }
            set
            {
                nextButton.Content = value;
            }
        }

        public event RoutedEventHandler NextClick;
        public event RoutedEventHandler PrevClick;

        public bool PreviousButtonEnabled
        {
            get
            {
                return prevButton.IsEnabled;
            }
            set
            {
                prevButton.IsEnabled = value;
            }
        }

        public string PreviousButtonText
        {
            get
            {
                return prevButton.Content.ToString();
            }
            set
            {
                prevButton.Content = value;
            }
        }
        #endregion

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Help handlers receive the topic string instead of the routed event arguments.
            if (HelpClick != null)
                HelpClick(sender, HelpTopic);
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            if (PrevClick != null)
                PrevClick(sender, e);
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            if (NextClick != null)
                NextClick(sender, e);
        }

        private void abortButton_Click(object sender, RoutedEventArgs e)
        {
            if (AbortClick != null)
                AbortClick(sender, e);
        }
    }

}
