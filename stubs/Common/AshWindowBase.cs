// Stand-in for the maker's Common library: the application's standard window.
using System.Windows;

namespace Common
{
    public class AshWindowBase : Window
    {
        private Window m_centerParent;
        private bool m_centerPending;

        /// <summary>
        /// Centres the window over parent (over the work area when parent is null, hidden or maximized), now if the
        /// window is loaded, otherwise once it is loaded and has its size.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            m_centerParent = parent;
            WindowStartupLocation = WindowStartupLocation.Manual;
            if (IsLoaded)
            {
                center();
            }
            else if (!m_centerPending)
            {
                m_centerPending = true;
                Loaded += (sender, e) => center();
            }
        }

        /// <summary>
        /// Moves and shrinks a stored window rectangle (screen pixels) so that it lies inside the work area of the
        /// attached monitor it overlaps most, or the nearest one.
        /// </summary>
        protected void correctWindowCoordinates(ref int x, ref int y, ref int w, ref int h)
        {
            System.Drawing.Rectangle area = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle(x, y, w, h)).WorkingArea;
            w = System.Math.Min(w, area.Width);
            h = System.Math.Min(h, area.Height);
            x = System.Math.Max(area.Left, System.Math.Min(x, area.Right - w));
            y = System.Math.Max(area.Top, System.Math.Min(y, area.Bottom - h));
        }

        private void center()
        {
            Rect area = SystemParameters.WorkArea;
            if (m_centerParent != null && m_centerParent.IsVisible && m_centerParent.WindowState == WindowState.Normal)
            {
                area = new Rect(m_centerParent.Left, m_centerParent.Top, m_centerParent.ActualWidth, m_centerParent.ActualHeight);
            }
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Top + (area.Height - ActualHeight) / 2;
        }
    }
}
