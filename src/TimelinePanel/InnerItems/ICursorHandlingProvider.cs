/*
 * Lets timeline items read or move the cursor and check whether editing is blocked.
 */
namespace MovieStudio.TimelinePanel.InnerItems
{
    public interface ICursorHandlingProvider
    {
        double GetCursorPosition();
        void SetCursorPosition(double fPosition, bool bNotifyListeners);
        bool IsEditingBlocked();
    }
}
