/*
 * Runs a modal dialog that trims the start and end of a video item. HandleShowModal loads the
 * preview, builds a bridge that ties the timeline panel, preview and playback controls together,
 * puts the panel into start/end mode, hooks panel events and shortcuts, then blocks in ShowDialog.
 * Cursor, selection and skip events from the panel all feed HandleUpdateTimes, which mirrors a
 * time into the hour, minute, second and millisecond text boxes; Goto_Click parses those boxes
 * back into a time. Only the OK button sets m_bResult, and only then are the panel's start and end
 * written back to the item.
 */
using System.Windows;
using System.Windows.Input;
using MovieStudio.Classes;
using MovieStudio.Classes.TimelineBridges;
using MovieStudio.Controls;
using MovieStudio.Interop.ItemData;
using MovieStudio.TimelinePanel;
using Peru;
using _A = Ash_Lang2.Interop.Lang;

namespace MovieStudio
{
  public partial class ItemCuttingStartEndDialog
  {
    /// <summary>
    /// Reset to false at the start of each HandleShowModal call, set true only by OK, and read
    /// after ShowDialog returns.
    /// </summary>
    bool                                m_bResult;
    TimelinePreviewCuttingBridge        m_TimelineBridge;

    public ItemCuttingStartEndDialog()
    {
      //  InitializeComponent
      //
      InitializeComponent();
      // Title texts and ZoomToFit run on Loaded, which fires during ShowDialog, after
      // HandleShowModal has already given the panel its item.
      Loaded += new RoutedEventHandler(ItemCuttingStartEndDialog_Loaded);
    }

    void ItemCuttingStartEndDialog_Loaded(object sender, RoutedEventArgs e)
    {
      title.Data.Title        = _A._("MovieStudio.ItemCuttingStartEndDialog.Header.Title", "Cut start / end of movie");
      title.Data.Description  = _A._("MovieStudio.ItemCuttingStartEndDialog.Header.Description", "Please select the start and end of your movie by dragging the markings");
      CuttingTimelinePanel.ZoomToFit();
    }

    public bool HandleShowModal(ItemData itemData, double fTimeOnItem)
    {
      m_bResult = false;
      //
      //  Finde rraus, mit was für einer Datei wir es zu tun haben...
      //
      VideoItemData videoItemData = itemData as VideoItemData;
      // Non-video items return false without the dialog ever being shown.
      if(videoItemData==null)
        return false;

      //  Load...
      //
      VideoPreview.Init(videoItemData.URI, MainWindow.Instance.GetPreviewSkinPathUri(), MainWindow.Instance.GetEffectsBaseFolder());

      //  Unsere Bridge
      //
      m_TimelineBridge = new TimelinePreviewCuttingBridge(videoItemData, this.CuttingTimelinePanel, this.VideoPreview, btnPlayStop, volumeSlider, zoomSlider);
      m_TimelineBridge.OnPlayStateChanged += new TimelinePreviewCuttingBridge.PlayStateChanged(m_TimelineBridge_OnPlayStateChanged);

      //  Init cutting dialog
      //
      this.CuttingTimelinePanel.SetMode(AdvCuttingTimelinePanel.CuttingMode.md_StartEnd);
      // The cursor position is fTimeOnItem plus the item's VideoStartTime; for example a start of
      // 10 s and a time on item of 2.5 s place the cursor at 12.5 s.
      this.CuttingTimelinePanel.SetItem(TimelineItemFactory.CreateItemFromItemData(itemData, false), fTimeOnItem + videoItemData.VideoStartTime);

      //  Hook up events...
      //
      CuttingTimelinePanel.OnSkipToTime            += new AdvCuttingTimelinePanel.SkipToTimeHandler(cuttingTimelinePanel_OnSkipToTime);
      CuttingTimelinePanel.OnCursorPositionChanged += new AdvCuttingTimelinePanel.CursorPositionChangedHandler(cuttingTimelinePanel_OnCursorPositionChanged);
      CuttingTimelinePanel.OnSelectedControlChanged += new AdvCuttingTimelinePanel.SelectedControlChangedHandler(CuttingTimelinePanel_OnSelectedControlChanged);

      //  Hook up the short cuts
      //
      InitShortCuts();

      //  Show
      //
      this.ShowDialog();

      //  Kill the VideoPlayer completely
      //
      this.VideoPreview.Stop();

      //  Update the time
      //
      if(m_bResult)
      {
        // The item keeps a start and a length, so Duration is end minus start: start 4.0 and end
        // 19.5 give 15.5.
        videoItemData.VideoStartTime = CuttingTimelinePanel.VideoStartTime;
        videoItemData.Duration = CuttingTimelinePanel.VideoEndTime - CuttingTimelinePanel.VideoStartTime;
      }
      return m_bResult;
    }

    /// <summary>
    /// The frame-step buttons are disabled while playback runs and enabled again when it stops.
    /// </summary>
    void m_TimelineBridge_OnPlayStateChanged(bool bPlaying)
    {
      //  Update buttons etc...
      //
      btn15Prev.IsEnabled = !bPlaying;
      btn1Prev.IsEnabled = !bPlaying;
      btn1Next.IsEnabled = !bPlaying;
      btn15Next.IsEnabled = !bPlaying;
    }

    void CuttingTimelinePanel_OnSelectedControlChanged(int nSelectedControl, double fTime)
    {
      HandleUpdateTimes(fTime);
    }

    void InitShortCuts()
    {
      AddShortCut(new KeyGesture(Key.F1), "F1");
      AddShortCut(new KeyGesture(Key.Right), "Right");
      AddShortCut(new KeyGesture(Key.Left), "Left");
      AddShortCut(new KeyGesture(Key.Tab), "Tab");
      
      // The command strings registered above must match the case labels in
      // CuttingDialog_OnExecuteShortCut, or the key does nothing.
      OnExecuteShortCut += new ExecuteShortCutHandler(CuttingDialog_OnExecuteShortCut);
    }

    void CuttingDialog_OnExecuteShortCut(string sCommand)
    {
      //  Switch...
      //
      switch (sCommand)
      {
          //  Help
          //
          case "F1" : MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDCuttingStartEndWindow);
            break;
            //  Cuttings
            //
          case "Right" : CuttingTimelinePanel.SkipXFrames( 1, true);
            break;
          case "Left" : CuttingTimelinePanel.SkipXFrames(-1, true);
            break;
            //  Next metrics
            //
          case "Tab" : CuttingTimelinePanel.SelectNextCursor();
            break;
      }
    }

    void Prev15_Click(object sender, RoutedEventArgs e)
    {
      CuttingTimelinePanel.SkipXFrames(-15, true);
    }

    void Prev1_Click(object sender, RoutedEventArgs e)
    {
      CuttingTimelinePanel.SkipXFrames(-1, true);
    }

    void Next1_Click(object sender, RoutedEventArgs e)
    {
      CuttingTimelinePanel.SkipXFrames(1, true);
    }

    void Next15_Click(object sender, RoutedEventArgs e)
    {
      CuttingTimelinePanel.SkipXFrames(15, true);
    }

    /// <summary>
    /// Empty or non-numeric text gives 0, and decimal.ToInt32 drops the fraction toward zero, so
    /// "7.9" gives 7.
    /// </summary>
    int ParseTextbox(System.Windows.Controls.TextBox tb)
    {
      //  Parse
      //
      decimal dValue;
      if(decimal.TryParse(tb.Text, out dValue))
        return decimal.ToInt32(dValue);
      return 0;
    }

    void Goto_Click(object sender, RoutedEventArgs e)
    {
      //  Get the numbers and compute the time
      //
      double fTime =  ParseTextbox(edHour) * 3600;
      fTime += ParseTextbox(edMinute) * 60;
      fTime += ParseTextbox(edSecond);
      // edFrame holds milliseconds: hour 1, minute 2, second 3 and 500 give 3600 + 120 + 3 + 0.5 =
      // 3723.5 s.
      fTime += ParseTextbox(edFrame) / 1000.0;

      //  Skip time
      //
      CuttingTimelinePanel.GotoTime(fTime);
    }

    void HandleUpdateTimes(double fTime)
    {
      // For 3723.5 s this yields 500 ms, then 1 hour, a remainder of 123 s, 2 minutes and 3
      // seconds.
      int nFullSeconds = (int)System.Math.Truncate(fTime);
      edFrame.Text  = ((int)((fTime - nFullSeconds) * 1000)).ToString();
      edHour.Text   = (nFullSeconds / 3600).ToString();
      nFullSeconds %= (3600);
      edMinute.Text = (nFullSeconds / 60).ToString();
      edSecond.Text = (nFullSeconds % 60).ToString();
    }

    void cuttingTimelinePanel_OnSkipToTime(double fTime)
    {
      HandleUpdateTimes(fTime);
    }

    void cuttingTimelinePanel_OnCursorPositionChanged(bool bIsVisible, bool bNewCutIsPossible, double fPosition)
    {
      HandleUpdateTimes(fPosition);
    }
    
    private void Textbox_PreviewKeyDown2(object sender, KeyEventArgs e)
    {
      System.Windows.Controls.TextBox tbEdit = sender as System.Windows.Controls.TextBox;
      Classes.utils.CheckKeyDownTimeEdit(e, tbEdit, 2);
    }
    
    private void Textbox_PreviewKeyDown3(object sender, KeyEventArgs e)
    {
      System.Windows.Controls.TextBox tbEdit = sender as System.Windows.Controls.TextBox;
      Classes.utils.CheckKeyDownTimeEdit(e, tbEdit, 3);
    }

    private void Button_HelpClick(object sender, RoutedEventArgs e)
    {
      //  Help
      //
      MainWindow.Instance.ShowHelp(GlobalDefines.HelpIDCuttingStartEndWindow);
    }
    
    private void Button_OKClick(object sender, RoutedEventArgs e)
    {
      //  Do the cutting
      //
      m_bResult = true;
      // m_bResult must be set before Close so that HandleShowModal sees it once ShowDialog
      // returns.
      this.Close();
    }

    /// <summary>
    /// m_bResult stays false here, so HandleShowModal leaves the item's start and duration
    /// unchanged.
    /// </summary>
    private void Button_CancelClick(object sender, RoutedEventArgs e)
    {
      //  Close...
      //
      this.Close();
    }
  }
}
