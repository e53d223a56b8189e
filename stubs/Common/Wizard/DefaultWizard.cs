// Stand-in for the maker's Common library: the wizard that shows a title, the current page and the navigation bar.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Common.Wizard.Delegates;
using Common.Wizard.Interfaces;

namespace Common.Wizard
{
    public class DefaultWizard : UserControl, IWizard
    {
        private readonly ContentControl m_titleHost = new ContentControl();
        private readonly ContentControl m_pageHost = new ContentControl();
        private readonly ContentControl m_navigationHost = new ContentControl();
        private INavigationControl m_navigationControl;
        private IWizardPage m_currentPage;
        private string m_defaultNextText;
        private string m_defaultPrevText;

        public event PageController.PageChangedEventHandler PageChanged;
        public event HelpClickHandler HelpClick;
        public event RoutedEventHandler FinishClick;
        public event AbortClickHandler AbortClick;

        public DefaultWizard()
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(m_titleHost, 0);
            Grid.SetRow(m_pageHost, 1);
            Grid.SetRow(m_navigationHost, 2);
            grid.Children.Add(m_titleHost);
            grid.Children.Add(m_pageHost);
            grid.Children.Add(m_navigationHost);
            Content = grid;
        }

        /// <summary>The element shown above the page.</summary>
        public UIElement Title
        {
            get { return (UIElement)m_titleHost.Content; }
            set { m_titleHost.Content = value; }
        }

        /// <summary>The button bar shown below the page (a UIElement); its buttons drive this wizard.</summary>
        public INavigationControl NavigationControl
        {
            get { return m_navigationControl; }
            set
            {
                m_navigationControl = value;
                m_navigationHost.Content = value;
                m_defaultNextText = value.NextButtonText;
                m_defaultPrevText = value.PreviousButtonText;
                value.NextClick += (sender, e) => NextPage();
                value.PrevClick += (sender, e) => PreviousPage();
                value.AbortClick += (sender, e) => AbortClick?.Invoke(this, m_currentPage);
                value.HelpClick += (sender, helpTopic) => HelpClick?.Invoke(this, helpTopic);
            }
        }

        /// <summary>
        /// Shows a page. The first page is entered here (OnEnter, show, PageChanged, OnEntered once it is loaded); a later assignment
        /// only shows the page and raises PageChanged, its callers run OnEnter/OnEntered themselves.
        /// </summary>
        public IWizardPage CurrentPage
        {
            get { return m_currentPage; }
            set
            {
                bool firstPage = m_currentPage == null;
                if (firstPage)
                {
                    value.OnEnter(true);
                }
                showPage(value, null);
                if (firstPage)
                {
                    enterWhenLoaded(value, true);
                }
            }
        }

        /// <summary>Goes to CurrentPage.Next as it is now; without a Next page the wizard raises FinishClick.</summary>
        public void NextPage()
        {
            IWizardPage page = m_currentPage;
            if (!page.CanLeavePage(true))
            {
                return;
            }
            IWizardPage next = page.Next;
            page.OnLeave(true);
            if (next == null)
            {
                FinishClick?.Invoke(this, new RoutedEventArgs());
                return;
            }
            changePage(page, next, true);
        }

        /// <summary>Goes to CurrentPage.Prev as it is now; without a Prev page nothing happens.</summary>
        public void PreviousPage()
        {
            IWizardPage page = m_currentPage;
            IWizardPage prev = page.Prev;
            if (prev == null || !page.CanLeavePage(false))
            {
                return;
            }
            page.OnLeave(false);
            changePage(page, prev, false);
        }

        public void HideNavigationControl(bool animated)
        {
            m_navigationHost.Visibility = Visibility.Collapsed;
        }

        public void ShowNavigationControl(bool animated)
        {
            m_navigationHost.Visibility = Visibility.Visible;
        }

        public void HideTitle(bool animated)
        {
            m_titleHost.Visibility = Visibility.Collapsed;
        }

        public void ShowTitle(bool animated)
        {
            m_titleHost.Visibility = Visibility.Visible;
        }

        private void changePage(IWizardPage oldPage, IWizardPage newPage, bool forward)
        {
            newPage.OnEnter(forward);
            Storyboard outTransition = transition(oldPage, forward ? PageTransitionOverride.TransitionTypeEnum.NextOut : PageTransitionOverride.TransitionTypeEnum.PrevOut);
            if (outTransition == null)
            {
                showPage(newPage, forward);
                enterWhenLoaded(newPage, forward);
                return;
            }
            // The new page is shown once the old one has played its exit.
            Storyboard storyboard = outTransition.Clone();
            storyboard.Completed += (sender, e) =>
            {
                showPage(newPage, forward);
                enterWhenLoaded(newPage, forward);
            };
            storyboard.Begin((FrameworkElement)oldPage);
        }

        /// <summary>Shows the page, updates the navigation bar, raises PageChanged and plays the page's entry transition.</summary>
        private void showPage(IWizardPage page, bool? forward)
        {
            m_currentPage = page;
            m_pageHost.Content = page;
            if (m_navigationControl != null)
            {
                m_navigationControl.HelpTopic = page.HelpTopic;
                m_navigationControl.PreviousButtonEnabled = page.Prev != null;
                m_navigationControl.NextButtonText = caption(page, PageButtonCaptionOverride.PageButtonTypeEnum.NextButton, m_defaultNextText);
                m_navigationControl.PreviousButtonText = caption(page, PageButtonCaptionOverride.PageButtonTypeEnum.PrevButton, m_defaultPrevText);
            }
            PageChanged?.Invoke(this, page);
            if (forward != null)
            {
                Storyboard inTransition = transition(page, forward.Value ? PageTransitionOverride.TransitionTypeEnum.NextIn : PageTransitionOverride.TransitionTypeEnum.PrevIn);
                if (inTransition != null)
                {
                    inTransition.Begin((FrameworkElement)page);
                }
            }
        }

        /// <summary>Calls OnEntered once the shown page is loaded: at once if it already is, else from its next Loaded event.</summary>
        private static void enterWhenLoaded(IWizardPage page, bool forward)
        {
            FrameworkElement element = (FrameworkElement)page;
            if (element.IsLoaded)
            {
                page.OnEntered(forward);
                return;
            }
            RoutedEventHandler handler = null;
            handler = (sender, e) =>
            {
                element.Loaded -= handler;
                page.OnEntered(forward);
            };
            element.Loaded += handler;
        }

        private static Storyboard transition(IWizardPage page, PageTransitionOverride.TransitionTypeEnum type)
        {
            PropertyInfo property = findProperty(page, attribute => (attribute as PageTransitionOverride)?.TransitionType == type);
            return property == null ? null : (Storyboard)property.GetValue(page);
        }

        private static string caption(IWizardPage page, PageButtonCaptionOverride.PageButtonTypeEnum type, string defaultCaption)
        {
            PropertyInfo property = findProperty(page, attribute => (attribute as PageButtonCaptionOverride)?.ButtonType == type);
            string text = property == null ? null : (string)property.GetValue(page);
            return string.IsNullOrEmpty(text) ? defaultCaption : text;
        }

        /// <summary>The public property carrying a matching attribute, searched from the page's own class down to its bases.</summary>
        private static PropertyInfo findProperty(IWizardPage page, Func<Attribute, bool> matches)
        {
            for (Type type = page.GetType(); type != null; type = type.BaseType)
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    foreach (Attribute attribute in property.GetCustomAttributes(false))
                    {
                        if (matches(attribute))
                        {
                            return property;
                        }
                    }
                }
            }
            return null;
        }
    }
}
