// Replacement for the toolkit's ColorCanvas: a colour picker with a preview and one slider per channel (R, G, B, A).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Lets the user pick a colour with four sliders (red, green, blue, alpha) under a preview.
    /// SelectedColorChanged is raised whenever SelectedColor changes, by the user or in code.
    /// </summary>
    public class ColorCanvas : ContentControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorCanvas));

        private readonly Slider[] m_sliders = new Slider[4];
        private readonly Border m_preview = new Border();
        private bool m_bUpdatingSliders;

        public ColorCanvas()
        {
            m_preview.Height = 24;
            m_preview.Margin = new Thickness(2);
            m_preview.BorderThickness = new Thickness(1);
            m_preview.BorderBrush = Brushes.Gray;

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Grid.SetColumnSpan(m_preview, 2);
            grid.Children.Add(m_preview);

            // This stub builds only the four channel sliders under a preview, while the toolkit's
            // ColorCanvas also has a shading area, a hue spectrum and a hex text box for picking a
            // colour.
            string[] names = { "R", "G", "B", "A" };
            for (int i = 0; i < 4; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                TextBlock label = new TextBlock();
                label.Text = names[i];
                label.Margin = new Thickness(2);
                label.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetRow(label, i + 1);
                grid.Children.Add(label);

                Slider slider = new Slider();
                slider.Minimum = 0;
                slider.Maximum = 255;
                slider.SmallChange = 1;
                slider.LargeChange = 16;
                slider.Margin = new Thickness(2);
                slider.ValueChanged += slider_ValueChanged;
                Grid.SetRow(slider, i + 1);
                Grid.SetColumn(slider, 1);
                grid.Children.Add(slider);
                m_sliders[i] = slider;
            }

            Content = grid;
            showColor(SelectedColor);
        }

        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add
            {
                AddHandler(SelectedColorChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedColorChangedEvent, value);
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorCanvas canvas = (ColorCanvas)d;
            canvas.showColor((Color)e.NewValue);
            RoutedPropertyChangedEventArgs<Color> args = new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue);
            args.RoutedEvent = SelectedColorChangedEvent;
            canvas.RaiseEvent(args);
        }

        /// <summary>
        /// Puts the colour into the preview and the sliders without the sliders writing it back.
        /// </summary>
        private void showColor(Color color)
        {
            m_preview.Background = new SolidColorBrush(color);
            m_bUpdatingSliders = true;
            m_sliders[0].Value = color.R;
            m_sliders[1].Value = color.G;
            m_sliders[2].Value = color.B;
            m_sliders[3].Value = color.A;
            m_bUpdatingSliders = false;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bUpdatingSliders)
            {
                return;
            }
            SelectedColor = Color.FromArgb(channel(3), channel(0), channel(1), channel(2));
        }

        private byte channel(int index)
        {
            return (byte)Math.Round(m_sliders[index].Value);
        }
    }
}
