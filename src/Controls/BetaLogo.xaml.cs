/*
 * A user control that hides itself when it is constructed and the program reports a stable
 * release, so it shows only in other version states.
 */
using MovieStudio.Interop;
using System.Windows;
using System.Windows.Controls;

namespace MovieStudio.Controls
{
    /// <summary>
    /// Interaction logic for BetaLogo.xaml
    /// </summary>
    public partial class BetaLogo : UserControl
    {
        public BetaLogo()
        {
            InitializeComponent();
            // Skipped in the designer, so design view always shows the control and never reads the
            // interop version state.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                if (Codeman.VersionState == Codeman.VersionStates.Stable)
                {
                    Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
