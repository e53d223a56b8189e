using System;
using System.Windows.Input;
using System.Windows.Controls;

namespace MovieStudio
{
    /// <summary>
    /// Base class for UserControls being used.
    /// </summary>
    public class BaseUserControl : UserControl
    {
        #region Event delegates

        #region OnExecuteShortCut
        /// <summary>
        /// Delegate for the OnExecuteShortCut event.							 
        /// </summary>
        /// <param name="sCommand">The command name passed to AddShortCut().</param>
        public delegate void ExecuteShortCutHandler(string sCommand);

        public event ExecuteShortCutHandler OnExecuteShortCut;
        #endregion        
        #endregion        

        #region Overrideables
        #region Short Cuts        
        /// <summary>
        /// Lets you add short cuts to this control. The command name is bound to the gesture
        /// and passed back in the OnExecuteShortCut() event handler call.
        /// </summary>
        /// <param name="Gesture">The gesture to use.</param>
        /// <param name="sCommand">The command name. Gets called back with OnExecuteShortCut().</param>
        protected void AddShortCut(KeyGesture Gesture, string sCommand)
        {
            // Every call creates a new command named sCommand, and that name is what
            // ExecuteShortCut hands back. Adding the same gesture twice leaves two bindings.
            RoutedCommand BackCommand = new RoutedCommand(sCommand, typeof(MainWindowUserControl));
            BackCommand.InputGestures.Add(Gesture);
            
            // The binding lives in this control's CommandBindings, so the gesture only takes
            // effect for input routed through this control.
            CommandBinding cb = new CommandBinding(BackCommand, ExecuteShortCut);
            CommandBindings.Add(cb);
        }                
        #endregion

        private void ExecuteShortCut(object sender, ExecutedRoutedEventArgs e)
        {
            // With no subscriber a matched shortcut does nothing.
            if (OnExecuteShortCut != null)
            {
                string sCommand = ((RoutedCommand)e.Command).Name;
                OnExecuteShortCut(sCommand);
            }
        }
        #endregion
    }
}
