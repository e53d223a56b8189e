/*
 * Runs queued preview workers on two fixed pools of STA threads. Instance is a lowest-priority
 * pool whose threads can be switched off by a registry setting, and InstancePriority is a
 * normal-priority pool that always starts; both are created on first access. Callers enqueue
 * workers and may move or remove them while they are still queued. Each thread polls the shared
 * queue about every half second, takes the front worker and runs its doWork. Deinit stops and
 * joins the threads, and Init or EnableWorker starts them again.
 */
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Logging.Classes;
using System.Threading.Tasks;
using MovieStudio.Interop.EffectXml;
using Peru;

namespace MovieStudio.Classes
{
    class ItemPreviewResolver
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public static ItemPreviewResolver Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {

                        // With REG_DISABLE_THREADS nonzero, the pool starts with no threads: items
                        // can be queued, but nothing runs until EnableWorker is called.
                        _instance = new ItemPreviewResolver(
                            GlobalDefines.NUMBER_OF_RESOLVER_THREADS,
                            ThreadPriority.Lowest,
                            (MainWindow.Instance.LoadInt(GlobalDefines.REG_DISABLE_THREADS, 0) != 0));
                    }
                    return _instance;
                }
            }
        }

        public static ItemPreviewResolver InstancePriority
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instancePriority == null)
                    {
                        _instancePriority = new ItemPreviewResolver(
                            GlobalDefines.NUMBER_OF_PRIORITY_RESOLVER_THREADS,
                            ThreadPriority.Normal,
                            false);
                    }
                    return _instancePriority;
                }
            }
        }

        private static ItemPreviewResolver _instance;
        private static ItemPreviewResolver _instancePriority;
        /// <summary>
        /// One lock guards the creation of both singletons.
        /// </summary>
        private static object _instanceLock = new object();

        private ItemPreviewResolver(int nNumberOfThreads, ThreadPriority threadPriority,bool bDisableThreading)
        {
            m_nNumberOfThreads = nNumberOfThreads;
            m_threadPriority = threadPriority;
            if (!bDisableThreading)
            {
                Init();
            }
        }

        private Thread[] resolverThread;
        /// <summary>
        /// The queue serves as its own lock; its first node is the next worker to run.
        /// </summary>
        private LinkedList<ItemPreviewResolverWorker> resolverQueue = new LinkedList<ItemPreviewResolverWorker>();
        /// <summary>
        /// Volatile so the polling threads see the flag set by Deinit without taking a lock.
        /// </summary>
        private volatile bool m_bTerminateThread;
        private int m_nNumberOfThreads;
        private ThreadPriority m_threadPriority;

        public void Init()
        {
            m_bTerminateThread = false;
            resolverThread = new Thread[m_nNumberOfThreads];
            for (int i = 0; i < resolverThread.Length; i++)
            {
                resolverThread[i] = new Thread(threadedWork);
                resolverThread[i].Priority = m_threadPriority;
                // STA because workers build WPF objects such as Image and RenderTargetBitmap,
                // which require a single-threaded apartment.
                resolverThread[i].SetApartmentState(ApartmentState.STA);
                resolverThread[i].Start();
            }
        }


        /// <summary>
        /// Threads see the flag within one 100 ms sleep, but a thread busy in doWork finishes that
        /// work first; the joins run in parallel. The flag is cleared afterwards so Init can start
        /// a new pool, and queued workers stay in the queue.
        /// </summary>
        public void Deinit()
        {
            m_bTerminateThread = true;
            if (resolverThread != null)
            {
                Parallel.ForEach(resolverThread, t =>
                {
                    t.Join();
                });
            }
            m_bTerminateThread = false;
            resolverThread = null;
        }

        /// <summary>
        /// Does nothing when the worker is no longer queued, for example after a thread has taken
        /// it.
        /// </summary>
        public void MoveToFront(ItemPreviewResolverWorker worker)
        {
            lock (resolverQueue)
            {
                LinkedListNode<ItemPreviewResolverWorker> node = resolverQueue.Find(worker);
                if (node != null)
                {
                    resolverQueue.Remove(node);
                    resolverQueue.AddFirst(node);
                }
            }
        }

        public void EnqueueItem(ItemPreviewResolverWorker worker)
        {
            lock (resolverQueue)
            {
                resolverQueue.AddLast(worker);
            }
        }

        /// <summary>
        /// Returns true only if the worker was still waiting; a worker already taken by a thread is
        /// not affected.
        /// </summary>
        public bool DequeueItem(ItemPreviewResolverWorker dequeueWorker)
        {
            lock (resolverQueue)
            {
                if (resolverQueue.Contains(dequeueWorker))
                {
                    resolverQueue.Remove(dequeueWorker);
                    return true;
                }
                return false;
            }
        }

        private void threadedWork()
        {
            try
            {
                while (!m_bTerminateThread)
                {
                    // Five 100 ms sleeps, so a newly queued worker waits up to about half a
                    // second, while a stop request is seen after at most 100 ms.
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(100);
                        if (m_bTerminateThread)
                        {
                            break;
                        }
                    }
                    ItemPreviewResolverWorker worker = null;

                    lock (resolverQueue)
                    {
                        if (resolverQueue.Count() == 0)
                        {
                            // Leaves the lock and returns to the loop test, sleeping again before
                            // the next look at the queue.
                            continue;
                        }

                        worker = resolverQueue.First.Value;
                        resolverQueue.RemoveFirst();
                    }


                    try
                    {
                        // Runs outside the lock, so other threads and callers can use the queue
                        // meanwhile; an exception is logged and the thread keeps going.
                        worker.doWork();
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                    }

                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// DisableWorker only stops a running pool and EnableWorker only starts a stopped one, so
        /// repeated calls do nothing extra.
        /// </summary>
        internal void DisableWorker()
        {
            if (resolverThread != null)
            {
                Deinit();
            }
        }
        internal void EnableWorker()
        {
            if (resolverThread == null)
            {
                Init();
            }
        }
    }
}
