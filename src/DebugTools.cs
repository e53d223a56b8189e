/*
 * Renders preview thumbnails for developer commands and writes them as PNG files.
 * HandleMainCommand runs one of two generators. One renders sample text in each overlay type's
 * font settings over a fixed background image. The other scans the theme folder and renders every
 * background and subtitle theme item. Each image is built from ItemData layers through
 * StillPreview.CreatePicture, turned into a BitmapSource and saved with utils.saveImageToFile, and
 * a render that returns no picture throws, ending the loop.
 */
using System;
 using MovieStudio.Classes;
using Peru;
using System.Windows.Media.Imaging;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.ThemeXml;
using System.Windows.Media;
using MovieStudio.Interop.StillPreview;
using Uri = Peru.Uri;

namespace MovieStudio
{
    class DebugTools
    {
        /// <summary>
        /// Image file used as the picture layer behind subtitle thumbnails.
        /// </summary>
        private static readonly string g_sPreviewBackgroundURI169 = "file:///C:/Development/own/trunk-cs/MovieStudio/MovieStudio/Resources/thumb_fx_preview_sea_169.png";
        /// <summary>
        /// Image file used as the picture layer behind text overlay thumbnails.
        /// </summary>
        private static readonly string g_sPreviewBackgroundURIText = "file:///C:/Development/own/trunk-cs/MovieStudio/MovieStudio/Resources/thumb_fx_preview_surfers_textbackground.png";

        internal static void HandleMainCommand(MainCommands command)
        {
            // Commands other than these two are ignored.
            switch (command)
            {
                case MainCommands.Debug_CreateThemeThumbnails:
                    createThemeThumbnails();
                    break;
                case MainCommands.Debug_CreateTextThumbnails:
                    createTextThumbnails();
                    break;
            }
        }

        private static void createTextThumbnails()
        {
            foreach (Classes.AccordionItems.OverlayPreviewItem.OverlayType a in Enum.GetValues(typeof(Classes.AccordionItems.OverlayPreviewItem.OverlayType)))
            {
                string name;
                double size;
                System.Windows.Media.Color color;
                // Font name, size and color for the overlay type come back through out parameters.
                Classes.utils.OverlayTypeToFontSettings(a, out name, out size, out color);

                PictureItemData bgData = new PictureItemData();
                bgData.StartTime = 0;
                bgData.Duration = 10;
                bgData.URI = new Peru.Uri(g_sPreviewBackgroundURIText);

                Interop.ItemData.TextItemData data = new TextItem("Lorem ipsum", 10).Data;
                data.FontColor = Classes.utils.SystemColorToMovieStudioColor(color);
                // The size is truncated to an int; for example, 18.7 becomes 18.
                data.FontSize = (int)size;
                data.FontFamily = name;

                MovieStudio.Interop.Video.VideoPicture picture = Interop.StillPreview.StillPreview.CreatePicture(new ItemData[] { bgData, data }, 5, 256, 256);
                try
                {
                    if (picture == null)
                    {
                        throw new Exception("could not create thumbnail for textitem");
                    }

                    // The name is textoverlayicon_ followed by the enum value's name, so a value X
                    // gives textoverlayicon_X.png.
                    string fileName = "textoverlayicon_" + a.ToString() + ".png";
                    Classes.utils.saveImageToFile(picture.CreateBitmapSource(), "c:\\temp\\" + fileName);
                }
                finally
                {
                    // The finally block disposes the picture even when saving throws.
                    if (picture != null)
                    {
                        picture.Dispose();
                    }
                }

            }
        }

        private static void createThemeThumbnails()
        {
            ThemeManager manager = new ThemeManager();
            manager.ScanPath(Interop.Moviestudio.Instance.ThemeBaseURI);

            foreach (Interop.ThemeXml.ThemeXml theme in manager)
            {
                // Ensures that only the first background item of each theme produces the theme.png
                // overview image.
                bool bThemeBackgroundAdded = false;
                foreach (Interop.ThemeXml.ThemeItem item in theme)
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                    if (!bThemeBackgroundAdded && item.ThemeType == MovieStudio.Interop.ThemeXml.ThemeItem.ThemeTypeEnum.BACKGROUND)
                    {
                        bThemeBackgroundAdded = true;
                        // The overview image is rendered without text, unlike the per-item image
                        // below.
                        BitmapSource source = createBitmapFromThemeBackground(item, false);
                        // theme.png goes into the parent folder of the item's Uri.
                        Uri thumbURI = new Uri(item.ThemeItemURI.ParentFolderURI, new Uri("theme.png"));
                        Classes.utils.saveImageToFile(source, Pathes.UriToNativePath(thumbURI));
                    }
                    BitmapSource img = null;
                    // Only background and subtitle items get images; for other types img stays
                    // null and nothing is saved.
                    switch (item.ThemeType)
                    {
                        case Interop.ThemeXml.ThemeItem.ThemeTypeEnum.BACKGROUND:
                            img = createBitmapFromThemeBackground(item, true);
                            break;
                        case Interop.ThemeXml.ThemeItem.ThemeTypeEnum.SUBTITLE:
                            img = createBitmapFromThemeSubtitle(item);
                            break;
                    }

                    if (img != null)
                    {
                        Classes.utils.saveImageToFile(img, getPathForThemeItem(item));
                    }
                }
            }
        }
        private static string getPathForThemeItem(Interop.ThemeXml.ThemeItem item)
        {
            Peru.Uri uri = item.ThemeItemURI;
            // The Uri fragment names the file, so a fragment F gives F.png in the item's parent
            // folder.
            string sBasename = uri.Fragment;
            Uri thumbURI = new Uri(uri.ParentFolderURI, new Uri(sBasename + ".png"));
            string sFilename = Pathes.UriToNativePath(thumbURI);
            return sFilename;
        }
        private static BitmapSource createBitmapFromThemeSubtitle(Interop.ThemeXml.ThemeItem item)
        {
            PictureItemData bgData = new PictureItemData();
            bgData.StartTime = 0;
            bgData.Duration = 10;
            bgData.URI = new Peru.Uri(g_sPreviewBackgroundURI169);

            ItemData[] datas = null;

            // A subtitle item with a text layer is rendered with sample text in that layer's font;
            // without one, the plain subtitle data is used.
            ThemeTextLayer textLayer = getTextLayerForItem(item);
            if (textLayer != null)
            {
                ThemeItemDataSubtitleWithText data = new ThemeItemDataSubtitleWithText();
                data.Text = "Lorem ipsum dolor sit amet";
                data.FontName = textLayer.FontName;
                data.FontSize = textLayer.FontSize;
                data.FontColor = textLayer.FontColor;
                data.URI = item.ThemeItemURI;
                data.StartTime = 0;
                data.Duration = 10;
                datas = new ItemData[2] { bgData, data };
            }
            else
            {
                ThemeItemDataSubtitle data = new ThemeItemDataSubtitle();
                data.URI = item.ThemeItemURI;
                data.StartTime = 0;
                data.Duration = 10;
                datas = new ItemData[2] { bgData, data };
            }

            Interop.Video.VideoPicture picture = Interop.StillPreview.StillPreview.CreatePicture(datas, 5, 256, 144);
            if (picture == null)
            {
                throw new Exception("could not create thumbnail for theme");
            }

            BitmapSource bitmap = picture.CreateBitmapSource();
            picture.Dispose();

            return bitmap;

        }

        private static BitmapSource createBitmapFromThemeBackground(Interop.ThemeXml.ThemeItem item, bool bWithText)
        {
            ThemeItemDataBackgroundWithText data = new ThemeItemDataBackgroundWithText();
            // True renders several lines of sample text; false renders the background with empty
            // text.
            if (bWithText)
            {
                data.Text = "Lorem ipsum dolor sit amet,\n consetetur sadipscing elitr,\n sed diam nonumy eirmod tempor invidunt\n ut labore et dolore magna\n aliquyam erat, sed diam voluptua.\nLorem ipsum dolor sit amet,\n consetetur sadipscing elitr,\n sed diam nonumy eirmod tempor invidunt\n ut labore et dolore magna\n aliquyam erat, sed diam voluptua.";
            }
            else
            {
                data.Text = "";
            }

            // Requires a text layer: a null result here throws a NullReferenceException on the
            // next line.
            ThemeTextLayer layer = getTextLayerForItem(item);
            data.FontName = layer.FontName;
            data.FontSize = layer.FontSize;
            data.FontColor = layer.FontColor;
            data.URI = item.ThemeItemURI;
            data.StartTime = 0;
            data.Duration = 10;

            Interop.Video.VideoPicture picture = Interop.StillPreview.StillPreview.CreatePicture(new ItemData[]{ data }, 5, 256, 144);
            if (picture == null)
            {
                throw new Exception("could not create thumbnail for theme");
            }

            BitmapSource bitmap = picture.CreateBitmapSource();
            picture.Dispose();

            return bitmap;
        }

        private static ThemeTextLayer getTextLayerForItem(ThemeItem item)
        {
            // Returns the first text layer in the item's layer order, or null when there is none.
            foreach (ThemeLayer layer in item)
            {
                if (layer is ThemeTextLayer)
                {
                    return (ThemeTextLayer)layer;
                }
            }
            return null;
        }
    }
}
