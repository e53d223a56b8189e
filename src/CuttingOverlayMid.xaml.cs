/*
 * Code-behind for the CuttingOverlayMid user control; the constructor only loads its XAML markup,
 * and the control has no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for CuttingOverlayMid.xaml
    /// </summary>
    public partial class CuttingOverlayMid : UserControl
    {

        public CuttingOverlayMid()
        {
            InitializeComponent();
        }
    }
}
