/*
 * Forwards left-button clicks inside an accordion list entry to the AccordionListbox holding this
 * overlay. When loaded, the overlay looks up and stores that accordion through utils.FindParent.
 * On a mouse-up, it finds the ListBoxItem above the clicked element and passes it to
 * HandleClickItemEvent. A click is dropped when there is no accordion, no ListBoxItem, or the
 * sender is not a DependencyObject.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionListbox;

namespace MovieStudio.Controls
{
    /// <summary>
    /// Interaction logic for ClickOverlay.xaml
    /// </summary>
    public partial class ClickOverlay : UserControl
    {
        #region Fields

        /// <summary>
        /// The accordion listbox holding the ClickOverlay
        /// </summary>
        private AccordionListbox m_AccordionListbox = null;

        #endregion

        #region Constructor

        public ClickOverlay()
        {
            this.InitializeComponent();
            // The parent lookup waits for Loaded, when the overlay sits in the element tree. Until
            // then the field stays null and clicks are ignored.
            this.Loaded += new System.Windows.RoutedEventHandler(this.ClickOverlay_Loaded);           
        }
        
        private void ClickOverlay_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.m_AccordionListbox = utils.FindParent<AccordionListbox>(this);
        }
      

        void image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //---------------- Added to handle click events on accordion elements
            if (this.m_AccordionListbox != null)
            {
                DependencyObject myObject = sender as DependencyObject;
                if (myObject != null)
                {
                    // The lookup starts from the clicked element rather than the overlay, so the
                    // item is the one containing that element.
                    ListBoxItem listBoxItem = utils.FindParent<ListBoxItem>(myObject);
                    if (listBoxItem != null)
                    {
                        // The accordion receives the ListBoxItem itself, not its data item.
                        this.m_AccordionListbox.HandleClickItemEvent(listBoxItem);
                    }
                }
            }
            //----------------
            
        }

        #endregion

    }
}
