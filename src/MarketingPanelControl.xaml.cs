/*
 * Shows a marketing banner. A mouse press anywhere on it opens the "upgrade" web target, adding an
 * x-pos parameter when XPos is set. SmallState swaps in a compact variant. Once loaded outside the
 * designer, the control hides itself if the features disable marketing buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ash_Inet;
using MovieStudio.Interop;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for MarketingPanelControl.xaml
    /// </summary>
    public partial class MarketingPanelControl : UserControl
    {
        public MarketingPanelControl()
        {
            InitializeComponent();
            Loaded += MarketingPanelControl_Loaded;
            // PreviewMouseDown tunnels from the root, so a press on any child element also opens
            // the upgrade page.
            PreviewMouseDown += MarketingPanelControl_PreviewMouseDown;
            marketingPanelSmall.Visibility = Visibility.Hidden;
        }
        public string XPos { get; set; }
        void MarketingPanelControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty(XPos))
                AshInetManager.OpenWebTargetInBrowser2("upgrade", "");
            else
                AshInetManager.OpenWebTargetInBrowser2("upgrade", "x-pos=" + XPos);
        }
        public bool SmallState
        {
            // Setting true swaps to the small panel at a height of 65. Setting false changes
            // nothing, and reading always returns false.
            get { return false; }
            set
            {
                if (value == true)
                {
                    marketingPanel.Visibility = Visibility.Hidden;
                    marketingPanelSmall.Visibility = Visibility.Visible;
                    Height = 65;
                }
            }
        }
        private void MarketingPanelControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The designer check keeps the panel visible in the designer, where the runtime
            // feature lookup is skipped.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this) 
                && !Moviestudio.Instance.GetFeatures().EnableMarketingButtons)
                Visibility = Visibility.Hidden;            
        }
    }
}
