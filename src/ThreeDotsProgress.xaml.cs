/*
 * Starts the animateDots storyboard from the control's resources when the control becomes visible.
 * When the control is hidden, it begins an empty storyboard in place of the running one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MovieStudio
{
    public partial class ThreeDotsProgress : UserControl
    {
        public ThreeDotsProgress()
        {
            this.InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ThreeDotsProgress_IsVisibleChanged);
        }

        private void ThreeDotsProgress_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue holds the new IsVisible value as an object, so it is cast to bool here.
            if ((bool)e.NewValue)
            {
                // start dot animation
                this.BeginStoryboard((Storyboard)this.Resources["animateDots"]);
            }
            else
            {
                // replace running animation
                this.BeginStoryboard(new Storyboard());
            }
        }
    }
}
