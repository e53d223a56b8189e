// Stand-in for the maker's Common library: lets the user pick one of the languages that have language files.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;

namespace Common
{
    public class LanguageDialog : AshWindowBase
    {
        private readonly ContentControl m_header = new ContentControl();
        private readonly ListBox m_languages = new ListBox { Margin = new Thickness(12), MinWidth = 260, MinHeight = 160, MaxHeight = 400 };

        /// <summary>
        /// Lists the languages that have a file for the language table registered under fileName (AshLangManager.Add);
        /// fullLanguage and language are not used.
        /// </summary>
        public LanguageDialog(string fileName, string fullLanguage, string language)
        {
            Title = Lang._("CommonCS.LanguageDialog.Title", "Language");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            foreach (LanguageID id in AshLangManager.GetLanguages(fileName))
            {
                ListBoxItem item = new ListBoxItem { Content = displayName(id.FullID), Tag = id };
                m_languages.Items.Add(item);
                if (AshLangManager.CurrentLanguage != null && AshLangManager.CurrentLanguage.FullID == id.FullID)
                {
                    m_languages.SelectedItem = item;
                }
            }
            m_languages.MouseDoubleClick += (sender, e) => accept();

            Button ok = new Button { Content = Lang._("CommonCS.LanguageDialog.OK", "OK"), IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (sender, e) => accept();
            Button cancel = new Button { Content = Lang._("CommonCS.LanguageDialog.Cancel", "Cancel"), IsCancel = true, MinWidth = 80 };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12, 0, 12, 12) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_header, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(m_header);
            panel.Children.Add(buttons);
            panel.Children.Add(m_languages);
            Content = panel;
        }

        /// <summary>The element shown at the top of the dialog.</summary>
        public UIElement Header
        {
            get { return (UIElement)m_header.Content; }
            set { m_header.Content = value; }
        }

        /// <summary>Shows the dialog; true when a language was picked and made AshLangManager.CurrentLanguage.</summary>
        public bool HandleShowModal()
        {
            return ShowDialog() == true;
        }

        private void accept()
        {
            ListBoxItem item = m_languages.SelectedItem as ListBoxItem;
            if (item == null)
            {
                return;
            }
            AshLangManager.CurrentLanguage = (LanguageID)item.Tag;
            DialogResult = true;
        }

        /// <summary>The language's own name and its id, e.g. "English (United States) [en-us]".</summary>
        private static string displayName(string fullId)
        {
            try
            {
                return CultureInfo.GetCultureInfo(fullId).NativeName + " [" + fullId + "]";
            }
            catch (CultureNotFoundException)
            {
                return fullId;
            }
        }
    }
}
