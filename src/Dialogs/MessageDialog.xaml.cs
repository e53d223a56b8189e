/*
 * Offers MessageBox-style static Show overloads that fill in defaults and funnel into one full
 * overload. That overload derives a caption from the icon when none is given, uses the main window
 * as owner when none is passed, and logs the call. It then shows either the system message box or,
 * when the features disable that box, this custom modal window. The custom path presets the result
 * returned if the window closes without a button click, shows only the buttons and icon that match
 * the request, and returns whatever result the clicked button stored.
 */
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop;
using System;
using System.Windows;
using System.Windows.Controls;
using LangUtil = Ash_Lang2.Interop.Lang;

namespace MovieStudio.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : ChromelessWindow
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The result returned by HandleShowModal; each button handler overwrites it before
        /// closing.
        /// </summary>
        private MessageBoxResult m_Result = MessageBoxResult.OK;

        public MessageDialog()
        {
            InitializeComponent();
            Init();
            TopMovableArea = 80.0;
            Resizable = false;
            Moveable = true;

            Loaded += MessageDialog_Loaded;
            DataContext = this;
        }

        /// <summary>
        /// Centers on the owner once the window has loaded; HandleShowModal sets Owner before
        /// ShowDialog, so it is known by then.
        /// </summary>
        void MessageDialog_Loaded(object sender, RoutedEventArgs e)
        {
            CenterOnParent(Owner);
        }



        /// <summary>
        /// Each shorter overload passes a null owner, an empty caption or a default button and icon
        /// down the chain. For example, Show(text) ends in the full overload with a null owner, an
        /// empty caption, OK, Asterisk, an OK default result and no options.
        /// </summary>
        public static MessageBoxResult Show(String messageBoxText)
        {
            return Show(messageBoxText, "");
        }

        public static MessageBoxResult Show(String messageBoxText, String caption)
        {
            return Show(null, messageBoxText, caption);
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText)
        {
            return Show(owner, messageBoxText, "");
        }

        public static MessageBoxResult Show(String messageBoxText, String caption, MessageBoxButton button)
        {
            return Show(null, messageBoxText, caption, button);
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption)
        {
            return Show(owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult Show(String messageBoxText, String caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(null, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption, MessageBoxButton button)
        {
            return Show(owner, messageBoxText, caption, button, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult Show(String messageBoxText, String caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(null, messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Maps each button set to its first affirmative choice; an unknown set gives None.
        /// </summary>
        public static MessageBoxResult CreateDefaultResultFromButtons(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    return MessageBoxResult.OK;
                case MessageBoxButton.OKCancel:
                    return MessageBoxResult.OK;
                case MessageBoxButton.YesNo:
                    return MessageBoxResult.Yes;
                case MessageBoxButton.YesNoCancel:
                    return MessageBoxResult.Yes;
                default:
                    break;
            }

            return MessageBoxResult.None;
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, messageBoxText, caption, button, icon, CreateDefaultResultFromButtons(button));
        }

        public static MessageBoxResult Show(String messageBoxText, String caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            return Show(null, messageBoxText, caption, button, icon, defaultResult, options);
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(owner, messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.None);
        }

        /// <summary>
        /// In the MessageBoxImage enum, Hand shares its value with Error and Asterisk with
        /// Information, so those cases cover both names. None and unlisted icons fall back to the
        /// application name.
        /// </summary>
        public static String CreateCaptionFromIcon(MessageBoxImage image)
        {
            LangUtil.@_("MovieStudio.MessageBox.Ok", "OK");
            LangUtil.@_("MovieStudio.MessageBox.Cancel", "Cancel");
            LangUtil.@_("MovieStudio.MessageBox.Yes", "Yes");
            LangUtil.@_("MovieStudio.MessageBox.No", "No");
            LangUtil.@_("MovieStudio.MessageBox.Abort", "Abort");

            switch (image)
            {
                case MessageBoxImage.Hand:
                    return LangUtil.@_("MovieStudio.MessageBox.Error", "Error");
                case MessageBoxImage.Asterisk:
                    return LangUtil.@_("MovieStudio.MessageBox.Information", "Information");
                case MessageBoxImage.Exclamation:
                    return LangUtil.@_("MovieStudio.MessageBox.Warning", "Warning");
                case MessageBoxImage.None:
                    return Codeman.ApplicationName;
                case MessageBoxImage.Question:
                    return LangUtil.@_("MovieStudio.MessageBox.Question", "Question");
                default:
                    break;
            }
            return Codeman.ApplicationName;
        }

        public static MessageBoxResult Show(Window owner, String messageBoxText, String caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // A null, empty or whitespace caption is replaced by the icon-based title.
            if (String.IsNullOrWhiteSpace(caption))
            {
                caption = CreateCaptionFromIcon(icon);
            }

            if (owner == null)
            {
                owner = MainWindow.Instance;
            }

            log.Info("MessageBox start: " + messageBoxText);
            MessageBoxResult res;
            // The default result and options reach only the system box; the custom dialog path
            // receives them but does not pass them on.
            if (MovieStudio.Interop.Moviestudio.Instance.GetFeatures().DisableSystemMessageBox)
            {
                res = HandleShow(owner, messageBoxText, caption, button, icon, defaultResult, options);
            }
            else
            {
                res = MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult, options);
            }
            log.Info("MessageBox end: ");
            return res;
        }

        private static MessageBoxResult HandleShow(Window owner,String messageBoxText,String caption,MessageBoxButton button,MessageBoxImage icon,MessageBoxResult defaultResult,MessageBoxOptions options)
        {
            MessageDialog d = new MessageDialog();
            return d.HandleShowModal(owner, messageBoxText, caption, button, icon);
        }

        public MessageBoxResult HandleShowModal(Window owner, String messageBoxText, String caption, MessageBoxButton buttons, MessageBoxImage Images)
        {
            Owner = owner;
            messageBoxTitle.Text = caption;
            Text.Text = messageBoxText;
            // Each set is preset to its cancel-like choice, so closing the window by other means
            // returns Cancel, or No for YesNo; OK stays OK.
            m_Result = MessageBoxResult.OK;
            switch (buttons)
            {
                case MessageBoxButton.OK:
                    m_Result = MessageBoxResult.OK;
                    break;
                case MessageBoxButton.OKCancel:
                    m_Result = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    m_Result = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    m_Result = MessageBoxResult.Cancel;
                    break;
                default:
                    break;
            }		
            // Only the buttons of the requested set are shown, and the collapsed ones take no
            // layout space.
            Button_Cancel.Visibility = ((buttons == MessageBoxButton.OKCancel)||(buttons == MessageBoxButton.YesNoCancel))? Visibility.Visible: Visibility.Collapsed;
            Button_No.Visibility=((buttons == MessageBoxButton.YesNo) || (buttons == MessageBoxButton.YesNoCancel))? Visibility.Visible: Visibility.Collapsed;
    	    Button_Yes.Visibility=((buttons == MessageBoxButton.YesNo) || (buttons == MessageBoxButton.YesNoCancel))? Visibility.Visible: Visibility.Collapsed;
            Button_Ok.Visibility=((buttons == MessageBoxButton.OKCancel) || (buttons == MessageBoxButton.OK))? Visibility.Visible: Visibility.Collapsed;
            // Icons use Hidden rather than Collapsed, so the icon area keeps its size even when no
            // icon is shown.
            Image_Error.Visibility=(Images == MessageBoxImage.Error)? Visibility.Visible: Visibility.Hidden;
            Image_Exclamation.Visibility=(Images == MessageBoxImage.Exclamation)? Visibility.Visible: Visibility.Hidden;
            Image_Information.Visibility=(Images == MessageBoxImage.Information)? Visibility.Visible: Visibility.Hidden;
            Image_Question.Visibility=(Images == MessageBoxImage.Question)? Visibility.Visible: Visibility.Hidden;
            
            // ShowDialog blocks until a button handler or any other close ends the window; the
            // stored result is returned after that.
            ShowDialog();
            return m_Result;
        }

        /// <summary>
        /// Each button handler stores its result before Close, so HandleShowModal returns the
        /// choice that was clicked.
        /// </summary>
        void OkButton_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.OK;
		    Close();
        }

        void YesButton_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.Yes;
		    Close();
        }

        void NoButton_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.No;
            Close();
        }

        void CancelButton_Click(Object sender, System.Windows.RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.Cancel;
            Close();
        }
    }
}
