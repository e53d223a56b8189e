/*
 * Builds timeline items (a TimelineBaseItem wrapping a typed inner control) from three kinds of
 * input: existing item data, a file URI, or a drag-and-drop transfer object. Each entry point
 * tries the candidate types in a fixed order and uses the first match. Failure handling differs
 * between them. Item data throws when no type matches. A URI logs any exception and returns null.
 * A transfer object returns null when no WPF application exists, but otherwise ends in an
 * exception for an unknown type or any error. Every created wrapper takes the inner control and
 * that control's Data object.
 */
using MovieStudio.Classes.TransferItems;
using MovieStudio.TimelineControls;
using System;
using Common.Logging.Classes;

namespace MovieStudio.TimelinePanel
{
    /// <summary>
    /// simple factory pattern to generate framework timeline items from MovieStudio.Interop itemdata
    /// so we can enable framework specific items on demand
    /// </summary>
    public class TimelineItemFactory
    {
        /// <summary>
        /// One logger shared by all static methods; exceptions from URI and transfer creation are
        /// written here.
        /// </summary>
        static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// The flag can only switch action controls on; false leaves the new item's default
        /// untouched.
        /// </summary>
        public static TimelineBaseItem CreateItemFromItemData(MovieStudio.Interop.ItemData.ItemData item, bool bEnableActionControls)
        {
            TimelineBaseItem res = CreateItemFromItemDataInternal(item);

            if (res == null)
            {
                throw new Exception("Unnable to create TimelineBaseItem from itemdata");
            }

            if (bEnableActionControls)
                res.EnableActionControls = true;

            return res;
        }

        /// <summary>
        /// Order matters for derived types. The 'as' casts match subclasses too, so text-carrying
        /// subtitle data lands in the ThemeItemDataSubtitle branch. Any type not listed returns
        /// null, which the public caller turns into an exception.
        /// </summary>
        private static TimelineBaseItem CreateItemFromItemDataInternal(
            Interop.ItemData.ItemData item)
        {
            Interop.ItemData.VideoItemData vid = item as Interop.ItemData.VideoItemData;
            if (vid != null)
            {
                VideoItem vi = new VideoItem(vid);
                return new TimelineBaseItem(vi, vi.Data);
            }

            Interop.ItemData.AudioItemData aud = item as Interop.ItemData.AudioItemData;
            if (aud != null)
            {
                MusicItem mi = new MusicItem(aud);
                return new TimelineBaseItem(mi, mi.Data);
            }

            Interop.ItemData.PictureItemData pic = item as Interop.ItemData.PictureItemData;
            if (pic != null)
            {
                PictureItem pi = new PictureItem(pic);
                return new TimelineBaseItem(pi, pi.Data);
            }

            Interop.ItemData.TextItemData txt = item as Interop.ItemData.TextItemData;
            if (txt != null)
            {
                TextItem ti = new TextItem(txt);
                return new TimelineBaseItem(ti, ti.Data);
            }

            Interop.ItemData.TransitionItemData trans = item as Interop.ItemData.TransitionItemData;
            if (trans != null)
            {
                TransitionItem ti = new TransitionItem(trans);
                return new TimelineBaseItem(ti, ti.Data);
            }

            Interop.ItemData.ThemeItemDataBackground bgg = item as Interop.ItemData.ThemeItemDataBackground;
            if (bgg != null)
            {
                ThemeBackgroundItem bgi = new ThemeBackgroundItem(bgg);
                return new TimelineBaseItem(bgi, bgi.Data);
            }

            Interop.ItemData.ThemeItemDataMusic bgm = item as Interop.ItemData.ThemeItemDataMusic;
            if (bgm != null)
            {
                ThemeMusicItem bmi = new ThemeMusicItem(bgm);
                return new TimelineBaseItem(bmi, bmi.Data);
            }

            Interop.ItemData.ThemeItemDataSubtitle bgs = item as Interop.ItemData.ThemeItemDataSubtitle;
            if (bgs != null)
            {
                ThemeSubtitleItem bsi = new ThemeSubtitleItem(bgs);
                return new TimelineBaseItem(bsi, bsi.Data);
            }

            return null;
        }

        /// <summary>
        /// Checks video first, then audio, then image, and the first type the main window accepts
        /// wins. A file matching none, or any exception, gives null.
        /// </summary>
        public static TimelineBaseItem CreateItemFromUriObject(Peru.Uri uri)
        {
            try
            {
                if (MainWindow.Instance.GuessCanHandleFile(uri, new MovieStudio.Interop.Filetypes[] { MovieStudio.Interop.Filetypes.Video }))
                {
                    using (MovieStudio.Interop.Video.VideoSource videoSource = new MovieStudio.Interop.Video.VideoSource(uri))
                    {
                        // The source is opened only to read the duration. The using block disposes
                        // it after the item has taken the duration.
                        if (!videoSource.IsOpened)
                            videoSource.Open();

                        MovieStudio.TimelineControls.VideoItem vi = new MovieStudio.TimelineControls.VideoItem();
                        vi.setVideoUri(uri, videoSource.Duration);
                        return new TimelineBaseItem(vi, vi.Data);
                    }
                }
                
                if (MainWindow.Instance.GuessCanHandleFile(uri, new MovieStudio.Interop.Filetypes[] { MovieStudio.Interop.Filetypes.Audio }))
                {
                    using (MovieStudio.Interop.Audio.AudioSource audioSource = new MovieStudio.Interop.Audio.AudioSource(uri))
                    {
                        MusicItem mi = new MusicItem();
                        mi.setAudioUri(uri, audioSource.Duration);
                        return new TimelineBaseItem(mi, mi.Data);
                    }
                }

                if (MainWindow.Instance.GuessCanHandleFile(uri, new MovieStudio.Interop.Filetypes[] { MovieStudio.Interop.Filetypes.Image }))
                {
                    // Images carry no duration of their own, so they get the global default
                    // picture length.
                    PictureItem pi = new PictureItem(uri, MovieStudio.Classes.GlobalDefines.DefaultPictureItemLength);
                    return new TimelineBaseItem(pi, pi.Data);
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }

            return null;
        }

        /// <summary>
        /// Application.Current is checked at the start and again after each inner control is built
        /// but before it is wrapped. A shutdown during construction therefore returns null instead
        /// of creating the wrapper.
        /// </summary>
        public static TimelineBaseItem CreateItemFromTransferredObject(TransferObject ddo)
        {
            if (System.Windows.Application.Current == null)
            {
                return null;
            }
            try
            {
                TimelineItemTransferObject ni = ddo as TimelineItemTransferObject;
                if (ni != null)
                {
                    log.Info("transferred item is timelineitem.");
                    // A timeline item being moved is handed back as the same instance, not a copy.
                    return ni.TimelineItem;
                }

                VideoItemTransferObject vto = ddo as VideoItemTransferObject;
                if (vto != null)
                {
                    MovieStudio.TimelineControls.VideoItem vi = new MovieStudio.TimelineControls.VideoItem();
                    vi.setVideoUri(vto.videoUri, vto.videoDuration);
                    if (System.Windows.Application.Current == null)
                        return null;
                    TimelineBaseItem res = new TimelineBaseItem(vi, vi.Data);
                    log.Info("transferred item is videoitem.");
                    return res;
                }

                AudioItemTransferObject ato = ddo as AudioItemTransferObject;
                if (ato != null)
                {
                    MusicItem mi = new MusicItem();
                    mi.setAudioUri(ato.audioUri, ato.audioDuration);
                    if (System.Windows.Application.Current == null)
                        return null;
                    TimelineBaseItem res = new TimelineBaseItem(mi, mi.Data);
                    log.Info("transferred item is audioitem.");
                    return res;
                }

                PictureItemTransferObject ptd = ddo as PictureItemTransferObject;
                if (ptd != null)
                {
                    PictureItem pi = new PictureItem(ptd.pictureUri, ptd.pictureDuration);
                    if (System.Windows.Application.Current == null)
                        return null;
                    TimelineBaseItem res = new TimelineBaseItem(pi, pi.Data);
                    log.Info("transferred item is pictureitem.");
                    return res;
                }

                ThemeItemTransferObject tii = ddo as ThemeItemTransferObject;
                if (tii != null)
                {
                    // Only the three listed theme types return. Any other value falls through to
                    // the remaining checks and, unless a later cast matches, ends in the exception
                    // below.
                    switch (tii.Item.ThemeType)
                    {
                        case Interop.ThemeXml.ThemeItem.ThemeTypeEnum.BACKGROUND:
                            ThemeBackgroundItem bgi = new ThemeBackgroundItem(tii.Item);
                            if (System.Windows.Application.Current == null)
                                return null;
                            TimelineBaseItem res = new TimelineBaseItem(bgi, bgi.Data);
                            log.Info("transferred item is themebackgrounditem.");
                            return res;
                        case Interop.ThemeXml.ThemeItem.ThemeTypeEnum.MUSIC:
                            ThemeMusicItem smi = new ThemeMusicItem(tii.Item);
                            if (System.Windows.Application.Current == null)
                                return null;
                            TimelineBaseItem res2 = new TimelineBaseItem(smi, smi.Data);
                            log.Info("transferred item is thememusicitem.");
                            return res2;
                        case Interop.ThemeXml.ThemeItem.ThemeTypeEnum.SUBTITLE:
                            ThemeSubtitleItem ssi = new ThemeSubtitleItem(tii.Item);
                            if (System.Windows.Application.Current == null)
                                return null;
                            TimelineBaseItem res3 = new TimelineBaseItem(ssi, ssi.Data);
                            log.Info("transferred item is themesubtitleitem.");
                            return res3;
                    }
                }

                EffectXmlItemTransferObject exi = ddo as EffectXmlItemTransferObject;
                if (exi != null)
                {
                    TransitionItem ti = new TransitionItem(exi.Duration, exi.effectXml);
                    if (System.Windows.Application.Current == null)
                        return null;

                    TimelineBaseItem res = new TimelineBaseItem(ti, ti.Data);
                    log.Info("transferred item is EffectXmlitem.");
                    return res;
                }

                OverlayItemTransferObject oito = ddo as OverlayItemTransferObject;
                if (oito != null)
                {
                    TextItem ti = new TextItem(oito.Text, oito.Duration);
                    string fname;
                    double size;
                    System.Windows.Media.Color color;

                    // Font family, size and colour come from the overlay style. The size is
                    // truncated to int, so 18.7 would become 18; a shadow effect is always added.
                    MovieStudio.Classes.utils.OverlayTypeToFontSettings(oito.Type, out fname, out size, out color);

                    ti.Data.FontFamily = fname;
                    ti.Data.FontSize = (int)size;
                    ti.Data.FontColor = MovieStudio.Classes.utils.SystemColorToMovieStudioColor(color);
                    ti.Data.Effect = MovieStudio.Interop.ItemData.TextItemData.FontEffect.ev_shadow;

                    if (System.Windows.Application.Current == null)
                        return null;

                    log.Info("transferred item is overlayitem.");
                    TimelineBaseItem res = new TimelineBaseItem(ti, ti.Data);
                    return res;
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            // Reached when no transfer type matched or after an exception was logged, so callers
            // get an exception rather than null in these cases.
            throw new Exception("Unnable to create TimelineBaseItem from transferredobject");
        }
    }
}
