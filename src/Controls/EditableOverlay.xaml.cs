/*
 * Code-behind for an overlay that shows exactly one of three grids, chosen from two flags. The
 * selected flag is set by callers through Selected, and the mouse-over flag follows the control's
 * own MouseEnter and MouseLeave events. Every change to either flag recomputes all three
 * visibilities in UpdateEnable. ItemId only stores a number supplied by the caller, and it is -1
 * until one is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MovieStudio.Controls
{
    public partial class EditableOverlay : UserControl
    {
        #region Private members
        private bool m_bSelected;
        private bool m_bMouseOver;
        private int m_nId;
        #endregion

        #region Constructor
        public EditableOverlay()
        {
            InitializeComponent();

            // initial its not visible
            SelectedGrid.Visibility = Visibility.Collapsed;
            HoverGrid.Visibility = Visibility.Collapsed;
            UnSelectedGrid.Visibility = Visibility.Visible;

            this.MouseLeave += this.EditableOverlay_MouseLeave;
            this.MouseEnter += this.EditableOverlay_MouseEnter;

            m_bSelected = false;
            m_bMouseOver = false;
            m_nId = -1;
        }
        #endregion

        #region Private Event Handler

        private void EditableOverlay_MouseEnter(object sender, MouseEventArgs e)
        {
            m_bMouseOver = true;

            UpdateEnable();
        }

        private void EditableOverlay_MouseLeave(object sender, MouseEventArgs e)
        {
            m_bMouseOver = false;

            UpdateEnable();
        }

        #endregion

        /// <summary>
        /// Selection outranks hover: while m_bSelected is true only SelectedGrid shows, even with
        /// the mouse over the control. Grids are hidden here with Hidden, which keeps their layout
        /// space, whereas the constructor starts them Collapsed.
        /// </summary>
        private void UpdateEnable()
        {
            SelectedGrid.Visibility = m_bSelected ? Visibility.Visible : Visibility.Hidden;

            HoverGrid.Visibility = !m_bSelected && m_bMouseOver ? Visibility.Visible : Visibility.Hidden;

            UnSelectedGrid.Visibility = !m_bSelected && !m_bMouseOver ? Visibility.Visible : Visibility.Hidden;
        }

        #region Public properties
        public bool Selected { set { m_bSelected = value; UpdateEnable(); } get { return m_bSelected; } }
        public int ItemId { set { m_nId = value; } get { return m_nId; } }
        #endregion
    }
}
