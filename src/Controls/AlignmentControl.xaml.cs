using System;
using System.Windows.Input;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Controls
{
    /// <summary>
    /// Interaction logic for AlignmentControl.xaml
    /// </summary>
    public partial class AlignmentControl
    {
        #region Members

        public event AlignChangedHandler OnAlignChanged;

        public delegate void AlignChangedHandler(MovieStudioAlign align);

        /// <summary>
        /// Starts at 0.0/0.0, which selects the top-left cell.
        /// </summary>
        private MovieStudioAlign m_Align = new MovieStudioAlign(0.0, 0.0);

        #endregion Members

        #region Constructors
        public AlignmentControl()
        {
            InitializeComponent();
            this.Loaded += AlignmentControl_Loaded;
        }

        private void AlignmentControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Refreshed once loaded so the initial alignment shows even if Align is never set.
            UpdateLabels();
        }

        #endregion Constructors

        public MovieStudioAlign Align
        {
            get
            {
                return m_Align;
            }
            set
            {
                // Setting Align only updates the images; OnAlignChanged is raised only by a click.
                m_Align = value;
                UpdateLabels();
            }
        }

        /// <summary>
        /// Converts an alignment value to a label id.
        /// </summary>
        /// <param name="fValue">value in range 0.0, 0.5, 1.0.</param>
        /// <returns>id id in range 0, 1, 2.</returns>
        private int AlignToLabelId(double fValue)
        {
            // Snaps any value to the nearest cell: up to .25 gives 0, above .75 gives 2, anything
            // between gives 1.
            if (fValue > .75)
            {
                return 2;
            }
            if (fValue > .25)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Updates a single label.
        /// </summary>
        /// <param name="lbl">the label to change.</param>
        /// <param name="nAlignId">the label id ([0-2][0-2]).</param>
        private void UpdateLabelBrush(System.Windows.Controls.Label lbl, System.Windows.Controls.Image img, int nAlignId)
        {
            // The tag holds row * 10 + column, so it compares directly with the computed id.
            int nId = System.Convert.ToInt32(lbl.Tag);
            img.Visibility = (nId == nAlignId) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Updates the status of all labels.
        /// </summary>
        private void UpdateLabels()
        {
            // Exactly one image stays visible, the one whose label tag equals vAlign * 10 +
            // hAlign; e.g. hAlign 1.0 and vAlign 0.5 give 12, the middle-right cell.
            int hAlign = AlignToLabelId(m_Align.hAlign);
            int vAlign = AlignToLabelId(m_Align.vAlign);

            UpdateLabelBrush(lbltl, imgtl, vAlign * 10 + hAlign); // tl
            UpdateLabelBrush(lbltm, imgtm, vAlign * 10 + hAlign); // tm
            UpdateLabelBrush(lbltr, imgtr, vAlign * 10 + hAlign); // tr

            UpdateLabelBrush(lblml, imgml, vAlign * 10 + hAlign); // ml
            UpdateLabelBrush(lblmm, imgmm, vAlign * 10 + hAlign); // mm
            UpdateLabelBrush(lblmr, imgmr, vAlign * 10 + hAlign); // mr

            UpdateLabelBrush(lblbl, imgbl, vAlign * 10 + hAlign); // bl
            UpdateLabelBrush(lblbm, imgbm, vAlign * 10 + hAlign); // bm
            UpdateLabelBrush(lblbr, imgbr, vAlign * 10 + hAlign); // br
        }

        /// <summary>
        /// Converts a label tag to an allignment value.
        /// </summary>
        /// <param name="nTag">the tag.</param>
        /// <returns>an alignment value.</returns>
        private MovieStudioAlign TagToAlignValue(int nTag)
        {
            // Tag 21 gives y = 2 and x = 1, i.e. 1.0 and 0.5.
            int y = nTag / 10;
            int x = nTag % 10;
            return new MovieStudioAlign(y * 0.5, x * 0.5);
        }

        private void lbl_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.Label lbl = (System.Windows.Controls.Label)sender;
            int nTag = System.Convert.ToInt32(lbl.Tag);
            // Assigns the field rather than Align, and refreshes the images before handlers run so
            // they see the new state.
            m_Align = TagToAlignValue(nTag);

            UpdateLabels();

            if (OnAlignChanged != null)
            {
                OnAlignChanged(m_Align);
            }
        }
    }
}
