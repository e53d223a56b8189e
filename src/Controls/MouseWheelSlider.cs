/*
 * Slider that moves its value by one SmallChange per wheel notification, up for a positive Delta
 * and down for zero or negative, whatever the size of the delta.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieStudio.Controls
{
    public class MouseWheelSlider : Slider
    {
        public MouseWheelSlider() : base() { }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta > 0)
                Value += SmallChange;
            else
                Value -= SmallChange;
        }
    }
}
