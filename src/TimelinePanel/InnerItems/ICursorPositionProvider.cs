/*
 * Declares a contract for setting and reading a cursor position, with optional listener
 * notification.
 */
namespace MovieStudio.TimelinePanel.InnerItems
{
    public interface ICursorPositionProvider
    {
        void SetCursorPosition(double fPosition, bool bNotifyListeners);
        double getCursorPosition();
    }
}
