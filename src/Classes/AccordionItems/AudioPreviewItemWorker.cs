/*
 * Reads the duration of an audio preview item on a worker thread and hands it back to the UI
 * thread. doWork opens an AudioSource for the item's Uri and snapshots the duration together with
 * the current Aborted flag. It then queues a dispatcher call that updates the item and reports it
 * finished unless aborted. On an exception the error is logged and finishedWorker is still queued,
 * so the item hears that the worker ended even without a duration. Nothing is queued when no WPF
 * Application exists.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MovieStudio.Classes.AccordionListbox;
using MovieStudio.Interop.Audio;
using MovieStudio.Interop.ItemData;
using Peru;
using System.IO.Packaging;
using System.Windows.Threading;
using MovieStudio.Interop;
using MovieStudio.Interop.Video;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MovieStudio.Classes.AccordionItems
{
    internal class AudioPreviewItemWorker : ItemPreviewResolverWorker
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Item whose Uri is read and which receives the duration and the finished notice on the
        /// dispatcher thread.
        /// </summary>
        AudioPreviewItem m_data;
        public AudioPreviewItemWorker(AudioPreviewItem data)
        {
            m_data = data;
            Aborted = false;
        }
        /// <summary>
        /// Snapshot handed to the dispatcher; Aborted is copied in here, so setting Aborted after
        /// this point no longer suppresses the update.
        /// </summary>
        private class DispatcherData
        {
            public AudioPreviewItem Data { get; set; }
            public double Duration { get; set; }
            public bool Aborted { get; set; }
        }
        public void doWork()
        {
            try
            {
                // Without an application there is no dispatcher to report to, so the method
                // returns without ever calling finishedWorker.
                if (Application.Current == null)
                {
                    return;
                }

                using (AudioSource audioSource = new AudioSource(m_data.Uri))
                {
                    // Open is called only when the source is not already open.
                    if (!audioSource.IsOpened)
                    {
                        audioSource.Open();
                    }

                    DispatcherData data = new DispatcherData { Data = m_data, Duration = audioSource.Duration, Aborted = Aborted };

                    if (Application.Current != null)
                    {
                        // dispatch to main thread
                        Application.Current.Dispatcher.BeginInvoke
                            (
                                new Action<DispatcherData>
                                (
                                    dispatcherData =>
                                    {
                                        // An aborted run skips both calls, so the item receives
                                        // neither the duration nor the finished notice.
                                        if (!data.Aborted)
                                        {
                                            data.Data.updateDuration(data.Duration);
                                            data.Data.finishedWorker();
                                        }
                                    }
                                )
                              , data
                            );
                    }

                    audioSource.Close();
                }

            }
            catch (Exception ex)
            {
                log.Exception(ex);
                // The error path queues finishedWorker regardless of Aborted and without
                // updateDuration.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke
                    (
                        new Action<AudioPreviewItem>
                        (
                            dispatcherData =>
                            {
                                dispatcherData.finishedWorker();
                            }
                        )
                        , m_data
                    );
                }
            }
        }

        /// <summary>
        /// Read only once per run, when the duration snapshot is built.
        /// </summary>
        public bool Aborted
        {
            get;
            set;
        }
    }
}
