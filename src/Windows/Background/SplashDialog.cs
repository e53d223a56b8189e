// Splash window for App.showSplash() (which nothing calls): shows a plain window and reports the fade-in as done at once.
using System.Windows;

namespace MovieStudio.Windows.Background
{
    public class SplashDialog : Window
    {
        public delegate void OnFadeInCompletedEventHandler(SplashDialog sender);

        public event OnFadeInCompletedEventHandler OnFadeInComplete;

        public SplashDialog(bool isTrial)
        {
        }

        public void ShowSplash()
        {
            Show();
            OnFadeInComplete?.Invoke(this);
        }
    }
}
