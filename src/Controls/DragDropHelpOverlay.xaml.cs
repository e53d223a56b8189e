/*
 * Code-behind for a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace MovieStudio.Controls
{
    public partial class DragDropHelpOverlay : UserControl
    {
        public DragDropHelpOverlay()
        {
            InitializeComponent();
        }
    }
}
