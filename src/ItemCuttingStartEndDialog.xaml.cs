namespace MovieStudio
{
  public partial class ItemCuttingStartEndDialog : Dialogs.BaseWindow
  {
  }
}
