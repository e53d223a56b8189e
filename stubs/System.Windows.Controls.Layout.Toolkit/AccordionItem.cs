// Replacement for the Layout Toolkit's AccordionItem: a header button above content that is shown only while the item is selected.
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>
    /// One section of an Accordion: a toggle button showing Header, and Content below it that is
    /// visible only while IsSelected is true. The button and IsSelected follow each other.
    /// </summary>
    public class AccordionItem : HeaderedContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = Selector.IsSelectedProperty.AddOwner(
            typeof(AccordionItem),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

        private static readonly ControlTemplate s_template = createTemplate();

        public AccordionItem()
        {
            Template = s_template;
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// Tells the owning Accordion, which keeps SelectedItem and the other items in step.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AccordionItem item = (AccordionItem)d;
            item.RaiseEvent(new RoutedEventArgs((bool)e.NewValue ? Selector.SelectedEvent : Selector.UnselectedEvent, item));
        }

        private static ControlTemplate createTemplate()
        {
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ToggleButton));
            header.SetValue(DockPanel.DockProperty, Dock.Top);
            header.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left);
            header.SetValue(ContentControl.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetBinding(ToggleButton.IsCheckedProperty,
                new Binding("IsSelected") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });

            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(UIElement.VisibilityProperty,
                new Binding("IsSelected") { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });

            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(header);
            panel.AppendChild(content);

            ControlTemplate template = new ControlTemplate(typeof(AccordionItem));
            template.VisualTree = panel;
            return template;
        }
    }
}
