// Replacement for the Layout Toolkit's Accordion: a list of AccordionItems of which at most one, the selected one, shows its content.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    /// <summary>
    /// Stacks AccordionItems. Selecting an item (clicking its header) expands it and collapses the
    /// one selected before; clicking the header of the selected item collapses it, so that
    /// SelectedItem becomes null.
    /// </summary>
    public class Accordion : Selector
    {
        private static readonly ControlTemplate s_template = createTemplate();

        public Accordion()
        {
            Template = s_template;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AccordionItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AccordionItem();
        }

        private static ControlTemplate createTemplate()
        {
            ControlTemplate template = new ControlTemplate(typeof(Accordion));
            template.VisualTree = new FrameworkElementFactory(typeof(ItemsPresenter));
            return template;
        }
    }
}
