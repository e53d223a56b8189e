// Stand-in for the program's native video decoder and encoder: it decodes no file and writes no video. A file opens as a blank clip in the stand-in's own fixed format (StandInClip: 10 s, 640x360, 25 fps, reported as a 16:9 picture), not the file's real length or size, which the stand-in cannot read; Encode and the disc encoders write a plain text listing of what they were given, and the burners copy it onto a folder standing in for the disc.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MovieStudio.Interop.Video
{
    /// <summary>
    /// The format every source opens in: the stand-in reads no media, so a clip is this long and
    /// its frames are blank pictures of this size. FrameRateNum/FrameRateDen is seconds per frame.
    /// </summary>
    internal static class StandInClip
    {
        public const double Duration = 10.0;
        public const int Width = 640;
        public const int Height = 360;
        public const int FrameRateNum = 1;
        public const int FrameRateDen = 25;
        public const int ProgressPictureWidth = 320;
        public const int ProgressPictureHeight = 180;
        public const int ProgressSteps = 10;
    }

    /// <summary>
    /// A media file opened for decoding. Open fails for a missing file; afterwards the source
    /// yields blank frames of StandInClip's format from the current position to the end.
    /// </summary>
    public class VideoSource : IDisposable
    {
        private readonly Peru.Uri m_uri;
        private long m_nFrame;

        public VideoSource(Peru.Uri uri)
        {
            m_uri = uri;
        }

        public bool IsOpened { get; private set; }

        public void Open()
        {
            string sPath = Peru.Pathes.UriToNativePath(m_uri);
            if (!File.Exists(sPath))
            {
                throw new FileNotFoundException("cannot open video source", sPath);
            }
            m_nFrame = 0;
            IsOpened = true;
        }

        public void Close()
        {
            IsOpened = false;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Seconds.</summary>
        public double Duration
        {
            get { return StandInClip.Duration; }
        }

        public int Width
        {
            get { return StandInClip.Width; }
        }

        public int Height
        {
            get { return StandInClip.Height; }
        }

        public int FrameRateNum
        {
            get { return StandInClip.FrameRateNum; }
        }

        public int FrameRateDen
        {
            get { return StandInClip.FrameRateDen; }
        }

        /// <summary>With PixelAspectDen, the picture's display aspect: width:height reduced (16/9).</summary>
        public int PixelAspectNum
        {
            get { return Width / Gcd(Width, Height); }
        }

        public int PixelAspectDen
        {
            get { return Height / Gcd(Width, Height); }
        }

        private static int Gcd(int a, int b)
        {
            return b == 0 ? a : Gcd(b, a % b);
        }

        /// <summary>Moves to the frame nearest to the time (seconds).</summary>
        public void SkipToTime(double fSeconds)
        {
            m_nFrame = (long)Math.Round(fSeconds * FrameRateDen / FrameRateNum);
        }

        public bool IsEOF
        {
            get { return FrameTime(m_nFrame) >= Duration; }
        }

        /// <summary>The next frame, or null at the end or when the source is not open.</summary>
        public VideoPicture getNextPicture(bool bPreview)
        {
            if (!IsOpened || IsEOF)
            {
                return null;
            }
            VideoPicture picture = new VideoPicture(Width, Height, FrameTime(m_nFrame));
            m_nFrame++;
            return picture;
        }

        private double FrameTime(long nFrame)
        {
            return (double)nFrame * FrameRateNum / FrameRateDen;
        }
    }

    /// <summary>A decoded or rendered frame; the stand-in's frames are black.</summary>
    public class VideoPicture : IDisposable
    {
        internal VideoPicture(int nWidth, int nHeight, double fFrameTime)
        {
            Width = nWidth;
            Height = nHeight;
            FrameTime = fFrameTime;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Seconds.</summary>
        public double FrameTime { get; private set; }

        /// <summary>A frozen bitmap, usable on any thread.</summary>
        public BitmapSource CreateBitmapSource()
        {
            int nStride = Width * 4;
            BitmapSource bitmap = BitmapSource.Create(Width, Height, 96, 96, PixelFormats.Bgr32, null, new byte[nStride * Height], nStride);
            bitmap.Freeze();
            return bitmap;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Progress of an encode: 0..1 and a preview frame, which the receiver disposes.</summary>
    public class VideoEncoderProgress
    {
        internal VideoEncoderProgress(double fProgress, VideoPicture picture)
        {
            Progress = fProgress;
            Picture = picture;
        }

        public double Progress { get; private set; }

        public VideoPicture Picture { get; private set; }
    }

    /// <summary>
    /// Encodes and burns. Each call reports progress through the callbacks, where a false return
    /// aborts, and then finishes. Encode writes the target file as a plain text listing of the
    /// items, formats and bitrate; EncodeDVD/EncodeBluray write such a listing of the items and disc
    /// settings into their temp folder, and the burns copy that folder onto the stand-in disc.
    /// </summary>
    public class VideoEncoder
    {
        public delegate bool VideoEncoderCallbackEvent(VideoEncoder encoder, VideoEncoderProgress progress);

        public delegate bool VideoEncoderBurnCallbackEvent(VideoEncoder encoder, double fProgress);

        public enum DVDMediaSize
        {
            DVDMedia4_7GB,
            DVDMedia4GB,
            DVDMedia8GB,
        }

        public enum BlurayMediaSize
        {
            BD25,
            BD50,
        }

        public event VideoEncoderCallbackEvent VideoEncoderCallback;

        public event VideoEncoderBurnCallbackEvent VideoEncoderBurnCallback;

        /// <summary>False if aborted through the callback (the target file is then not written) or if the target cannot be written.</summary>
        public bool Encode(List<ItemData.ItemData> items, Peru.Uri target, Profile.Video videoFormat, Profile.Audio audioFormat,
                           BitrateCalculatorResult bitrate, int nFrameRateNum, int nFrameRateDen)
        {
            return ReportEncodeProgress(items) && WriteListing(items, Peru.Pathes.UriToNativePath(target),
                "Target: " + target,
                "Video format: " + Describe(videoFormat),
                "Audio format: " + Describe(audioFormat),
                "Bitrate: " + Describe(bitrate),
                "Frame rate: " + nFrameRateNum + "/" + nFrameRateDen);
        }

        /// <summary>Writes listing.txt into tempFolder. False if aborted through the callback or if it cannot be written.</summary>
        public bool EncodeDVD(List<ItemData.ItemData> items, Peru.Uri profileBase, Peru.Uri tempFolder, bool bIsPal, bool bIs169, DVDMediaSize mediaSize)
        {
            return ReportEncodeProgress(items) && WriteListing(items, DiscListingFile(tempFolder),
                "Disc: DVD", "PAL: " + bIsPal, "16:9: " + bIs169, "Media size: " + mediaSize);
        }

        /// <summary>Writes listing.txt into tempFolder. False if aborted through the callback or if it cannot be written.</summary>
        public bool EncodeBluray(List<ItemData.ItemData> items, Peru.Uri profileBase, Peru.Uri tempFolder, bool bIsPal, bool bIs1080, BlurayMediaSize mediaSize)
        {
            return ReportEncodeProgress(items) && WriteListing(items, DiscListingFile(tempFolder),
                "Disc: Blu-ray", "PAL: " + bIsPal, "1080: " + bIs1080, "Media size: " + mediaSize);
        }

        /// <summary>Copies the folder onto the stand-in disc (see Burn). Throws if aborted through the burn callback.</summary>
        public void BurnDVD(Adav2.Interop.ADAV adav, Adav2.Interop.Drive drive, Peru.Uri folder, string sTitle, double fWriteSpeed)
        {
            Burn(drive, folder, sTitle);
        }

        /// <summary>Copies the folder onto the stand-in disc (see Burn). Throws if aborted through the burn callback.</summary>
        public void BurnBluray(Adav2.Interop.ADAV adav, Adav2.Interop.Drive drive, Peru.Uri folder, string sTitle, double fWriteSpeed)
        {
            Burn(drive, folder, sTitle);
        }

        /// <summary>
        /// The stand-in disc is the folder named by the title in the drive's own folder (named by the
        /// drive) in the application-data folder; the burn copies the folder's files into it.
        /// </summary>
        private void Burn(Adav2.Interop.Drive drive, Peru.Uri folder, string sTitle)
        {
            ReportBurnProgress();
            string sDisc = Path.Combine(Moviestudio.Instance.UserFolder, drive.Name, sTitle);
            Directory.CreateDirectory(sDisc);
            foreach (string sFile in Directory.GetFiles(Peru.Pathes.UriToNativePath(folder)))
            {
                File.Copy(sFile, Path.Combine(sDisc, Path.GetFileName(sFile)), true);
            }
        }

        private static string DiscListingFile(Peru.Uri tempFolder)
        {
            return Path.Combine(Peru.Pathes.UriToNativePath(tempFolder), "listing.txt");
        }

        /// <summary>The listing: the given settings, then the items. False on an I/O or access error.</summary>
        private static bool WriteListing(List<ItemData.ItemData> items, string sFile, params string[] settings)
        {
            StringBuilder listing = new StringBuilder();
            listing.AppendLine("Stand-in encoder output: no video was encoded.");
            foreach (string sSetting in settings)
            {
                listing.AppendLine(sSetting);
            }
            listing.AppendLine("Items: " + items.Count);
            foreach (ItemData.ItemData item in items)
            {
                listing.AppendLine("  " + DescribeItem(item));
            }
            try
            {
                File.WriteAllText(sFile, listing.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private bool ReportEncodeProgress(List<ItemData.ItemData> items)
        {
            double fLength = 0;
            foreach (ItemData.ItemData item in items)
            {
                fLength = Math.Max(fLength, item.StartTime + item.Duration);
            }

            for (int i = 0; i <= StandInClip.ProgressSteps; i++)
            {
                double fProgress = (double)i / StandInClip.ProgressSteps;
                if (VideoEncoderCallback != null)
                {
                    VideoPicture picture = StillPreview.StillPreview.CreatePicture(items.ToArray(), fProgress * fLength,
                        StandInClip.ProgressPictureWidth, StandInClip.ProgressPictureHeight);
                    if (!VideoEncoderCallback(this, new VideoEncoderProgress(fProgress, picture)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void ReportBurnProgress()
        {
            for (int i = 0; i <= StandInClip.ProgressSteps; i++)
            {
                if (VideoEncoderBurnCallback != null && !VideoEncoderBurnCallback(this, (double)i / StandInClip.ProgressSteps))
                {
                    throw new OperationCanceledException("burning aborted");
                }
            }
        }

        private static string Describe(object value)
        {
            return value == null ? "none" : value.ToString();
        }

        private static string DescribeItem(ItemData.ItemData item)
        {
            string sLine = string.Format(CultureInfo.InvariantCulture, "{0} start={1} duration={2}",
                item.GetType().Name, item.StartTime, item.Duration);
            ItemData.VideoItemData video = item as ItemData.VideoItemData;
            if (video != null)
            {
                sLine += string.Format(CultureInfo.InvariantCulture, " videostart={0}", video.VideoStartTime);
            }
            if (item.URI != null)
            {
                sLine += " uri=" + item.URI;
            }
            return sLine;
        }
    }
}
