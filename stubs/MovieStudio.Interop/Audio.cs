// Stand-in for the program's native audio decoder and analyser: it decodes no file. An audio file opens as a clip of the stand-in's fixed length (StandInClip, 10 s), not its real length, which the stand-in cannot read; the normaliser reports progress and leaves the volume as it is (factor 1).
using System;
using System.IO;
using MovieStudio.Interop.Video;

namespace MovieStudio.Interop.Audio
{
    /// <summary>An audio file opened for decoding; Open fails for a missing file.</summary>
    public class AudioSource : IDisposable
    {
        private readonly Peru.Uri m_uri;

        public AudioSource(Peru.Uri uri)
        {
            m_uri = uri;
        }

        public bool IsOpened { get; private set; }

        public void Open()
        {
            string sPath = Peru.Pathes.UriToNativePath(m_uri);
            if (!File.Exists(sPath))
            {
                throw new FileNotFoundException("cannot open audio source", sPath);
            }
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
    }

    public static class Normalizer
    {
        /// <summary>Called with progress 0..1; false aborts.</summary>
        public delegate bool ProgressDelegate(double fProgress);

        /// <summary>
        /// The volume factor that brings the item's audio to the target level. The stand-in
        /// analyses nothing: it reports progress and answers 1 (volume unchanged).
        /// </summary>
        public static double Analyze(ItemData.VideoItemData item, double fTargetDb, ProgressDelegate progress)
        {
            for (int i = 0; i <= StandInClip.ProgressSteps; i++)
            {
                if (!progress((double)i / StandInClip.ProgressSteps))
                {
                    break;
                }
            }
            return 1.0;
        }
    }
}
