using System.ComponentModel;
using MovieStudio.Interop.ThemeXml;
using System;
using Peru;
using Uri = Peru.Uri;

namespace MovieStudio.Classes.AccordionItems
{
    /// <summary>
    /// This class is responsible for filling a list of <see cref="ThemeFileListItem">ThemeFileListItem</see> objects. 
    /// Some parts are a bit redundant with those in the <see cref="VideoDirParser">VideoDirParser</see> class but in this case, 
    /// it doesn't make sense to outsource the parser functionality.
    /// This class is capable of separating files and folders so that the corresponding 
    /// objects can be created with the right informations.
    /// </summary>
    public class ThemesDirParser : IDirParser
    {
        /// <summary>
        /// reference to the listener
        /// </summary>
        private IThemeDirParserListener m_ParserListener;

        /// <summary>
        /// actual path
        /// </summary>
        private Uri m_ActualUri;

        /// <summary>
        /// Worker thread (explores folders and files)
        /// </summary>
        private BackgroundWorker m_ListFillWorker;

        /// <summary>
        /// Constructor
        /// </summary>
        public ThemesDirParser()
        {
            m_ParserListener = null;
            m_ActualUri = null;
        }

        /*********************************
        * IDirParser Implementations
        *********************************/
        public void ParserInitInitial()
        {
            m_ActualUri = null;
        }

        /// <summary>
        /// Only an IThemeDirParserListener is accepted. Any other listener, or null, throws and
        /// leaves the listener null.
        /// </summary>
        public void SetListener(IDirParserListener listener)
        {
            m_ParserListener = listener as IThemeDirParserListener;
            if (m_ParserListener == null)
            {
                throw new Exception("Invalid listener commited to parser");
            }
        }
       
        /// <summary>
        /// Returns true only when a new scan was started. A null folder clears the list, cancels a
        /// running scan and resets the current folder, and the same folder again does nothing.
        /// </summary>
        public bool SetCurrentFolderUri(Uri folder)
        {
            if (folder == null) 
            {
                if (m_ParserListener != null)
                {
                    m_ParserListener.ClearFileList();
                }
                if (m_ListFillWorker != null) m_ListFillWorker.CancelAsync();
                m_ActualUri = folder;
                return false;
            }

            if( (m_ActualUri != null) && m_ActualUri.Equals(folder) ) return false;

            // The list is cleared before the new scan begins adding items.
            if (m_ParserListener != null)
            {
                m_ParserListener.ClearFileList();
            }

            m_ActualUri = folder;

            // Each folder change gets a new worker, and the previous one is only asked to cancel.
            if (m_ListFillWorker != null) m_ListFillWorker.CancelAsync();
            m_ListFillWorker = new Common.AshBackgroundWorker();
            m_ListFillWorker.DoWork += new DoWorkEventHandler(FillFileListThread);
            m_ListFillWorker.WorkerSupportsCancellation = true;

            // Folder and listener go in the worker argument, so the scan does not read fields that
            // later calls change.
            startParams p = new startParams();
            p.folder = m_ActualUri;
            p.parserListener = m_ParserListener;

            m_ListFillWorker.RunWorkerAsync(p);

            m_ListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);
	        
            return true;
        }

        public Uri GetCurrentFolderUri()
        {
            return m_ActualUri;
        }

        /*********************************
        *  Callback Actions
        *********************************/
        void m_ListFillWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Argument for FillFileListThread. Being a struct, each scan gets its own copy.
        /// </summary>
        private struct startParams
        {
            public Uri folder;
            public IThemeDirParserListener parserListener;
        };
        /// <summary>
        /// Fills the file list with themes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">e.Argument contains the folder</param>
        private void FillFileListThread(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the listener is called from there for each theme and
            // receives the worker.
            BackgroundWorker worker = (BackgroundWorker)sender;
            startParams paras = (startParams)e.Argument;
            
            Uri folder = paras.folder;
            IThemeDirParserListener parserListener = paras.parserListener;
            
            ThemeManager themeManager = new ThemeManager();
            if (themeManager != null)
            {
                // Themes are handed to the listener only after the whole path has been scanned.
                themeManager.ScanPath(folder);
                for (int i = 0; i < themeManager.ThemeCount; ++i)
                {
                    ThemeXml xml = themeManager.GetTheme(i);
                    parserListener.AddThemeXmlbasedItem(xml, worker);
                }
            }

        }
    }
}
