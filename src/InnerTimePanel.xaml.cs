/*
 * Hosts the timeline canvas, forwards scale and scroll offset to it, and clips its content to the
 * panel's bounds.
 */
using System.Windows.Controls;
using MovieStudio.TimelinePanel;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for InnerTimePanel.xaml
    /// </summary>
    public partial class InnerTimePanel : UserControl
    {
        public InnerTimePanel()
        {
            InitializeComponent();
            // Without clipping, canvas content shifted by the offset would draw outside the panel.
            ClipToBounds = true;
        }

        public void setScale(double fValue)
        {
            TimelineCanvas.setScale(fValue);
        }

        public void SetOffset(double fValue)
        {
            TimelineCanvas.setOffset(fValue);
        }
    }
}
