/*
 * Renders a still frame of a set of timeline items at a chosen time, draws a translucent clickable
 * overlay over each text theme item, and opens an item editor in a separate grid when an overlay
 * is clicked. Playback switches the view to a hosted native preview window, and a polling timer
 * returns to the still view once playback reports it has stopped. The methods share m_ClonedItems
 * (time-shifted copies of the items), the selection index m_nSelectedItem, the open editor
 * m_ActualEditor and the editor mode. Init must run before the other members, and
 * PrepareItemReselection must run before ShowImageAtTime if the current selection should survive a
 * reload of the items.
 */
using Peru;
namespace MovieStudio
{
    using Common.Logging.Classes;
    using Common.Logging.Interfaces;
    using Ash_Lang2.Interop;
    using MovieStudio.Classes;
    using MovieStudio.Controls;
    using MovieStudio.Dialogs;
    using MovieStudio.Interop;
    using MovieStudio.Interop.ItemData;
    using MovieStudio.Interop.StillPreview;
    using MovieStudio.Interop.Video;
    using MovieStudio.Interop.VideoPreview;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public partial class VideoPreviewEx : System.Windows.Controls.UserControl, ItemEditControlListener
    {
        /// <summary>
        /// Raised with an item whose edits were committed into m_ClonedItems, or with the stored
        /// item when the user declines to apply changes.
        /// </summary>
        public delegate void ItemChangedHandler(ItemData item);

        /// <summary>
        /// Raised by SetActualEditor with true when an editor was set and false when it was
        /// cleared.
        /// </summary>
        public delegate void ItemEditorActivated(bool bActivated);

        /// <summary>
        /// Raised at the end of Stop, after the preview was stopped and the end-of-playback timer
        /// was removed.
        /// </summary>
        public delegate void PlayerStopped();

        /// <summary>
        /// In vem_Normal, editors are opened by clicking overlays and are found through
        /// m_nSelectedItem; in vem_VideoEffect, the editor comes from SetEditorMode and its item is
        /// found by the editor's item id.
        /// </summary>
        public enum VideoEditorMode
        {
            vem_Normal = 1,
            vem_VideoEffect = 2
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public event ItemChangedHandler OnItemChanged;
        public event ItemEditorActivated OnItemEditorActivated;
        public event PlayerStopped OnPlayerStopped;
        /// <summary>
        /// Holds one overlay per text theme item in m_ClonedItems, in list order; each overlay's
        /// ItemId is the index of its item in m_ClonedItems, not the UniqueId.
        /// </summary>
        List<EditableOverlay> m_aOverlays = new List<EditableOverlay>();
        /// <summary>
        /// Working copies made by HandleCloneItems, with start times shifted so the earliest starts
        /// at 0; committed edits replace entries here.
        /// </summary>
        List<ItemData> m_ClonedItems = new List<ItemData>();
        /// <summary>
        /// Index into m_ClonedItems of the clicked or selected item, with -1 for none.
        /// </summary>
        int m_nSelectedItem;
        /// <summary>
        /// Index of the overlay under the mouse during a move; it only decides the cursor shape.
        /// </summary>
        int m_nSelectedItemMove;
        /// <summary>
        /// Index of the item whose editor was opened last; a difference from m_nSelectedItem marks
        /// a selection change and triggers the save prompt.
        /// </summary>
        int m_nLastSelectedItem;
        VideoEditorMode m_Mode = VideoEditorMode.vem_Normal;
        Grid m_ItemEditorParent;
        ItemEditControl m_ActualEditor;
        /// <summary>
        /// Offset of the requested time from the earliest start time; the still frame is rendered
        /// at this time against the shifted copies.
        /// </summary>
        double m_fDeltaTime;
        /// <summary>
        /// Pixel size of the last rendered picture; it stays 0x0 until a picture exists, and
        /// UpdateOverlaySizes does nothing while it is zero.
        /// </summary>
        Size m_ActualVideoImageSize;
        // these fields shall be used to select an item after recreating the editor because the modified item goes out of memory
        long m_nLastItemAtEditorMode;
        /// <summary>
        /// UniqueId of the item to reselect after the next ShowImageAtTime; 0 means no reselection.
        /// </summary>
        long m_nItemPreselectionId;
        /// <summary>
        /// Debounce timer for resizing; each SizeChanged restarts it, so the overlays are
        /// recalculated once the size has been stable for 200 ms.
        /// </summary>
        DispatcherTimer m_Timer;
        /// <summary>
        /// Kept so that a later Loaded can rebuild the native host with the same URIs after
        /// Unloaded disposed it.
        /// </summary>
        Peru.Uri m_SkinPathUri;
        Peru.Uri m_EffectBaseUri;
        /// <summary>
        /// Polls every 250 ms whether playback has stopped; it is replaced on every play start and
        /// set to null by Stop.
        /// </summary>
        DispatcherTimer m_checkPlayEOFTimer = null;

        /// <summary>
        /// constructor
        /// </summary>
        public VideoPreviewEx()
        {
            this.InitializeComponent();
            this.m_nSelectedItem = -1;
            this.m_nLastSelectedItem = -1;
            this.m_ActualEditor = null;
            this.m_ActualVideoImageSize = new Size(0, 0);

            // Loaded and Unloaded pair up: Unloaded disposes the native host, and Loaded recreates
            // it once Init has stored the URIs.
            this.Loaded += new RoutedEventHandler(VideoPreviewEx_Loaded);
            this.Unloaded += VideoPreviewEx_Unloaded;
       
            this.m_Timer = new DispatcherTimer();
            this.m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this.m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        void VideoPreviewEx_Loaded(object sender, RoutedEventArgs e)
        {
            // m_SkinPathUri stays null until Init, so a Loaded event before Init does nothing.
            if (this.m_SkinPathUri != null)
            {
                this.initInternal(this.m_SkinPathUri, this.m_EffectBaseUri, this.m_ItemEditorParent);
            }
        }

        void VideoPreviewEx_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposing the host and clearing Content lets the type check in initInternal create a
            // fresh host on the next Loaded.
            if (VideoContainer != null)
            {
                if (VideoContainer.Content != null)
                {
                    var videoPreviewHwndhost = VideoContainer.Content as VideoPreviewHwndhost;
                    if (videoPreviewHwndhost != null)
                    {
                        videoPreviewHwndhost.DisposeInstance();
                        VideoContainer.Content = null;
                    }
                }
            }
        }

        /// <summary>
        /// The mouse and size handlers are subscribed here and not in initInternal, because
        /// initInternal runs again on every Loaded and would otherwise add duplicate subscriptions.
        /// </summary>
        public void Init(Peru.Uri SkinPathUri, Peru.Uri EffectBaseUri, Grid itemEditorParent)
        {
            this.initInternal(SkinPathUri, EffectBaseUri, itemEditorParent);

            this.PreviewMouseUp += new MouseButtonEventHandler(VideoPreviewEx_PreviewMouseUp);
            this.PreviewMouseMove += new MouseEventHandler(VideoPreviewEx_PreviewMouseMove);
            this.MouseLeave += new MouseEventHandler(VideoPreviewEx_MouseLeave);
            this.SizeChanged += VideoPreviewEx_SizeChanged;        
        }

        /// <summary>
        /// Resets the selection fields directly, so no OnItemEditorActivated event is raised and
        /// the editor panel is left as it is. It then makes sure a native host exists and shows the
        /// still-image grid.
        /// </summary>
        private void initInternal(Peru.Uri SkinPathUri, Peru.Uri EffectBaseUri, Grid itemEditorParent)
        {
            this.m_SkinPathUri = SkinPathUri;
            this.m_EffectBaseUri = EffectBaseUri;

            this.m_nSelectedItem = -1;
            this.m_nLastSelectedItem = -1;
            this.m_ActualEditor = null;
            this.m_ActualVideoImageSize = new Size(0, 0);

            // An existing host is reused; a new one is created only after Unloaded cleared Content
            // or on the first call.
            if (!(VideoContainer.Content is VideoPreviewHwndhost))
            {
                VideoContainer.Content = new VideoPreviewHwndhost(SkinPathUri, EffectBaseUri);
            }
            VideoContainer.Visibility = Visibility.Hidden;
            ImageContainerGrid.Visibility = Visibility.Visible;
            this.m_ItemEditorParent = itemEditorParent;
            this.m_nItemPreselectionId = 0;
            this.m_nLastItemAtEditorMode = 0;
        }

        /// <summary>
        /// Stopping and starting again resets the 200 ms countdown, so a burst of resize events
        /// leads to a single overlay update.
        /// </summary>
        void VideoPreviewEx_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so that it fires only once per debounced resize.
            m_Timer.Stop();
            this.UpdateOverlaySizes();
        }

        void VideoPreviewEx_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the cursor override set by PreviewMouseMove, which would otherwise apply to
            // the whole application after the mouse leaves.
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Stops the hit test at the topmost visual that belongs to an overlay and records that
        /// overlay's item index.
        /// </summary>
        private HitTestResultBehavior CollectItemsCallbackMove(HitTestResult result)
        {
            EditableOverlay item = this.GetOverlayItemFromVisualItem(result.VisualHit);

            if (item != null)
            {
                this.m_nSelectedItemMove = item.ItemId;
                return HitTestResultBehavior.Stop;
            }

            return HitTestResultBehavior.Continue;
        }

        void VideoPreviewEx_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Reset before the hit test so that a stale index doesn't keep the hand cursor when no
            // overlay is under the mouse.
            m_nSelectedItemMove = -1;

            Point pt = e.GetPosition((UIElement)sender);
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(CollectItemsCallbackMove), new PointHitTestParameters(pt));

            Mouse.OverrideCursor = m_nSelectedItemMove >= 0 ? Cursors.Hand : Cursors.Arrow;
        }

        /// <summary>
        /// Null when VideoContainer holds no native host, for example after Unloaded, so every
        /// playback member checks for null first.
        /// </summary>
        private VideoPreview Preview 
        {
            get
            {
                var videoPreviewHwndhost = VideoContainer.Content as VideoPreviewHwndhost;
                if (videoPreviewHwndhost == null)
                {
                    return  null;
                }

                return  videoPreviewHwndhost.Preview;               
            }         

        }

        public double Volume
        {
            get 
            {
                return Preview.Volume;
            }
            set 
            {
                Preview.Volume = value;
            }
        }

        /// <summary>
        /// Switches between the native video host and the still-image grid; bClearEditor also
        /// closes the open editor through SetActualEditor.
        /// </summary>
        private void EnableViews(bool bShowVideo, bool bClearEditor)
        {
            VideoContainer.Visibility = bShowVideo ? Visibility.Visible : Visibility.Hidden;
            ImageContainerGrid.Visibility = bShowVideo ? Visibility.Hidden : Visibility.Visible;
            if (bClearEditor)
            {
                this.SetActualEditor(null);
            }
        }

        /// <summary>
        /// Closes any editor, shows the video host, positions the native window, starts playback of
        /// the items and then starts polling for the end of playback.
        /// </summary>
        public void PlayItemDatas(List<ItemData> items, double fTimeStamp)
        {
            EnableViews(true, true);

            if (Preview != null)
            {
                var videoPreviewHwndhost = VideoContainer.Content as VideoPreviewHwndhost;
                if (videoPreviewHwndhost != null)
                {
                    videoPreviewHwndhost.UpdateWindowPos();
                }

                Preview.PlayItemDatas(items.ToArray());

                // Timestamps of zero or below start playback from the beginning without a skip.
                if (fTimeStamp > 0)
                {
                    Preview.SkipToTime(fTimeStamp);
                }

                createEOFTimer();

            }
        }

        /// <summary>
        /// The previous timer is stopped before it is replaced, so only one poll is running at a
        /// time.
        /// </summary>
        private void createEOFTimer()
        {
            if (this.m_checkPlayEOFTimer != null)
            {
                this.m_checkPlayEOFTimer.Stop();
            }

            this.m_checkPlayEOFTimer = new DispatcherTimer();
            this.m_checkPlayEOFTimer.Interval = TimeSpan.FromMilliseconds(250);
            this.m_checkPlayEOFTimer.Tick += new EventHandler(m_checkPlayEOFTimer_Tick);
            this.m_checkPlayEOFTimer.Start();
        }

        /// <summary>
        /// Once the native preview reports Stopped, Stop switches back to the still view, removes
        /// this timer and raises OnPlayerStopped.
        /// </summary>
        void m_checkPlayEOFTimer_Tick(object sender, EventArgs e)
        {
            if (this.Preview != null && this.Preview.QueryBoolAttribute(MovieStudio.Interop.VideoPreview.VideoPreview.Attribute.Stopped))
            {
                this.Stop();
            }
        }

        private void removeEOFTimer()
        {
            if (this.m_checkPlayEOFTimer != null)
            {
                this.m_checkPlayEOFTimer.Stop();
            }
            this.m_checkPlayEOFTimer = null;
        }

        /// <summary>
        /// Returns to the still image without closing the editor, because EnableViews is called
        /// with bClearEditor false.
        /// </summary>
        public void Stop()
        {
            this.EnableViews(false, false);
            if (this.Preview != null)
            {
                this.Preview.Stop();
            }

            this.removeEOFTimer();

            // Raised even when no native preview exists.
            if (OnPlayerStopped != null)
                OnPlayerStopped();
        }

        public void Pause()
        {
            if (this.Preview != null)
                this.Preview.Pause();
        }

        /// <summary>
        /// Returns false when there is no native preview, so false doesn't imply that playback is
        /// running; the same holds for IsPaused and IsPlaying.
        /// </summary>
        public bool IsStopped
        {
            get 
            {
                if (Preview == null) return false;
                return Preview.QueryBoolAttribute(MovieStudio.Interop.VideoPreview.VideoPreview.Attribute.Stopped); 
            }
        }

        public bool IsPaused
        {
            get
            {
                if (Preview == null) return false;
                return Preview.QueryBoolAttribute(MovieStudio.Interop.VideoPreview.VideoPreview.Attribute.Paused);
            }
        }

        public bool IsPlaying
        {
            get
            {
                if (Preview == null) return false;
                return Preview.QueryBoolAttribute(MovieStudio.Interop.VideoPreview.VideoPreview.Attribute.Playing);
            }
        }

        /// <summary>
        /// Starts polling only when a native preview exists, but the views switch to video and the
        /// editor closes in every case.
        /// </summary>
        public void Play()
        {
            if (this.Preview != null)
            {
                this.Preview.Play();
                this.createEOFTimer();
            }
            
            this.EnableViews(true, true);
        }

        public void SkipToTime(double fTimeStamp)
        {
            if (this.Preview != null)            
                this.Preview.SkipToTime(fTimeStamp);
        }

        /// <summary>
        /// Returns 0 when no native preview exists.
        /// </summary>
        public double GetPlayTime()
        {
            if (this.Preview != null)
            {                
                return this.Preview.QueryDoubleAttribute(MovieStudio.Interop.VideoPreview.VideoPreview.Attribute.GetTimeResult);
            }
            return 0;
        }

        /// <summary>
        /// Resizes m_aOverlays to the number of text theme items by removing or adding overlays at
        /// the end. New overlays get only alignment, opacity and a cleared selection; their ItemId,
        /// size and position are set later by UpdateOverlaySizes.
        /// </summary>
        private void UpdateOverlayCount()
        {
            int nOverlayCount = 0;
            for (int i = 0; i < this.m_ClonedItems.Count; i++)
                if (utils.IsThemeItemWithText(this.m_ClonedItems[i]))
                    nOverlayCount++;

            while (this.m_aOverlays.Count > nOverlayCount)
            {
                this.ImageContainerGrid.Children.Remove(this.m_aOverlays[this.m_aOverlays.Count - 1]);
                this.m_aOverlays.RemoveAt(this.m_aOverlays.Count - 1);
            }
            while (this.m_aOverlays.Count < nOverlayCount)
            {                
                EditableOverlay oOverlay = new EditableOverlay();
                // Top-left alignment makes the RenderTransform from UpdateOverlaySizes an absolute
                // offset from the grid corner.
                oOverlay.HorizontalAlignment = HorizontalAlignment.Left;
                oOverlay.VerticalAlignment = VerticalAlignment.Top;
                oOverlay.Selected = false;
                oOverlay.Opacity = 0.3;
                this.m_aOverlays.Add(oOverlay);
                this.ImageContainerGrid.Children.Add(oOverlay);
            }
        }

        /// <summary>
        /// Maps each text bounding box from picture pixels to control coordinates, letterboxing the
        /// picture inside the control while keeping its aspect ratio.
        /// </summary>
        private void UpdateOverlaySizes()
        {
            if (this.m_ActualVideoImageSize.Width <= 0 || this.m_ActualVideoImageSize.Height <= 0)
            {
                return;
            }           
            int nOverlayIndex = 0;
            for (int i = 0; i < this.m_ClonedItems.Count; i++)
            {
                if (utils.IsThemeItemWithText(this.m_ClonedItems[i]))
                {
                    ReferenceItemData referenceItem = this.m_ClonedItems[i] as ReferenceItemData;
                    // For the selected item with an open editor, the box is computed from the
                    // editor's modified data, so the overlay follows unsaved edits.
                    if (this.m_ActualEditor != null && m_nSelectedItem >= 0 && i == m_nSelectedItem )
                    {
                        referenceItem = this.m_ActualEditor.getModifiedItemData() as ReferenceItemData;
                    }
                    MovieStudioRect rect = Utils.GetTextBoundingBox((int)this.m_ActualVideoImageSize.Width, (int)this.m_ActualVideoImageSize.Height, referenceItem);

                    double fXOffset = 0.0;
                    double fYOffset = 0.0;
                    double fActualVideoImageRatio = this.m_ActualVideoImageSize.Width / this.m_ActualVideoImageSize.Height;

                    double fVideoImageContainerRatio = this.ActualWidth / this.ActualHeight;
                    double fFactor = 1.0;

                    // Example: a 640x360 picture (ratio 1.78) in an 800x600 control (ratio 1.33)
                    // takes the else branch: new height 800/1.78=450, fYOffset=(600-450)/2=75,
                    // fFactor=800/640=1.25, so a box at x=100, y=40 is moved to (125, 125). In a
                    // 1000x400 control the picture is narrower: new width about 711, fXOffset
                    // about 144 and fFactor 400/360.
                    if (fActualVideoImageRatio < fVideoImageContainerRatio)
                    {
                        double fNewWidth = this.ActualHeight * fActualVideoImageRatio;
                        fXOffset = (this.ActualWidth - fNewWidth) / 2.0;
                        fFactor = this.ActualHeight / this.m_ActualVideoImageSize.Height;                        
                    }
                    else
                    {
                        double fNewHeight = this.ActualWidth / fActualVideoImageRatio;
                        fYOffset = (this.ActualHeight - fNewHeight) / 2.0;
                        fFactor = this.ActualWidth / this.m_ActualVideoImageSize.Width;
                    }
                    // Requires at least as many overlays as text items, so UpdateOverlayCount must
                    // run after m_ClonedItems changes; the index written here is what
                    // CollectItemsCallback copies into m_nSelectedItem.
                    this.m_aOverlays[nOverlayIndex].ItemId = i;
                    this.m_aOverlays[nOverlayIndex].Width = rect.w * fFactor;
                    this.m_aOverlays[nOverlayIndex].Height = rect.h * fFactor;                    
                    this.m_aOverlays[nOverlayIndex].RenderTransform = new TranslateTransform(rect.x * fFactor + fXOffset, rect.y * fFactor + fYOffset);
                    nOverlayIndex++;
                }
            }
        }

        /// <summary>
        /// helper function to get EditableOverlay from visual hit item
        /// </summary>
        protected EditableOverlay GetOverlayItemFromVisualItem(object o)
        {
            // Walks up the visual parents from the hit visual until it finds an overlay, runs out
            // of UIElement parents or reaches this control, and returns null in the last two
            // cases.
            EditableOverlay item = null;
            UIElement uiItem = o as UIElement;
            while ((item == null) && (uiItem != null) && (uiItem != this))
            {
                if (uiItem is EditableOverlay)
                {
                    item = (EditableOverlay)uiItem;
                }
                else
                {
                    uiItem = VisualTreeHelper.GetParent(uiItem) as UIElement;
                }
            }
            return item;
        }

        /// <summary>
        /// Same as CollectItemsCallbackMove, but writes the index of the clicked overlay into
        /// m_nSelectedItem for PreviewMouseUp.
        /// </summary>
        private HitTestResultBehavior CollectItemsCallback(HitTestResult result)
        {
            EditableOverlay item = this.GetOverlayItemFromVisualItem(result.VisualHit);

            if (item != null)
            {
                this.m_nSelectedItem = item.ItemId;
                return HitTestResultBehavior.Stop;
            }

            return HitTestResultBehavior.Continue; 
        }


        /// <summary>
        /// Listeners are notified only when requested and when an item is given; the preview is
        /// rendered again in every case.
        /// </summary>
        private void HandleUpdateItem(ItemData item, bool bNotifierListeners)
        {
            if (bNotifierListeners && this.OnItemChanged != null && item != null)
            {
                this.OnItemChanged(item);
            }
            UpdatePreview();
        }

        /// <summary>
        /// Renders again while an editor is open, without notifying listeners; UpdatePreview takes
        /// the edited item from the editor's modified data.
        /// </summary>
        public void ItemChanged()
        {
            if (this.m_ActualEditor != null)
            {
                this.HandleUpdateItem(null, false);
            }
        }

        /// <summary>
        /// On OK, the editor's modified data replaces the stored copy: in vem_Normal only when
        /// Compare reports a difference, in vem_VideoEffect always. In both cases listeners are
        /// notified. Cancel only renders again. Afterwards the editor is closed, the selection and
        /// the mode are reset, and the preview is rendered once more.
        /// </summary>
        public void EndEdit(bool bEditOk)
        {
            if (bEditOk == true)
            {
                if (this.m_Mode == VideoEditorMode.vem_Normal)
                {
                    ItemData newClonedItem = this.m_ActualEditor.getModifiedItemData();

                    // The modified item is found again by UniqueId; an item no longer in the list
                    // is skipped without a notification.
                    int i = utils.IsItemInList(newClonedItem.UniqueId, this.m_ClonedItems);

                    if (i >= 0)
                    {
                        ItemData item = this.m_ClonedItems[i];
                        // A Compare result of 0 means no change, so an unchanged item isn't
                        // replaced and no OnItemChanged is raised.
                        int ret = newClonedItem.Compare(item);
                        if (ret != 0)
                        {
                            this.m_ClonedItems[this.m_nSelectedItem] = newClonedItem;
                            this.HandleUpdateItem(newClonedItem, true);
                        }
                    }
                }
                else
                {
                    if (this.m_ActualEditor != null)
                    {
                        // In vem_VideoEffect the item is found through the editor and written back
                        // without a Compare check.
                        ItemData newClonedItem = this.m_ActualEditor.getModifiedItemData();
                        int i = utils.IsItemInList(newClonedItem.UniqueId, this.m_ClonedItems);
                        this.m_ClonedItems[i] = newClonedItem;
                        this.HandleUpdateItem(this.m_ClonedItems[i], true);
                    }
                }
            }
            else
            {
                if (this.m_ActualEditor != null)
                {
                    int i = utils.IsItemInList(this.m_ActualEditor.getItemId(), this.m_ClonedItems);

                    this.HandleUpdateItem(null, false);
                }
            }
            // ClearEditItemHandlers also sets the mode back to vem_Normal, so the UpdatePreview
            // that follows renders only the stored copies.
            this.ClearEditItemHandlers();
            this.UpdatePreview();
        }

        /// <summary>
        /// Without an editor parent nothing is reset, not even the selection or the mode.
        /// </summary>
        private void ClearEditItemHandlers()
        {
            if (this.m_ItemEditorParent == null)
            {
                return;
            }

            this.SetActualEditor(null);
            this.m_nSelectedItem = -1;
            this.m_nLastSelectedItem = -1;
            // -1 differs from the 0 used for "no item", so after this reset IsSameEditorMode and
            // SetEditorMode never treat a null item as the current state.
            this.m_nLastItemAtEditorMode = -1;
            this.m_Mode = VideoEditorMode.vem_Normal;

            this.UpdateOverlayCount();
            for (int i = 0; i < this.m_aOverlays.Count; i++)
            {
                this.m_aOverlays[i].Selected = false;
            }
        }

        /// <summary>
        /// Returns true when the caller may go on and false when the user chose Cancel. The
        /// modified data is compared with the stored copy, and the user is asked only when they
        /// differ.
        /// </summary>
        private bool HandleAskUserForSaveOrCancel()
        {
            // Without an open editor there is nothing to save, even while a selection index
            // remains (playing closes the editor and keeps it).
            if (this.m_ActualEditor == null)
            {
                return true;
            }
            ItemData newItem = this.m_ActualEditor.getModifiedItemData();
            int nLastSelectedIndex = this.m_nLastSelectedItem;
            // No recorded index, as after SetEditorMode, which sets only m_nSelectedItem: the
            // edited item is then found by its UniqueId.
            if (nLastSelectedIndex < 0)
            {
                nLastSelectedIndex = utils.IsItemInList(newItem.UniqueId, this.m_ClonedItems);
            }

            // An item missing from the stored copies has nothing to compare against, so the caller
            // goes on.
            if (nLastSelectedIndex < 0)
            {
                return true;
            }

            ItemData compareItem = this.m_ClonedItems[nLastSelectedIndex];
            int ret = newItem.Compare(compareItem);
            if (ret != 0)
            {
                MessageBoxResult answer = MessageDialog.Show(
                    Lang._("Moviestudio.Item.Changes.Text", "You have made changes to the current selected item. Would you like to apply them?"),
                    Lang._("Moviestudio.Item.Changes.Title", "Save changes?"), MessageBoxButton.YesNoCancel);

                if (answer == MessageBoxResult.Yes)
                {
                    // Yes stores the modified data and notifies listeners with it.
                    this.m_ClonedItems[nLastSelectedIndex] = newItem;
                    this.HandleUpdateItem(this.m_ClonedItems[nLastSelectedIndex], true);
                    return true;
                }
                else if (answer == MessageBoxResult.No)
                {
                    // No discards the edits and notifies listeners with the unchanged stored item,
                    // but only when the index came from m_nLastSelectedItem and not from the
                    // UniqueId lookup.
                    if (this.m_nLastSelectedItem >= 0)
                    {
                        this.HandleUpdateItem(this.m_ClonedItems[nLastSelectedIndex], true);
                    }
                    return true;
                }
                else
                {
                    // Cancel returns false, and callers then keep the current editor and
                    // selection.
                    return false;
                }
            }
            return true;
        }

        void VideoPreviewEx_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Reset before the hit test, so a click outside every overlay leaves -1 and closes the
            // editor further down.
            this.m_nSelectedItem = -1;
            Point pt = e.GetPosition((UIElement)sender);
            VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(this.CollectItemsCallback), new PointHitTestParameters(pt));

            // sanity check...
            if (this.m_Mode != VideoEditorMode.vem_Normal)
            {
                // A click in vem_VideoEffect ends that editor after the save prompt and returns to
                // vem_Normal; choosing Cancel aborts the whole click.
                if (this.m_ActualEditor != null)
                {
                    if (!this.HandleAskUserForSaveOrCancel()) return;
                    // remove actual editor...
                    this.SetActualEditor(null);
                    this.m_Mode = VideoEditorMode.vem_Normal;
                    // ... remove selection
                    for (int i = 0; i < this.m_aOverlays.Count; i++)
                    {
                        this.m_aOverlays[i].Selected = false;
                    }
                }
            }            

            // When the click moves the selection away from an item with an open editor, the user
            // is asked first; Cancel restores the previous index and leaves the editor and the
            // highlight unchanged.
            if (this.m_nSelectedItem != this.m_nLastSelectedItem)
            {
                if (this.m_nLastSelectedItem >= 0)
                {
                    bool bStoreChanges = this.HandleAskUserForSaveOrCancel();
                    if (bStoreChanges == false)
                    {
                        this.m_nSelectedItem = this.m_nLastSelectedItem;
                        return;
                    }
                }
            }

            object selectedItemHelper = null;

            if (this.m_nSelectedItem >= 0)
            {
                // m_nSelectedItem is an index into m_ClonedItems; the overlay showing that item
                // holds the same index in its ItemId.
                selectedItemHelper = this.m_aOverlays.Find(overlay => overlay.ItemId == this.m_nSelectedItem);
            }

            // Exactly the overlay for the selected index is highlighted, and none when the index
            // is -1.
            for (int i = 0; i < this.m_aOverlays.Count; i++)
            {
                this.m_aOverlays[i].Selected = this.m_aOverlays[i] == selectedItemHelper ? true : false;
            }


            // A new editor is built only when the selection actually changes or no editor is open
            // (playing closes it), so clicking the same overlay again keeps its unsaved edits.
            if (this.m_nSelectedItem >= 0)
            {
                if (this.m_nLastSelectedItem != this.m_nSelectedItem || this.m_ActualEditor == null)
                {
                    // The editor starts from the stored copy in m_ClonedItems and gets this
                    // control as its listener.
                    this.SetActualEditor(ItemEditorfactory.CreateItemEditor(this.m_Mode, this.m_ClonedItems[this.m_nSelectedItem], this));                    
                    this.m_nLastSelectedItem = this.m_nSelectedItem;
                }
            }
            else
            {
                // A click on empty space closes the editor and records -1 as the last selection.
                this.SetActualEditor(null);
                this.m_nLastSelectedItem = this.m_nSelectedItem;
            }
            this.UpdatePreview();
        }

        /// <summary>
        /// Example: items starting at 10 and 14 with fTime 12.5 become copies starting at 0 and 4,
        /// and m_fDeltaTime is 2.5. An empty list leaves no copies and a delta of 0.
        /// </summary>
        private void HandleCloneItems(double fTime, List<ItemData> items)
        {
            this.m_ClonedItems.Clear();
            this.m_fDeltaTime = 0.0;
            if (items.Count <= 0)
            {
                return;
            }
            double fTimeMin = items[0].StartTime;
            for (int i = 0; i < items.Count; i++)
            {
                if (fTimeMin > items[i].StartTime)
                    fTimeMin = items[i].StartTime;
                this.m_ClonedItems.Add(items[i].Clone(false));
            }
            for (int i = 0; i < this.m_ClonedItems.Count; i++)
            {
                this.m_ClonedItems[i].StartTime = this.m_ClonedItems[i].StartTime - fTimeMin;
            }
            this.m_fDeltaTime = fTime - fTimeMin;
        }

        /// <summary>
        /// vem_VideoEffect needs an open editor. Without one, the parent grid is cleared directly,
        /// because SetActualEditor(null) would return early while the editor is already null. The
        /// stored copies are also dropped, so the next render shows no items.
        /// </summary>
        private void SecureCheckVideoMode()
        {
            // security...
            if (this.m_Mode == VideoEditorMode.vem_VideoEffect && this.m_ActualEditor == null)
            {
                log.Error("Video editor in wrong state");
                if (this.m_ItemEditorParent != null)
                {
                    this.m_ItemEditorParent.Children.Clear();
                }
                MainWindow.Instance.m_mainWindowUserControl.HideEditorPanel();
                this.m_nSelectedItem = -1;
                this.m_nLastSelectedItem = -1;
                this.m_nLastItemAtEditorMode = -1;
                this.m_Mode = VideoEditorMode.vem_Normal;
                this.m_ClonedItems.Clear();
                this.UpdateOverlayCount();
                for (int i = 0; i < this.m_aOverlays.Count; i++)
                {
                    this.m_aOverlays[i].Selected = false;
                }
            }
        }

        /// <summary>
        /// Builds the list to render, puts the editor's modified data at the edited index, renders
        /// the still picture at m_fDeltaTime, then stores the picture size and updates the
        /// overlays.
        /// </summary>
        private void UpdatePreview()
        {
            this.SecureCheckVideoMode();

            List<ItemData> itemData = new List<ItemData>();

            int nUpdatedItemData = this.m_nSelectedItem;
            if (this.m_Mode == VideoEditorMode.vem_VideoEffect)
            {
                // SecureCheckVideoMode has just ensured that an editor exists in vem_VideoEffect,
                // so m_ActualEditor isn't null here.
                nUpdatedItemData = utils.IsItemInList(this.m_ActualEditor.getItemId(), this.m_ClonedItems);                
            }

            for (int i = 0; i < this.m_ClonedItems.Count; i++)
            {
                if (nUpdatedItemData == i && this.m_ActualEditor != null)
                {
                    itemData.Add(this.m_ActualEditor.getModifiedItemData());
                }
                else
                {
                    // The other items are passed as fresh copies rather than the stored instances.
                    itemData.Add(this.m_ClonedItems[i].Clone(false));
                }
            }
            double fWidth = this.ActualWidth;
            // The height comes from the width and the project aspect, not from ActualHeight: 800
            // wide gives 450 for 16:9 and 600 for 4:3.
            double fHeight = fWidth;
            if (MainWindow.Instance.Settings.Is169)
            {
                fHeight *= 9.0 / 16.0;
            }
            else
            {
                fHeight *= 3.0 / 4.0;
            }
            // The picture is disposed after its bitmap is created; a null picture clears the image
            // but keeps the previous m_ActualVideoImageSize, so the overlays keep their old
            // mapping.
            using (VideoPicture pic = StillPreview.CreatePicture(itemData.ToArray(), this.m_fDeltaTime, fWidth, fHeight))
            {
                if (pic != null)
                {
                    this.m_ActualVideoImageSize = new Size(pic.Width, pic.Height);
                    BitmapSource img = pic.CreateBitmapSource();
                    this.ImageContainer.Source = img;
                }
                else
                {
                    this.ImageContainer.Source = null;
                }
            }
            
            this.UpdateOverlaySizes();

            // Runs a full garbage collection and waits for finalizers after every render, which
            // blocks the UI thread until they are done.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// needed for saving the current selected item. must be called prior to recreateEditor and passed to before ItemChanged
        /// </summary>
        public void PrepareItemReselection()
        {
            // Stores a UniqueId rather than an index, because ShowImageAtTime rebuilds
            // m_ClonedItems and indices may shift.
            this.m_nItemPreselectionId = 0;
            if (this.m_Mode == VideoEditorMode.vem_Normal)
            {
                if (this.m_nSelectedItem >= 0)
                {
                    this.m_nItemPreselectionId = this.m_ClonedItems[this.m_nSelectedItem].UniqueId;
                }
            } else
                if (this.m_Mode == VideoEditorMode.vem_VideoEffect && m_ActualEditor != null)
            {
                    this.m_nItemPreselectionId = this.m_ActualEditor.getItemId();                
            }
        }

        public bool CheckItemSaved()
        {
            // Lets callers run the save prompt before they change the context; false means the
            // user cancelled.
            return this.HandleAskUserForSaveOrCancel();
        }

        public void ShowImageAtTime(double fTime, List<ItemData> items, bool bForceItemReselection)
        {
            // In vem_Normal without a pending reselection, the editor is closed and everything is
            // rebuilt; with one, the items are rebuilt and the stored UniqueId is mapped to its
            // new index while the editor stays open.
            if (this.m_Mode == VideoEditorMode.vem_Normal)
            {
                // security check, if items did not change, store for reselection of the previous item
                if (this.m_nItemPreselectionId == 0)
                {
                    this.m_nSelectedItem = -1;

                    this.ClearEditItemHandlers();

                    this.HandleCloneItems(fTime, items);
                    this.EnableViews(false, true);
                    this.UpdateOverlayCount();
                    this.UpdatePreview();
                }
                else
                {
                    this.HandleCloneItems(fTime, items);
                    // Yields -1 when the item is no longer in the new list; the reselection id is
                    // consumed in either case.
                    this.m_nSelectedItem = utils.IsItemInList(this.m_nItemPreselectionId, this.m_ClonedItems);
                    this.m_nItemPreselectionId = 0;
                    this.EnableViews(false, false);
                    this.UpdateOverlayCount();
                    this.UpdatePreview();

                }
            }
            else
            {
                if (this.m_Mode == VideoEditorMode.vem_VideoEffect)
                {
                    // In vem_VideoEffect the items are rebuilt while the editor stays open, and
                    // UpdatePreview finds the edited item through the editor's item id.
                    this.m_nItemPreselectionId = 0;
                    this.HandleCloneItems(fTime, items);
                    this.EnableViews(false, false);
                    this.UpdateOverlayCount();
                    this.UpdatePreview();
                }
            }
        }

        public bool IsSameEditorMode(VideoEditorMode Mode, ItemData SelectedItem)
        {
            // Equal only when the mode matches and either the given item's UniqueId equals the
            // recorded one or no item is given and the recorded id is 0.
            if (Mode != this.m_Mode ||
                (SelectedItem != null && SelectedItem.UniqueId != this.m_nLastItemAtEditorMode) ||
                (SelectedItem == null && this.m_nLastItemAtEditorMode != 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passing the current editor again does nothing, so OnItemEditorActivated fires only on
        /// real changes. The new editor replaces every child of the parent grid and is initialised
        /// after it was added. Without a parent the editor is only stored, while clearing it always
        /// hides the panel.
        /// </summary>
        private void SetActualEditor(ItemEditControl editor)
        {
            if (this.m_ActualEditor == editor)
            {
                return;
            }
            this.m_ActualEditor = editor;

            if (this.OnItemEditorActivated != null)
            {
                this.OnItemEditorActivated(editor == null ? false : true);
            }

            if (this.m_ItemEditorParent != null)
            {
                this.m_ItemEditorParent.Children.Clear();
            }
            if (this.m_ActualEditor != null)
            {
                if (this.m_ItemEditorParent != null)
                {
                    this.m_ItemEditorParent.Children.Add(this.m_ActualEditor);
                    this.m_ActualEditor.Init();
                    MainWindow.Instance.m_mainWindowUserControl.ShowEditorPanel();
                }
            }
            else
            {
                MainWindow.Instance.m_mainWindowUserControl.HideEditorPanel();
            }
        }

        public bool SetEditorMode(VideoEditorMode Mode, ItemData SelectedItem)
        {
            // Returns at once when the mode and the recorded item already match, so the open
            // editor and its unsaved edits are kept.
            if (this.m_Mode == Mode &&
                ((SelectedItem == null && this.m_nLastItemAtEditorMode == 0) ||
                (SelectedItem != null && SelectedItem.UniqueId == this.m_nLastItemAtEditorMode)))
            {
                return true;
            }

            if (this.m_ItemEditorParent != null)
            {
                // Closes the current editor and resets the mode, which is then overwritten with
                // Mode below; the factory gets the Mode argument directly.
                this.ClearEditItemHandlers();

                if (SelectedItem != null)
                {
                    int nItem = utils.IsItemInList(SelectedItem.UniqueId, this.m_ClonedItems);
                    // When the item isn't among the stored copies, no editor is opened, but the
                    // mode and the item id are still recorded.
                    if (nItem >= 0)
                    {
                        this.m_nSelectedItem = nItem;
                        this.SetActualEditor(ItemEditorfactory.CreateItemEditor(Mode, this.m_ClonedItems[nItem], this));
                    } 
                }
            }

            this.m_Mode = Mode;

            if (SelectedItem != null)
            {
                this.m_nLastItemAtEditorMode = SelectedItem.UniqueId;
            }
            else
            {
                this.m_nLastItemAtEditorMode = 0;
            }             
            return true;
        }

        /// <summary>
        /// Returns 0 when nothing is selected; in vem_VideoEffect the id comes from the open
        /// editor.
        /// </summary>
        public long GetSelectedItemId()
        {
            if (this.m_Mode == VideoEditorMode.vem_Normal)
            {
                if (this.m_nSelectedItem < 0 )
                {
                    return 0;                    
                }
                return this.m_ClonedItems[this.m_nSelectedItem].UniqueId;
            }
            else if (this.m_Mode == VideoEditorMode.vem_VideoEffect && this.m_ActualEditor != null)
            {
                return m_ActualEditor.getItemId();
            }
            return 0;
        }
    }
}
