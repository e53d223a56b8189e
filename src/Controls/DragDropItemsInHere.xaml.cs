/*
 * A user control that shows a drop hint whose content comes from the DragAndDropItemsInHereText
 * dependency property, set in XAML or code.
 */
using System.Windows.Controls;

namespace MovieStudio.Controls
{
    public partial class DragDropItemsInHere : UserControl
    {
        public static readonly System.Windows.DependencyProperty DragAndDropItemsInHereTextProperty = 
          System.Windows.DependencyProperty.Register("DragAndDropItemsInHereText", typeof(object), typeof(DragDropItemsInHere), new System.Windows.PropertyMetadata(null, new System.Windows.PropertyChangedCallback(OnDragAndDropItemsInHereText)));

        /// <summary>
        /// Copies each new value into the label. WPF does not call this for the null default, so
        /// the label keeps its XAML content until the property is first set.
        /// </summary>
        public static void OnDragAndDropItemsInHereText(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            DragDropItemsInHere dragDrop = (DragDropItemsInHere)d;
            dragDrop.descriptionLabel.Content = e.NewValue;
        }

        public DragDropItemsInHere()
        {
            InitializeComponent();
        }

        public object DragAndDropItemsInHereText
        {
            get
            {
                return GetValue(DragAndDropItemsInHereTextProperty);
            }
            set
            {
                SetValue(DragAndDropItemsInHereTextProperty, value);
            }
        }

    }
}
