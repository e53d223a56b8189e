/*
 * User control that shows an image and content, optionally over a background image taken from the
 * main window's current module. The constructor makes the control its own DataContext so its XAML
 * binds to its properties. It hides the background and defaults ShowMainImageButtonBackground to
 * false. The Loaded handler then shows the background only if that flag was set true and the
 * control is not in the designer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MovieStudio.Controls
{
    /// <summary>
    /// Interaction logic for MainImageButton.xaml
    /// </summary>
    public partial class MainImageButton : UserControl
    {
        /// <summary>
        /// Registered as dependency properties so Source and Content support binding and styling;
        /// the wrappers below only call GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(MainImageButton));
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(MainImageButton));

        public MainImageButton()
        {
            InitializeComponent();
            // Makes bindings in this control's XAML that have no explicit source resolve against
            // the control itself.
            DataContext = this;

            // hide background image first, set final state in loaded event (for design)
            backgroundImage.Visibility = System.Windows.Visibility.Hidden;

            // Defaults to false here. Markup values are applied after the constructor runs and
            // before Loaded, so a true set in XAML takes effect when Loaded fires.
            ShowMainImageButtonBackground = false;

            Loaded += MainImageButton_Loaded;
        }

        void MainImageButton_Loaded(object sender, RoutedEventArgs e)
        {
            // Checked only once, on Loaded, so changing the flag later does not change the
            // background. The design-mode check keeps MainWindow.Instance from being touched in
            // the designer.
            if (ShowMainImageButtonBackground && DesignerProperties.GetIsInDesignMode(this) == false)
            {
                backgroundImage.Visibility = System.Windows.Visibility.Visible;
                backgroundImage.Source = MainWindow.Instance.CurrentModuleImageSource;
            }
        }

        public Object Content
        {
            get
            {
                return GetValue(ContentProperty);
            }
            set
            {
                SetValue(ContentProperty, value);
            }
        }
        /// <summary>
        /// A plain auto-property, not a dependency property, so it cannot be a binding target and
        /// raises no change notification.
        /// </summary>
        public Boolean ShowMainImageButtonBackground
        {
            get;
            set;
        }
        public ImageSource Source
        {
            get
            {
                return (ImageSource)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }
    }
}
