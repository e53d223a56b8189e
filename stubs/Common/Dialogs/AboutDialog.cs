// Stand-in for the maker's Common library: the About box with product text, copyright and the credits of used libraries.
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace Common
{
    public class AboutDialog : AshWindowBase
    {
        private readonly ContentControl m_header = new ContentControl();
        private readonly TextBlock m_product = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) };
        private readonly TextBlock m_copyright = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        private readonly StackPanel m_credits = new StackPanel();

        public AboutDialog(bool isBeta)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;

            StackPanel text = new StackPanel { Margin = new Thickness(12), MaxWidth = 480 };
            text.Children.Add(m_product);
            text.Children.Add(m_copyright);
            if (isBeta)
            {
                text.Children.Add(line(Lang._("CommonCS.AboutDialog.Beta", "This is a beta version.")));
            }
            text.Children.Add(m_credits);

            Button ok = new Button { Content = Lang._("CommonCS.AboutDialog.OK", "OK"), IsDefault = true, IsCancel = true, MinWidth = 80, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (sender, e) => Close();

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_header, Dock.Top);
            DockPanel.SetDock(ok, Dock.Bottom);
            panel.Children.Add(m_header);
            panel.Children.Add(ok);
            panel.Children.Add(text);
            Content = panel;
        }

        /// <summary>The element shown at the top of the dialog.</summary>
        public UIElement Header
        {
            get { return (UIElement)m_header.Content; }
            set { m_header.Content = value; }
        }

        public string ProductText
        {
            get { return m_product.Text; }
            set { m_product.Text = value; }
        }

        public string ProductCopyright
        {
            get { return m_copyright.Text; }
            set { m_copyright.Text = value; }
        }

        public void addFreeImageText()
        {
            m_credits.Children.Add(line(Lang._("CommonCS.AboutDialog.FreeImage",
                "This software uses the FreeImage open source image library. See http://freeimage.sourceforge.net for details. FreeImage is used under the FIPL, version 1.0.")));
        }

        public void addFfmpegText()
        {
            m_credits.Children.Add(line(Lang._("CommonCS.AboutDialog.Ffmpeg",
                "This software uses libraries of the FFmpeg project (http://ffmpeg.org) under the LGPL.")));
        }

        public void addFreeSfxText()
        {
            m_credits.Children.Add(line(Lang._("CommonCS.AboutDialog.FreeSfx",
                "This software uses sound effects from http://www.freesfx.co.uk.")));
        }

        private static TextBlock line(string text)
        {
            return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };
        }
    }
}
