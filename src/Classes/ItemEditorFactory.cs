/*
 * Picks the editor control for an item from its runtime type and the video editor's mode. Text,
 * subtitle-with-text and background-with-text items get a TextItemEditControl only in vem_Normal.
 * Video items get a VideoEffectsControl only in vem_VideoEffect. Any other combination returns
 * null, which callers must handle. The checks run in order, so the first matching type wins.
 */
using MovieStudio.Controls;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Classes
{
	/// <summary>
	/// Factory, um die richtigen Item-Editoren zu erstellen
	/// </summary>
	public class ItemEditorfactory
	{
		public static ItemEditControl CreateItemEditor(VideoPreviewEx.VideoEditorMode Mode, ItemData item, ItemEditControlListener listener)
		{
			TextItemData textItemData = item as TextItemData;
			if (textItemData != null && Mode == VideoPreviewEx.VideoEditorMode.vem_Normal)
			{
				return new TextItemEditControl(item, listener);
			}

			ThemeItemDataSubtitleWithText subtitleItemData = item as ThemeItemDataSubtitleWithText;
			if (subtitleItemData != null && Mode == VideoPreviewEx.VideoEditorMode.vem_Normal)
			{
				return new TextItemEditControl(subtitleItemData, listener);
			}

			ThemeItemDataBackgroundWithText backgroundItemData = item as ThemeItemDataBackgroundWithText;
			if (backgroundItemData !=null && Mode == VideoPreviewEx.VideoEditorMode.vem_Normal)
			{
				return new TextItemEditControl(backgroundItemData, listener);
			}

			VideoItemData videoItemData = item as VideoItemData;
			if (videoItemData != null && Mode == VideoPreviewEx.VideoEditorMode.vem_VideoEffect)
			{
				return new VideoEffectsControl(item,listener,MainWindow.Instance.GetEffectsProvider());
			}

			return null;
		}
	}
}
