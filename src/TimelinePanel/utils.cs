/*
 * Holds timeline helpers: a record pairing a removed item with its replacements, localised notices
 * for insertion results, and a shared blinking animation. The message helper shows one modal box
 * per known result code. It does nothing for other codes or when no WPF application is running.
 * The storyboard is built without a target element, so the caller decides what it animates.
 */
using Ash_Lang2.Interop;
using MovieStudio.Dialogs;
using MovieStudio.Interop.ItemData;
using MovieStudio.TimelinePanel.InnerItems;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace MovieStudio.TimelinePanel
{
    public class utils
    {
        /// <summary>
        /// Pairs one existing item with the items that take its place; the list starts empty and is
        /// filled by the caller.
        /// </summary>
        public class ReplaceItem
        {
            public ItemData OldItem;
            public List<ItemData> NewItems;

            public ReplaceItem(ItemData baseItem)
            {
                OldItem = baseItem;
                NewItems = new List<ItemData>();
            }
        }

        /// <summary>
        /// Each handled result shows a localised caption and message with an OK button; results not
        /// listed here show nothing. Returns early when there is no WPF application, such as during
        /// shutdown.
        /// </summary>
        public static void HandleTimelinePanelMessage(Window parent, ItemResults result)
        {
            if (Application.Current == null)
            {
                return;
            }
            switch (result)
            {
                case ItemResults.ir_replaced:
                    string ircap = Lang._("MovieStudio.Panelmessage.Replaced.Caption", "Item replaced");
                    string irmsg = Lang._("MovieStudio.Panelmessage.Replaced.Message", "The inserted item was replaced by an existing one.");
                    MessageDialog.Show(irmsg, ircap, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case ItemResults.ir_not_allowed:
                    string inacap = Lang._("MovieStudio.Panelmessage.NotAllowed.Caption", "Insert not possible");
                    string inamsg = Lang._("MovieStudio.Panelmessage.NotAllowed.Message", "The item can't be inserted at the selected position.");
                    MessageDialog.Show(inamsg, inacap, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case ItemResults.ir_not_supported:
                    string nsucap = Lang._("MovieStudio.Panelmessage.InvalidItem.Caption", "Item not supported");
                    string nsumsg = Lang._("MovieStudio.Panelmessage.InvalidItem.Message", "The item is not supported.");
                    MessageDialog.Show(nsumsg, nsucap, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case ItemResults.ir_additional_items_deleted:
                    string mdcap = Lang._("MovieStudio.Panelmessage.MoreDeleted.Caption", "Items removed");
                    string mdmsg = Lang._("MovieStudio.Panelmessage.MoreDeleted.Message", "Some items were not needed anymore in the timeline and were removed automatically.");
                    MessageDialog.Show(mdmsg, mdcap, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
            }

        }

        /// <summary>
        /// Fades opacity from 1.0 to 0.2 over one second, then back by auto-reverse, repeating
        /// forever, so one full blink takes two seconds. No target is set, so it animates whatever
        /// element it is begun on.
        /// </summary>
        public static Storyboard createBlinkingStoryBoard()
        {
            Storyboard res = new Storyboard();

            DependencyProperty[] propertyChain = new DependencyProperty[]
            {
                UIElement.OpacityProperty
            };

            var animOpacity = new DoubleAnimationUsingKeyFrames();
            // "(0)" indexes into propertyChain, so the path resolves to UIElement.OpacityProperty.
            PropertyPath prop = new PropertyPath("(0)", propertyChain);
            Storyboard.SetTargetProperty(animOpacity, prop);

            var keyFrame = new EasingDoubleKeyFrame(1.0, KeyTime.FromTimeSpan(System.TimeSpan.FromMilliseconds(0)));
            var keyFrame2 = new EasingDoubleKeyFrame(0.2, KeyTime.FromTimeSpan(System.TimeSpan.FromMilliseconds(1000)));

            animOpacity.KeyFrames.Add(keyFrame);
            animOpacity.KeyFrames.Add(keyFrame2);

            animOpacity.RepeatBehavior = RepeatBehavior.Forever;
            animOpacity.AutoReverse = true;

            res.Children.Add(animOpacity);

            return res;
        }
    }
}
