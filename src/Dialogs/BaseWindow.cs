/*
 * Base window that maps key gestures to named commands: AddShortCut binds a gesture to a
 * RoutedCommand carrying the name, and ExecuteShortCut raises OnExecuteShortCut with that name for
 * subscribers to switch on.
 */
namespace MovieStudio.Dialogs
{
    using MovieStudio.Classes;
    using System.Windows;
    using System.Windows.Input;

    public class BaseWindow : Common.AshWindowBase
    {
        public delegate void ExecuteShortCutHandler(string sCommand);

        public event ExecuteShortCutHandler OnExecuteShortCut;

        protected void AddShortCut(KeyGesture Gesture, string sCommand)
        {
            RoutedCommand NewCommand = new RoutedCommand(sCommand, typeof(MainWindowUserControl));
            NewCommand.InputGestures.Add(Gesture);

            CommandBinding NewCommandBinding = new CommandBinding(NewCommand, ExecuteShortCut);
            CommandBindings.Add(NewCommandBinding);
        }

        /// <summary>
        /// The name given in AddShortCut comes back as RoutedCommand.Name. Nothing happens when no
        /// handler is subscribed.
        /// </summary>
        private void ExecuteShortCut(object sender, ExecutedRoutedEventArgs e)
        {
            if (OnExecuteShortCut != null)
            {
                string sCommand = ((RoutedCommand)e.Command).Name;
                OnExecuteShortCut(sCommand);
            }
        }
    }
}
