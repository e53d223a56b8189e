// Stand-in for the maker's Common library: a borderless dialog window that can be dragged by its top area.
using System.Windows;
using System.Windows.Input;

namespace Common
{
    public class ChromelessWindow : AshWindowBase
    {
        /// <summary>Height of the area at the top of the window that drags the window.</summary>
        public double TopMovableArea { get; set; }

        public bool Resizable
        {
            get { return ResizeMode != ResizeMode.NoResize; }
            set { ResizeMode = value ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize; }
        }

        public bool Moveable { get; set; }

        /// <summary>Removes the window frame and hooks up dragging; called once from the derived constructor.</summary>
        public void Init()
        {
            WindowStyle = WindowStyle.None;
            MouseLeftButtonDown += chromelessWindow_MouseLeftButtonDown;
        }

        private void chromelessWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Moveable && e.GetPosition(this).Y <= TopMovableArea)
            {
                DragMove();
            }
        }
    }
}
