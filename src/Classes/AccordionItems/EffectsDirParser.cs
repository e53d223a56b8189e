/*
 * Fills an effect list from a folder on a background worker and hands each effect it finds to a
 * listener. SetListener must come first, because SetCurrentFolderUri copies the listener and the
 * folder into startParams when a scan starts. FillFileListThread then scans the folder with a
 * fresh EffectManager and passes filters, transitions or both to the listener, depending on the
 * EffectType given to the constructor.
 */
using Peru;
using System;
using System.Windows;

using Common;
using System.ComponentModel;
using MovieStudio.Interop.EffectXml;
using MovieStudio.Interop;
using MovieStudio.Dialogs;
using MovieStudio.Interop.ItemData;
using MovieStudio.Controls;

namespace MovieStudio.Classes.AccordionItems
{
    public class EffectsDirParser : IDirParser
    {
        /// <summary>
        /// The values are bit flags tested with &amp;, so (EffectType)3 would list both filters and
        /// transitions.
        /// </summary>
        public enum EffectType { et_Filter = 1, et_Transition = 2 };

        /// <summary>
        /// Stored as IMainDirParserListener, the type whose ClearFileList and AddEffectXmlbasedItem
        /// this class calls.
        /// </summary>
        private IMainDirParserListener m_ParserListener;
        private Peru.Uri m_ActualUri;
        private BackgroundWorker m_ListFillWorker;
        private EffectType m_FilterType;

        public EffectsDirParser(EffectType type)
        {
            m_FilterType = type;
            m_ParserListener = null;
            m_ActualUri = null;
        }
        #region IDirParser Members

        /// <summary>
        /// Forgets the current folder, so the next SetCurrentFolderUri call starts a scan even for
        /// the same folder.
        /// </summary>
        public void ParserInitInitial()
        {
            m_ActualUri = null;
        }

        public void SetListener(IDirParserListener listener)
        {
            // The as-cast yields null both for a null listener and for a listener of another type,
            // and both cases throw.
            m_ParserListener = listener as IMainDirParserListener;
            if (m_ParserListener == null)
            {
                throw new Exception("Invalid listener commited to parser");
            }
        }

        /// <summary>
        /// Returns true only when a new scan starts. Null clears the list and the current folder
        /// and cancels a running scan; the same folder again is ignored.
        /// </summary>
        public bool SetCurrentFolderUri(Peru.Uri folder)
        {
            if (folder == null)
            {
                if (m_ParserListener != null)
                {
                    m_ParserListener.ClearFileList();
                }
                if (m_ListFillWorker != null)
                {
                    m_ListFillWorker.CancelAsync();
                }
                m_ActualUri = folder;
                return false;
            }
            // A folder that differs by Equals clears the list, cancels the old worker and starts a
            // new one.
            if (m_ActualUri != null)
            {
                if (m_ActualUri.Equals(folder))
                {
                    return false;
                }
            }

            if (m_ParserListener != null)
            {
                m_ParserListener.ClearFileList();
            }
            
            m_ActualUri = folder;
            if (m_ListFillWorker != null)
            {
                m_ListFillWorker.CancelAsync();
            }
            // Each scan gets a new worker, and the folder and listener are copied into
            // startParams, so a running scan keeps the values it started with even if the fields
            // change later.
            m_ListFillWorker = new AshBackgroundWorker();
            m_ListFillWorker.DoWork += FillFileListThread;
            m_ListFillWorker.WorkerSupportsCancellation = true;

            startParams startParam = new startParams();
            startParam.folder = m_ActualUri;
            startParam.parserListener = m_ParserListener;
            m_ListFillWorker.RunWorkerAsync(startParam);
            m_ListFillWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);
            return true;
        }

        public Peru.Uri GetCurrentFolderUri()
        {
            return m_ActualUri;
        }

        void m_ListFillWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the worker thread. When CreateInstance returns null or ScanPath fails, nothing
        /// is added. Example: with et_Transition only, the filter loop is skipped and each of the
        /// GetTransitionCount() transitions is passed on together with the worker.
        /// </summary>
        private void FillFileListThread(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bw = (BackgroundWorker)sender;

            startParams param = (startParams)e.Argument;

            Peru.Uri folder = param.folder;
            IMainDirParserListener parserListener = param.parserListener;

            EffectManager effectManager = EffectManager.CreateInstance();
            if (effectManager != null && effectManager.ScanPath(folder))
            {
                if ((m_FilterType & EffectType.et_Filter) == EffectType.et_Filter)
                {
                    for (int i = 0; i < effectManager.GetFilterCount(); ++i)
                    {
                        EffectXml effectXml = effectManager.GetFilter(i);
                        parserListener.AddEffectXmlbasedItem(effectXml, bw);
                    }
                }

                if ((m_FilterType & EffectType.et_Transition) == EffectType.et_Transition)
                {
                    for (int i = 0; i < effectManager.GetTransitionCount(); ++i)
                    {
                        EffectXml effectXml = effectManager.GetTransition(i);
                        parserListener.AddEffectXmlbasedItem(effectXml, bw);
                    }
                }
            }
        }

        /// <summary>
        /// Passed boxed through DoWorkEventArgs.Argument and unboxed as a copy in
        /// FillFileListThread.
        /// </summary>
        private struct startParams
        {
            public Peru.Uri folder;
            public IMainDirParserListener parserListener;
        }
        #endregion
    }
}
