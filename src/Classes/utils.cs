/*
 * Static helpers shared across the application that touch video items, images, colours, WPF visual
 * trees and user-facing text. They derive common output settings from a set of clips, load, cache,
 * rescale and save bitmaps, convert between colours with 0..1 double channels and byte channels,
 * and map enum values to localized labels through Lang._, which takes a key and a fallback text.
 * Other helpers walk WPF visual trees, read routed-event handlers by reflection, build file-dialog
 * filter strings, filter key presses for numeric text boxes, and split one video into timeline
 * items around cut ranges. The only shared state is the image cache, which is guarded by a lock;
 * every member except EqualizerPresetToString is static, so that one needs an instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Ash_Lang2.Interop;
using FreeImageAPI;
using MovieStudio;
using MovieStudio.Classes.AccordionItems;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using MovieStudio.TimelinePanel;
using Peru;
using Uri = Peru.Uri;
using DataFormats = System.Windows.DataFormats;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using DragDrop = System.Windows.DragDrop;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using System.Drawing.Imaging;
using System.IO;
using Color = System.Drawing.Color;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using TextBox = System.Windows.Controls.TextBox;

namespace MovieStudio.Classes
{
    /// <summary>
    /// Stateless apart from the lock-guarded image cache, so most helpers can be called in any
    /// order from any caller.
    /// </summary>
    public class utils
    {
        /// <summary>
        /// Calculates the "optimal" settings (fps, video size, aspect ratio, pal/ntsc) over a list of video data items.
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static DisplaySettings GetOptimalSettings(VideoPreviewItem[] datas)
        {
            // Averages display aspect and frame-rate ratio over the non-null items and takes the
            // largest width and height seen. Each value is then snapped to the nearest of a small
            // set of candidates.
            double fAvgSampleAspect = 0;
            double fAvgFps = 0;
            int nCount = 0;
            int w = 0, h = 0;
            double fPixelAspectWidthFactor;
            // Width and height maxima are taken per dimension, so they may come from different
            // items. A 1920x800 clip and a 1440x1080 clip give 1920x1080.
            foreach (VideoPreviewItem data in datas)
            {
                // Null entries are skipped and not counted, so they do not pull the averages
                // toward zero.
                if (data == null)
                    continue;
                // This ratio times Width/Height on the next line reduces to
                // PixelAspectNum/PixelAspectDen, the picture's display aspect (16/9 for a 16:9
                // clip), so the average is over the display aspects. A zero Width, Height or
                // PixelAspectDen makes it infinite or NaN.
                fPixelAspectWidthFactor = (double)(data.PixelAspectNum*data.Height)/(double)(data.PixelAspectDen*data.Width);
                fAvgSampleAspect += (data.Width*fPixelAspectWidthFactor)/(data.Height);
                // Integer division is avoided by casting the numerator first. A FrameRateDen of
                // zero makes this term infinite, and that carries into the average.
                fAvgFps += (double) data.FrameRateNum/data.FrameRateDen;
                w = System.Math.Max(w, data.Width);
                h = System.Math.Max(h, data.Height);
                // Counts only the items that reached the sums; it is the divisor for both averages
                // below.
                nCount++;
            }

            // Reached for an empty array or one holding only nulls. The size limits are set to
            // int.MaxValue, so no clip size caps the output.
            if (nCount == 0)
                return new DisplaySettings
                           {
                               FrameRateNum = 1,
                               FrameRateDen = 25,
                               IsPal = true,
                               Is169 = true,
                               MaxVideoWidth = int.MaxValue,
                               MaxVideoHeight = int.MaxValue,
                           };

            // Safe to divide here because the branch above returned whenever nCount is zero.
            fAvgSampleAspect /= nCount;
            fAvgFps /= nCount;

            DisplaySettings d = new DisplaySettings();

            //shall be placed somewhere else
            int[] nFramerateNum = { 1001, 1001, 1 };
            // The two arrays are index-paired, so candidate i is
            // nFramerateNum[i]/nFramerateDen[i]. They must keep the same length and order, because
            // the chosen index is read from both.
            int[] nFramerateDen = { 24000, 30000, 25 };

            int j = 0;
            // Large starting value, so the first finite difference always replaces it. If fAvgFps
            // is NaN every comparison is false and j stays 0.
            double fMinAbsDif = 999999;
            for (int i = 0; i < nFramerateNum.Length; i++)
            {
                // The ratios are about 0.041708, 0.033367 and exactly 0.04. An average of 0.0405
                // is 0.0005 from 0.04 and 0.0012 from 0.0417, so index 2 is picked. Because the
                // test is a strict less-than, a tie keeps the earlier candidate.
                double fAbsDif = System.Math.Abs(fAvgFps - ((double)nFramerateNum[i]/(double)nFramerateDen[i]));
                if (fAbsDif < fMinAbsDif)
                {
                    fMinAbsDif = fAbsDif;
                    j = i;
                }
            }

            d.FrameRateNum = nFramerateNum[j];
            d.FrameRateDen = nFramerateDen[j];

            d.MaxVideoHeight = h;
            d.MaxVideoWidth = w;

            // 16/9 is about 1.778 and 4/3 about 1.333. An average aspect of 1.5 is 0.278 from 16/9
            // and 0.167 from 4/3, so the result is 4:3. Only values above about 1.556 count as
            // 16:9, and an exact tie counts as 4:3.
            d.Is169 =System.Math.Abs(fAvgSampleAspect - 16.0/9.0) < System.Math.Abs(fAvgSampleAspect - 4.0/3.0);
            // PAL is inferred solely from the chosen candidate. It is true only when index 2
            // (1/25) won the comparison above.
            d.IsPal = (d.FrameRateDen == 25);

            return d;
        }

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG. FileMode.Create replaces any existing file at
        /// that path, and the stream is closed by the using block even if Save throws.
        /// </summary>
        internal static void saveImageToFile(BitmapSource image, string sImagePath)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));

            using (FileStream f = new FileStream(sImagePath, FileMode.Create))
                encoder.Save(f);
        }


        /// <summary>
        /// Cache of decoded resource images keyed by the lower-cased resource name. It lives for
        /// the whole process and is also the lock object that serializes every lookup and load.
        /// </summary>
        private static Dictionary<string, BitmapImage> m_mapImageSources = new Dictionary<string, BitmapImage>();
        /// <summary>
        /// Loads all pack://application:,,,/MovieStudio2013/XXX images from resources
        /// </summary>
        /// <param name="sResourceName"></param>
        /// <returns></returns>
        public static BitmapImage getImageSourceFromResourceFile(string sResourceName, bool bCatchExceptions = false )
        {
            // The whole lookup-and-load runs under the lock, so two threads asking for the same
            // name cannot both insert it. A second Add for the same key would throw.
            lock (m_mapImageSources)
            {
                // Lower-casing makes "/Images/A.png" and "/images/a.png" share one cache entry.
                string sKey = sResourceName.ToLower();

                if (m_mapImageSources.ContainsKey(sKey))
                    return m_mapImageSources[sKey];
                
                try
                {
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    string sAssemblyName = Assembly.GetExecutingAssembly().FullName;
                    // The resource name is appended directly after ";component". It must therefore
                    // begin with "/", as in "/Images/x.png", or the pack URI is malformed.
                    img.UriSource = new System.Uri("pack://application:,,,/" + sAssemblyName + ";component" + sResourceName);
                    img.EndInit();
                    // Freezing makes the cached instance read-only and usable from other threads.
                    // That matters because the same object is handed to every caller.
                    if (img.CanFreeze) img.Freeze();

                    // The image is cached only after loading succeeds. A failing name is therefore
                    // retried on every call instead of being remembered.
                    m_mapImageSources.Add(sKey, img);
                    return img;
                }
                catch (Exception e)
                {
                    // With bCatchExceptions false the exception is rethrown to the caller;
                    // otherwise the caller gets null and must check for it.
                    if (!bCatchExceptions)
                        throw e;
                    return null;
                }
            }
        }

        /// <summary>
        /// Decodes the file with FreeImage, scales it to the timeline item height, and re-encodes
        /// it through an in-memory PNG into a frozen WPF BitmapImage.
        /// </summary>
        public static BitmapImage LoadImageWithFreeImage(Uri uri)
        {
          
                string s = Pathes.UriToNativePath(uri);

                using FreeImageBitmap db = new FreeImageBitmap(s);
                
                // Scale divisor that brings the height to GlobalDefines.timeline_imageitem_height.
                // For a target of 60, a 1920x1080 image gives rat 18 and is rescaled to 106x60,
                // because the width is truncated by the int cast.
                double rat = ((double) db.Height)/GlobalDefines.timeline_imageitem_height;

                db.Rescale(new System.Drawing.Size((int)(db.Width/rat),(int)(db.Height/rat)),FREE_IMAGE_FILTER.FILTER_BICUBIC);

                using System.Drawing.Bitmap b = db.ToBitmap();

                BitmapImage img = new BitmapImage();
                MemoryStream mem = new MemoryStream();
                // The System.Drawing bitmap is written as PNG into memory, because WPF cannot
                // consume the GDI+ bitmap directly.
                b.Save(mem, ImageFormat.Png);
                img.BeginInit();
                // The stream must be rewound after writing, or the decoder starts reading at its
                // end.
                mem.Seek(0, SeekOrigin.Begin);
                // OnLoad decodes every pixel during EndInit. That is what allows the stream to be
                // disposed on the next lines without breaking the image.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.StreamSource = mem;
                img.EndInit();
                img.StreamSource.Dispose();

                img.Freeze();

                    db.Dispose();
                mem.Dispose();

                if (img.CanFreeze) img.Freeze();

                return img;


        }

        /// <summary>
        /// Checks wether an item with itemId "nItemid" exists in the list "Items" of ItemData and returns its index (or -1 otherwise)
        /// </summary>
        /// <param name="nItemid"></param>
        /// <param name="Items"></param>
        /// <returns></returns>
        public static int IsItemInList(long nItemid, List<ItemData> Items)
        {
            // Linear scan that returns the index of the first item with a matching UniqueId.
            // Duplicates after it are never reached.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].UniqueId == nItemid)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Builds a file name that ends with the wanted extension and inserts " (n)" before it when
        /// nCounter is not zero. "video","mp4",0 gives "video.mp4"; "video.mp4",".mp4",2 gives
        /// "video (2).mp4"; "video","mp4",3 gives "video (3).mp4".
        /// </summary>
        public static string GetFilename(string sInputFilename, string sWantedExtension, int nCounter)
        {
            // Normalizes the extension so that "mp4" and ".mp4" behave the same in the EndsWith
            // checks below.
            if (!sWantedExtension.StartsWith("."))
                sWantedExtension = "." + sWantedExtension;

            // counter must be >0, and filename must not end with wanted filename!
            if (sInputFilename.EndsWith(sWantedExtension) && nCounter == 0)
                return sInputFilename;


            // EndsWith here is case-sensitive. "clip.MP4" does not match ".mp4" and falls through,
            // giving "clip.MP4 (1).mp4" for counter 1.
            if (sInputFilename.EndsWith(sWantedExtension))
            {
                string s = sInputFilename.Substring(0, sInputFilename.Length - sWantedExtension.Length);
                s = s + " (" + nCounter + ")" + sWantedExtension;
                return s;
            }

            if (nCounter == 0)
                return sInputFilename + sWantedExtension;

            return sInputFilename + " (" + nCounter + ")" + sWantedExtension;
            
        }

        /// <summary>
        /// Each 0..1 channel is scaled by 255 and truncated, not rounded, by the byte cast, so 0.5
        /// becomes 127 and 1.0 becomes 255.
        /// </summary>
        public static System.Windows.Media.Color MovieStudioColorToSystemMediaColor(MovieStudioColor col)
        {
            return System.Windows.Media.Color.FromArgb((byte) (col.a*255),(byte) (col.r*255),(byte) (col.g*255),(byte) (col.b*255));
        }

        /// <summary>
        /// Produces the same result as MovieStudioColorToSystemMediaColor, but sets the channels
        /// one by one on a default Color.
        /// </summary>
        public static System.Windows.Media.Color MovieStudioColorToWindowsMediaDrawingColor(MovieStudioColor col)
        {
            System.Windows.Media.Color c = new System.Windows.Media.Color();
            c.A = (byte) (col.a*255);
            c.R = (byte) (col.r*255);
            c.G = (byte) (col.g*255);
            c.B = (byte) (col.b*255);

            return c;
        }

        /// <summary>
        /// Same 0..1 to byte scaling as above, but it yields a System.Drawing colour for GDI+
        /// callers.
        /// </summary>
        public static System.Drawing.Color MovieStudioColorToSystemDrawingColor(MovieStudioColor col)
        {
            return Color.FromArgb((byte) (col.a*255), (byte) (col.r*255), (byte) (col.g*255),
                                  (byte) (col.b*255));
        }

        /// <summary>
        /// Inverse of the conversions above: each byte is divided by 255. Because those truncate,
        /// 0.5 becomes 127 and then 0.498 on the way back, so round trips can drift slightly
        /// downward.
        /// </summary>
        public static MovieStudioColor SystemColorToMovieStudioColor(System.Windows.Media.Color col)
        {
            MovieStudioColor ret;
            ret.a = ((double) col.A/255);
            ret.r = ((double) col.R/255);
            ret.g = ((double) col.G/255);
            ret.b = ((double) col.B/255);

            return ret;
        }

        public static bool IsVideoPictureOrThemeBackgroundItem(ItemData item)
        {
            // Uses is-checks, so subclasses of these three types also count.
            return item is VideoItemData || item is PictureItemData || item is ThemeItemDataBackground;
        }

        public static bool IsThemeItemWithText(ItemData item)
        {
            // True for subtitle or background theme items carrying text and for plain text items,
            // including their subclasses.
            return (item as ThemeItemDataSubtitleWithText) != null || (item as TextItemData) != null ||
                   (item as ThemeItemDataBackgroundWithText) != null;
        }

        public static bool IsReferenceItem(ItemData item)
        {
            // Items that implement IReferenceItemData are excluded when they are
            // ThemeItemDataBackground or derive from it.
            return item is IReferenceItemData && (item as ThemeItemDataBackground) == null;
        }

        public static bool IsTransitionItem(ItemData item)
        {
            return item as TransitionItemData != null;
        }

        public static void logItemdataSequence(List<ItemData> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
            }
        }

        /// <summary>
        /// Returns false for a null URI or a null scheme instead of throwing.
        /// </summary>
        public static bool uriHasScheme(Uri uri, string scheme)
        {
            if (uri == null)
                return false;

            string s = uri.Scheme;
            if (s == null)
                return false;

            // CompareTo is a case-sensitive comparison under the current culture, so "HTTP" does
            // not match "http". A null scheme argument makes the result nonzero, which gives
            // false.
            return s.CompareTo(scheme) == 0;
        }

        /// <summary>
        /// Builds Verdana text in the culture named by sLanguage and falls back to "en-us" when
        /// that name is null or unknown. It returns null if neither culture can be obtained, so
        /// callers must handle null.
        /// </summary>
        public static FormattedText createTextObject(string sText, string sLanguage, double nSize, Brush TextColor)
        {
            CultureInfo config = null;
            try
            {
                config = CultureInfo.GetCultureInfo(sLanguage);
            }
            catch (Exception e)
            {
                config = null;
            }

            try
            {
                if (config == null)
                    config = CultureInfo.GetCultureInfo("en-us");
            }
            catch (Exception e)
            {
                config = null;
            }

            if (config == null)
                return null;
                
            // nSize is treated as points and converted to WPF's 96-per-inch units. 12 gives
            // 12*96/72 = 16.
            return new FormattedText(sText, config, System.Windows.FlowDirection.LeftToRight,
                                     new Typeface("Verdana"), nSize * 96/72, TextColor);
        }

        /// <summary>
        /// Finds a specific parent of a dependencyobject
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="from"></param>
        /// <returns></returns>
        public static T FindParent<T>(DependencyObject from) where T : class
        {
            // Recursive walk up the visual tree that returns the nearest ancestor assignable to T,
            // never `from` itself. It returns null once the root is passed without a match.
            T found;
            found = null;
            DependencyObject parent = VisualTreeHelper.GetParent(from);
            if (parent is T)
                found = parent as T;
            else if (parent != null) found = FindParent<T>(parent);
            return found;
        }

        /// <summary>
        /// returns string format with "h:m:s,ms".
        /// </summary>
        /// <param name="fTime"></param>
        /// <returns></returns>
        public static string FormatTimeString(double fTime)
        {
            // Seconds are truncated and the fraction becomes milliseconds. 3725.5 gives
            // "01:02:05,500". The millisecond part is truncated too, so floating-point error can
            // drop one, as with 1.001 giving ",000".
            int nSeconds = (int) Math.Truncate(fTime);
            int nMilliseconds = (int) ((fTime - nSeconds)*1000.0);

            // Hours are not capped or wrapped: D2 is only a minimum width, so 360000 seconds
            // prints "100".
            string sTime = String.Format("{0:D2}", nSeconds/3600) + ":";
            nSeconds = nSeconds%3600;


            sTime = sTime + String.Format("{0:D2}", nSeconds/60) + ":";
            sTime = sTime + String.Format("{0:D2}", nSeconds%60) + ",";
            sTime += String.Format("{0:D3}", nMilliseconds);

            return sTime;
        }

        /// <summary>
        /// Maps the effect to a localized label. Any value not listed, including an explicit none,
        /// gets the "None" text.
        /// </summary>
        public static string SimpleShaderEffectToString(SimpleVideoEffect effect)
        {
            switch (effect)
            {
                case SimpleVideoEffect.GreyScale:
                    return Lang._("MovieStudio.utils.ShaderEffect.GreyScale","Greyscale");

                case SimpleVideoEffect.Sepia:
                    return Lang._("MovieStudio.utils.ShaderEffect.Sepia", "Sepia");

                case SimpleVideoEffect.Inverse:
                    return Lang._("MovieStudio.utils.ShaderEffect.Inverse", "Inverse");

                case SimpleVideoEffect.OldMovie:
                    return Lang._("MovieStudio.utils.ShaderEffect.Oldmovie", "Old movie");

                default:
                    return Lang._("MovieStudio.utils.ShaderEffect.None", "None");
            }
        }

        public static string TextEffectToString(TextItemData.FontEffect fontEffect)
        {
            switch (fontEffect)
            {
                case TextItemData.FontEffect.none:
                    return Lang._("MovieStudio.utils.FontEffect.None", "None");

                case TextItemData.FontEffect.fade:
                    return Lang._("MovieStudio.utils.FontEffect.FadeInOut", "Fade In/Out");
            }
            // Values with no case fall back to the enum's own name instead of a localized text.
            return fontEffect.ToString();
        }

        /// <summary>
        /// Converts an AudioEqualizerEffect.PresetEnum to a string representatio
        /// </summary>
        /// <param name="preset"></param>
        /// <returns></returns>
        public string EqualizerPresetToString(AudioEqualizerEffect.PresetEnum preset)
        {
            // Instance method, unlike the other helpers, so it needs a utils object. Values with
            // no case return the enum name.
            switch (preset)
            {
                case AudioEqualizerEffect.PresetEnum.none:
                    return Lang._("MovieStudio.utils.Equalizer.linear", "No effect");

                case AudioEqualizerEffect.PresetEnum.increasebass:
                    return Lang._("MovieStudio.utils.Equalizer.increasebass", "Increase bass");

                case AudioEqualizerEffect.PresetEnum.decreasebass:
                    return Lang._("MovieStudio.utils.Equalizer.decreasebass", "Decrease bass");

                case AudioEqualizerEffect.PresetEnum.increaseheights:
                    return Lang._("MovieStudio.utils.Equalizer.increaseheights", "Increase heights");

                case AudioEqualizerEffect.PresetEnum.decreaseheights:
                    return Lang._("MovieStudio.utils.Equalizer.decreaseheigths", "Decrease heights");

                case AudioEqualizerEffect.PresetEnum.loudness:
                    return Lang._("MovieStudio.utils.Equalizer.loudness", "Loudness");

                case AudioEqualizerEffect.PresetEnum.acousting:
                    return Lang._("MovieStudio.utils.Equalizer.acousting", "Acoustic");

                case AudioEqualizerEffect.PresetEnum.dance:
                    return Lang._("MovieStudio.utils.Equalizer.dance", "Dance");

                case AudioEqualizerEffect.PresetEnum.electronic:
                    return Lang._("MovieStudio.utils.Equalizer.electronic", "Electronic");

                case AudioEqualizerEffect.PresetEnum.singing:
                    return Lang._("MovieStudio.utils.Equalizer.singing", "Singing");

                case AudioEqualizerEffect.PresetEnum.hall:
                    return Lang._("MovieStudio.utils.Equalizer.hall", "Hall");

                case AudioEqualizerEffect.PresetEnum.hiphop:
                    return Lang._("MovieStudio.utils.Equalizer.hiphop", "HipHop");

                case AudioEqualizerEffect.PresetEnum.jazz:
                    return Lang._("MovieStudio.utils.Equalizer.jazz", "Jazz");

                case AudioEqualizerEffect.PresetEnum.classic:
                    return Lang._("MovieStudio.utils.Equalizer.classic", "Classic");

                case AudioEqualizerEffect.PresetEnum.latin:
                    return Lang._("MovieStudio.utils.Equalizer.latin", "Latin");

                case AudioEqualizerEffect.PresetEnum.pop:
                    return Lang._("MovieStudio.utils.Equalizer.pop", "Pop");

                case AudioEqualizerEffect.PresetEnum.rnb:
                    return Lang._("MovieStudio.utils.Equalizer.rnb", "R'n'B");

                case AudioEqualizerEffect.PresetEnum.rock:
                    return Lang._("MovieStudio.utils.Equalizer.rock", "Rock");

                case AudioEqualizerEffect.PresetEnum.voice:
                    return Lang._("MovieStudio.utils.Equalizer.voice", "Voice");
                
                default:
                    return preset.ToString();
            }
        }

        /// <summary>
        /// Returns an array of routed handlers attached to the given routed event of an uielement.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="routedEvent"></param>
        /// <returns></returns>
        public static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            // Reads UIElement's non-public EventHandlersStore property by reflection, because WPF
            // offers no public way to list attached routed handlers.
            PropertyInfo propertyInfo = typeof (UIElement).GetProperty("EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic);
            object eventHandlersStore = propertyInfo.GetValue(element, null);

            // The store is null when the element has never had any handler added; in that case
            // null is returned instead of an empty array.
            if (eventHandlersStore != null) {
            MethodInfo methodInfo = eventHandlersStore.GetType().GetMethod("GetRoutedEventHandlers",BindingFlags.Instance | BindingFlags.Public |BindingFlags.NonPublic);
            // The store's own GetRoutedEventHandlers is invoked by reflection with the routed
            // event as its single argument.
            RoutedEventHandlerInfo[] eventHandlersStoreList = (RoutedEventHandlerInfo[]) methodInfo.Invoke(eventHandlersStore, new object[] {routedEvent});
            return eventHandlersStoreList;
            }
            return null;
        }

        /// <summary>
        /// Removes all attached mouseup events
        /// </summary>
        /// <param name="el"></param>
        public static void CleanMouseButtonUpEvents(UserControl el)
        {
            // Detaches every MouseUp handler found by GetRoutedEventHandlers. The loop runs over
            // the returned array, so removing handlers while iterating does not disturb it.
            RoutedEventHandlerInfo[] e = GetRoutedEventHandlers(el, UIElement.MouseUpEvent);
            if (e != null)
            {
                foreach (RoutedEventHandlerInfo eh in e)
                    el.MouseUp -= (System.Windows.Input.MouseButtonEventHandler) eh.Handler;
            }
        }

        /// <summary>
        /// Returns the filter string for project files.
        /// </summary>
        /// <returns></returns>
        public static string GetFilterStringForProject()
        {
            // Fills %APPNAME% and %EXTENSION% into the localized pattern. Every occurrence is
            // replaced, so the extension appears in both the label and the pattern half of the
            // filter.
            return Lang._("MovieStudio.utils.ProjectFilter", "%APPNAME% project files (*%EXTENSION%)|*%EXTENSION%").Replace("%APPNAME%",
                                Codeman.ApplicationName).Replace("%EXTENSION%", GlobalDefines.MovieEditorProjectExtension);
        }

        /// <summary>
        /// Returns all supported file extensions depending on the given filetypes as filter string. For example if the
        /// parameter "filetypes" is given as (Filetypes.Music, Filetypes.Picture, Filetypes.Video) then the resulting
        /// string will start with "All supported files|*.mp3;*.ogg;*.wav;*.jpg...etc.", followed by one filter per extension.
        /// </summary>
        /// <param name="filetypes"></param>
        /// <returns></returns>
        public static string GetFilterStringForFileTypes(Filetypes[] filetypes)
        {
            // Builds a file-dialog filter: one combined "All supported files" entry first, then
            // one entry per extension. Extensions ".mp3" and ".jpg" give "All supported
            // files|*.mp3;*.jpg|mp3 file (*.mp3)|*.mp3|jpg file (*.jpg)|*.jpg".
            string sTranslateFile = Lang._("MovieStudio.utils.File", "file");

            StringBuilder b = new StringBuilder();

            // Extensions are not de-duplicated, so one listed under two file types appears twice
            // in both parts.
            List<string> allfiles = new List<string>();
            FileExtensions extensions;
            foreach (Filetypes filetype in filetypes)
            {
                extensions = Moviestudio.Instance.GetFileExtensions(filetype);
                foreach (string sExtension in extensions)
                {
                    allfiles.Add(sExtension);

                }
            }

            // With no extensions at all an empty string is returned.
            if (allfiles.Count > 0)
            {
                // First add all known files ....
                b.Append(Lang._("MovieStudio.utils.AllFiles", "All supported files")).Append("|");

                bool first = true;
                foreach (string s in allfiles)
                {
                    if (!first)
                        b.Append(";");

                    first = false;
                    b.Append("*").Append(s);
                }


                // ... then add the individual filters now
                foreach (string s in allfiles)
                {
                    b.Append("|");
                    // Substring(1) drops the leading dot, so every extension is expected to begin
                    // with "."; an empty string would throw here.
                    b.Append(s.Substring(1)).Append(" " + sTranslateFile + " (*").Append(s).Append(")|*").Append(s);
                }
            }

            return b.ToString();
        }

        /// <summary>
        /// Returns the parent listboxitem for an object
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static ListBoxItem GetListBoxItemFromVisualItem(Object o, ListBox parent)
        {
            // Walks up from o until a ListBoxItem is found and returns it, or returns o itself if
            // it already is one. Returns null if the walk reaches the given ListBox, a
            // non-UIElement parent, or the root.
            ListBoxItem listItem = null;
            UIElement visualChild = o as UIElement;

            while (listItem == null && visualChild != null && visualChild != parent)
            {
                if (visualChild is ListBoxItem)
                    listItem = (ListBoxItem)visualChild;
                else
                    visualChild = VisualTreeHelper.GetParent(visualChild) as UIElement;
            }

            return listItem;
        }

        /// <summary>
        /// Parses the text of a TextBox as a decimal number and returns it as integer (0 if the text is no valid number).
        /// </summary>
        /// <param name="tb"></param>
        /// <returns></returns>
        private static int ParseTextbox(TextBox tb)
        {
            // TryParse uses the current culture. decimal.ToInt32 truncates toward zero, so "12.7"
            // gives 12, and values outside the int range throw OverflowException.
            decimal retVal;
            if (decimal.TryParse(tb.Text, out retVal))
                return decimal.ToInt32(retVal);
            
            return 0;
        }

        /// <summary>
        /// Counts textbox input (if box text is an integer) and prevents invalid input (not integer based) from user.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="box"></param>
        /// <param name="nMaxDigitCount"></param>
        public static void CheckKeyDownTimeEdit(System.Windows.Input.KeyEventArgs e, TextBox box, int nMaxDigitCount)
        {
            // Meant for key-down handling. Setting e.Handled stops the key from reaching the
            // TextBox, and leaving it false lets the TextBox process the key.
            bool bCanProcess = true;
            // Only count if... 
            if (box != null && !(e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Insert || e.Key == Key.Left ||
                                 e.Key == Key.Right || e.Key == Key.Tab || e.Key == Key.Return || 
                                 e.Key == Key.Return || e.Key == Key.Escape || e.Key == Key.Home ||
                                 e.Key == Key.End))
                bCanProcess = (box.Text.Length < nMaxDigitCount || box.SelectedText.Length > 0);

            if (!bCanProcess)
            {
                e.Handled = true;
                return;
            }

            // Decimal and OemPeriod count as digit keys, so a decimal point can be typed through
            // either the numpad or the main keyboard.
            bool bIsDigitkeyFromNumblock = (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Decimal);
            bool bIsDigitkey = (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key == Key.OemPeriod);

            // no modifier do be pressed (shift & others are forbidden)
            if (bIsDigitkey || bIsDigitkeyFromNumblock)
            {
                // Any modifier with a digit is rejected. This blocks Shift+digit, which would
                // produce symbols on many layouts.
                if ((Keyboard.Modifiers != ModifierKeys.None))
                {
                    e.Handled = true;
                    return;
                }
            }

            // Allow the textbox handle all input keys
            bool bIsAllowedCommandKey = ((Keyboard.Modifiers != ModifierKeys.None) &&
                                      (Keyboard.Modifiers != ModifierKeys.Shift)) ||
                          (e.Key == Key.Back || e.Key == Key.Delete ||
                              e.Key == Key.Insert || e.Key == Key.Down ||
                              e.Key == Key.Left || e.Key == Key.Right ||
                              e.Key == Key.Up || e.Key == Key.Tab ||
                              e.Key == Key.Next || e.Key == Key.Prior ||
                              e.Key == Key.Return || e.Key == Key.Return ||
                              e.Key == Key.Escape || e.Key == Key.Home) || e.Key == Key.End;
           

           
            // Everything else is swallowed. Letters and Shift+letters are neither commands nor
            // digits, so they never reach the text.
            e.Handled = (!bIsAllowedCommandKey && !bIsDigitkey && !bIsDigitkeyFromNumblock);
        }




        /// <summary>
        /// Turns one source video with cut ranges into consecutive timeline items that skip each
        /// cut's span. Cuts must come in ascending, non-overlapping order, or durations turn
        /// negative.
        /// </summary>
        public static List<VideoItemData> CreateSplittedItemDatas(Uri videoUri, double videoSourceDuration, ICuttingDataProvider CuttingDataprovider)
        {
            List<VideoItemData> ret = new List<VideoItemData>();


            double nCurrentItemTime = 0;
            VideoItemData video = new VideoItemData();
            video.Init(videoUri, videoSourceDuration);
            video.StartTime = nCurrentItemTime;
            video.VideoStartTime = CuttingDataprovider.VideoStartTimeForPlayer;
            double lastTime = video.StartTime;

            // With cuts (10,12) and (20,25), player range 0 to 30: item 1 plays 0–10 at 0; item 2
            // plays 12–20 at 10; item 3 plays 25–30 at 18.
            for (int i = 0; i < CuttingDataprovider.CuttingCounts; i++)
            {
                AdvCuttingTimelinePanel.Cutting cut = CuttingDataprovider.GetCut(i);
                

                // Calc duration of split item and add it to list
                video.Duration = cut.fStartTime - video.VideoStartTime;
                // The next item's timeline position directly follows this one, so removing cut
                // spans leaves no gaps on the timeline.
                nCurrentItemTime = video.StartTime + video.Duration;

                ret.Add(video);
                video = new VideoItemData();
                video.Init(videoUri, videoSourceDuration);
                video.StartTime = nCurrentItemTime;
                // The next item resumes in the source right after the cut ends.
                video.VideoStartTime = cut.fEndTime;
            }

            // Calc duration of final item and add it to list
            video.Duration = CuttingDataprovider.VideoEndTimeForPlayer - video.VideoStartTime;
            ret.Add(video);


            return ret;
        }


        /// <summary>
        /// Unknown view styles return the placeholder "--".
        /// </summary>
        public static string ViewStyleToString(VideoDataViewStyle.ViewStyle viewStyle)
        {
            switch (viewStyle)
            {
                case VideoDataViewStyle.ViewStyle.vs_detailed:
                    return Lang._("MovieStudio.utils.ViewStyle.detailes","Detailed view");

                case VideoDataViewStyle.ViewStyle.vs_largeitem:
                    return Lang._("MovieStudio.utils.ViewStyle.largeitems", "Large items");

                case VideoDataViewStyle.ViewStyle.vs_list:
                    return Lang._("MovieStudio.utils.ViewStyle.listview", "List view");

                case VideoDataViewStyle.ViewStyle.vs_smallitem:
                    return Lang._("MovieStudio.utils.ViewStyle.smallitems", "Small items");
            }
            return "--";
        }

        internal static void OverlayTypeToFontSettings(OverlayPreviewItem.OverlayType type, out string sFontFamily,
                                                       out double fFontSize, out System.Windows.Media.Color fontColor)
        {
            // These defaults equal the midsize white case, so any overlay type without a case gets
            // Arial 100 in white.
            sFontFamily = "Arial";
            fFontSize = 100;
            fontColor = System.Windows.Media.Colors.White;

            switch (type)
            {
                case OverlayPreviewItem.OverlayType.ot_SmallWhiteText:
                    sFontFamily = "Arial";
                    fFontSize = 72;
                    fontColor = System.Windows.Media.Colors.White;
                    break;

                case OverlayPreviewItem.OverlayType.ot_MidsizeWhiteText:
                    sFontFamily = "Arial";
                    fFontSize = 100;
                    fontColor = System.Windows.Media.Colors.White;
                    break;

                case OverlayPreviewItem.OverlayType.ot_BigWhiteText:
                    sFontFamily = "Arial";
                    fFontSize = 160;
                    fontColor = System.Windows.Media.Colors.White;
                    break;

                case OverlayPreviewItem.OverlayType.ot_SmallBlackText:
                    sFontFamily = "Arial";
                    fFontSize = 72;
                    fontColor = System.Windows.Media.Colors.Black;
                    break;

                case OverlayPreviewItem.OverlayType.ot_MidsizeBlackText:
                    sFontFamily = "Arial";
                    fFontSize = 100;
                    fontColor = System.Windows.Media.Colors.Black;
                    break;

                case OverlayPreviewItem.OverlayType.ot_BigBlackText:
                    sFontFamily = "Arial";
                    fFontSize = 160;
                    fontColor = System.Windows.Media.Colors.Black;
                    break;
            }
        }

        /// <summary>
        /// Localized label for each overlay type; unlisted types return "--".
        /// </summary>
        internal static string OverlayTypeToString(OverlayPreviewItem.OverlayType type)
        {
            switch (type)
            {
                case OverlayPreviewItem.OverlayType.ot_SmallWhiteText:
                    return Lang._("MovieStudio.Utils.OverlayType.SmallWhiteText","Small white text");

                case OverlayPreviewItem.OverlayType.ot_MidsizeWhiteText:
                    return Lang._("MovieStudio.Utils.OverlayType.MidsizeWhiteText", "Midsize white text");

                case OverlayPreviewItem.OverlayType.ot_BigWhiteText:
                    return Lang._("MovieStudio.Utils.OverlayType.BigWhiteText", "Big white text");

                case OverlayPreviewItem.OverlayType.ot_SmallBlackText:
                    return Lang._("MovieStudio.Utils.OverlayType.SmallBlackText", "Small black text");

                case OverlayPreviewItem.OverlayType.ot_MidsizeBlackText:
                    return Lang._("MovieStudio.Utils.OverlayType.MidsizeBlackText", "Midsize black text");

                case OverlayPreviewItem.OverlayType.ot_BigBlackText:
                    return Lang._("MovieStudio.Utils.OverlayType.BigBlackText", "Big black text");
            }
            return "--";
        }

        /// <summary>
        /// Returns a localized progress label typed as object; phases without a case return "--".
        /// </summary>
        internal static object EncoderPhaseToString(ProjectEncoder.EncoderPhase phase)
        {
            switch (phase)
            {
                case ProjectEncoder.EncoderPhase.Burning:
                    return Lang._("MovieStudio.Utils.EncoderPhase.burning", "Burning...");

                case ProjectEncoder.EncoderPhase.Copying:
                    return Lang._("MovieStudio.Utils.EncoderPhase.copying", "Copying...");

                case ProjectEncoder.EncoderPhase.Encoding:
                    return Lang._("MovieStudio.Utils.EncoderPhase.encoding", "Encoding...");
            }
            return "--";
        }
    }
}
