/*
 * Analyzes the loudness of a video item's audio toward the global target dB value. Unless aborted,
 * it replaces the item's normalize effect with a new one carrying the resulting volume factor.
 * doWork blocks while Normalizer.Analyze runs and calls onProgress, which returns false once
 * Aborted is set to stop the analysis. All changes to the data context are posted through the
 * dispatcher with BeginInvoke, so they run on the UI thread, not on the worker.
 */
using System;
using System.Windows;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Classes;
using MovieStudio.Interop.Audio;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.TimelineControls.Classes
{
    class VideoItemDataNormalizeWorker : ItemPreviewResolverWorker
    {

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        private VideoItemDataDataContext m_data;

        public VideoItemDataNormalizeWorker(VideoItemDataDataContext data)
        {
            m_data = data;
            this.Aborted = false;

        }
        public bool onProgress(double fProgress)
        {
            // BeginInvoke queues the update and returns at once. Passing fProgress as an argument
            // gives each queued update its own value.
            Application.Current.Dispatcher.BeginInvoke(new Action<double>((double fProgress2) => 
            { m_data.NormalizeAnalyzerProgress = fProgress2; }), fProgress);

            // Returning false tells the analyzer to stop. Aborted can be set from another thread
            // while analysis runs.
            return !this.Aborted;
        }
        public void doWork()
        {
            log.Debug("starting normalizing of item");
            double fResultVolumeFactor = Normalizer.Analyze(m_data.VideoItemData, GlobalDefines.NormalizeTargetDBValue, new Normalizer.ProgressDelegate(onProgress));

            // Checked after Analyze returns. An abort skips the effect change, and the progress
            // value is then not reset to 0 here.
            if (!this.Aborted == true)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<double>((double fResultVolumeFactor2) =>
                {
                    m_data.NormalizeAnalyzerProgress = 0;

                    AudioNormalizeEffect effect = new AudioNormalizeEffect();
                    effect.VolumeFactor = fResultVolumeFactor2;

                    // remove old normalize effect first
                    for (int i = 0; i < m_data.VideoItemData.AudioEffectCount; i++)
                    {
                        if (m_data.VideoItemData.GetAudioEffect(i) is AudioNormalizeEffect)
                        {
                            m_data.VideoItemData.RemoveAudioEffect(i);
                            break;
                        }
                    }

                    // add new
                    m_data.VideoItemData.AddAudioEffect(effect);
                }), fResultVolumeFactor);
            }
        }
        public bool Aborted
        {
            get;
            set;
        }
    }
}
