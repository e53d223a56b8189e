/*
 * Lists a folder's files on a background worker, hands the files the listener accepts to it in a
 * configured order, and then watches the folder for file-name changes. SetCurrentFolderUri clears
 * the listener's list, cancels any earlier worker and starts a new one, passing the folder and
 * listener in a startParams value. When a worker finishes without an exception, the completion
 * handler replaces the FileSystemWatcher, and the watcher's rename, create and delete events go to
 * the same listener as URIs. A listener must be set first; without one the worker lists nothing.
 * The two comparers are static, so they are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Common;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using Peru;

namespace MovieStudio.Classes.AccordionItems {
	/// <summary>
	/// A directory parser for the movie studio.
	/// </summary>
	public class SimpleDirParser:IDirParser {
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		/// <summary>
		/// Gives the worker the folder and listener as they were at start, so later changes to the
		/// fields do not affect a running listing.
		/// </summary>
		private struct startParams {
			public Peru.Uri folder;
			public IMainDirParserListener parserListener;
		}

		private Peru.Uri m_ActualUri;

		private FileSystemWatcher m_watcher;
		/// <summary>
		/// Serializes replacing the watcher between the completion handler and any other caller.
		/// </summary>
		private object m_WatcherLock = new object();
		private bool m_bWatcherDisabled = false;
		private IMainDirParserListener m_ParserListener = null;
		private BackgroundWorker m_ListFillWorker = null;

		private static Peru.StringComparer alphanumericStringComparer;
		private static Peru.StringComparer numericBasedStringComparer;

		/// <summary>
		/// Each new instance rebuilds the shared static comparers for all instances. If building
		/// them fails, both are set to null and the sort callbacks then treat every pair as equal.
		/// </summary>
		public SimpleDirParser() {
			try {
				alphanumericStringComparer =
						Peru.StringComparer.CreateStringComparer(StringCompareTypes.ALPHANUMERIC);
				numericBasedStringComparer =
						Peru.StringComparer.CreateStringComparer(StringCompareTypes.NUMERIC_BASED);
			}
			catch(Exception ex) {
				alphanumericStringComparer = null;
				numericBasedStringComparer = null;
				log.Exception(ex);
			}
		}

		public void ParserInitInitial() {
			m_ActualUri = null;
		}

		/// <summary>
		/// Events are switched off before the reference is dropped, so the discarded watcher stops
		/// reporting.
		/// </summary>
		private void DisableWatcher() {
			lock(m_WatcherLock) {
				if(m_watcher != null) {
					m_watcher.EnableRaisingEvents = false;
					m_watcher = null;
				}
			}
		}
		/// <summary>
		/// Watches only the folder's own entries and only file-name changes. FileSystemWatcher
		/// throws if the path does not exist, and the caller catches that.
		/// </summary>
		private void EnableWatcher() {
			lock(m_WatcherLock) {
				if(!m_bWatcherDisabled) {
					m_watcher = new FileSystemWatcher(Pathes.UriToNativePath(m_ActualUri));
					m_watcher.IncludeSubdirectories = false;
					m_watcher.EnableRaisingEvents = true;
					m_watcher.NotifyFilter = NotifyFilters.FileName;
					m_watcher.Renamed += new RenamedEventHandler(onFileRenamed);
					m_watcher.Created += new FileSystemEventHandler(onFileCreated);
					m_watcher.Deleted += new FileSystemEventHandler(onFileDeleted);
				}
			}
		}
		/// <summary>
		/// Set the listener to inform about the parsing events
		/// </summary>
		/// <param name="listener">The listener to set</param>
		public void SetListener(IDirParserListener listener) {
			// A listener of the wrong type still replaces the old one with null before the
			// exception.
			m_ParserListener = listener as IMainDirParserListener;
			if(m_ParserListener == null) {
				throw new System.Exception("Invalid listener commited to parser");
			}
		}

		/// <summary>
		/// Set the current folder. The parser continues parsing the
		/// new folder and informs the listener about changes in the folder.
		/// </summary>
		/// <param name="folder">The folder's URI</param>
		/// <returns>true, if the folder is different than the previous set</returns>
		public bool SetCurrentFolderUri(Peru.Uri folder) {
			// A null folder clears the list, cancels a running listing and forgets the folder, but
			// leaves any existing watcher running.
			if(folder == null) {
				if(m_ParserListener != null) {
					m_ParserListener.ClearFileList();
				}
				if(m_ListFillWorker != null) {
					m_ListFillWorker.CancelAsync();
				}
				m_ActualUri = folder;
				return false;
			}
			// Setting the same folder again keeps the current list and worker, and returns false.
			if(m_ActualUri != null && m_ActualUri.Equals(folder)) {
				return false;
			}

			if(m_ParserListener != null) {
				m_ParserListener.ClearFileList();
			}

			m_ActualUri = folder;

			// CancelAsync only requests a stop. The old worker notices it at its next cursor step,
			// returns without error, and still runs its completion handler.
			if(m_ListFillWorker != null) {
				// Is a thread running?
				m_ListFillWorker.CancelAsync();
			}
			m_ListFillWorker = new AshBackgroundWorker();
			m_ListFillWorker.DoWork += new DoWorkEventHandler(FillFileListThread);
			m_ListFillWorker.WorkerSupportsCancellation = true;
			startParams _startParams = new startParams();
			_startParams.folder = m_ActualUri;
			_startParams.parserListener = m_ParserListener;

			m_ListFillWorker.RunWorkerAsync(_startParams);

			m_ListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ListFillWorker_RunWorkerCompleted);

			return true;
		}

		/// <summary>
		/// Rebuilds the watcher for m_ActualUri as it is at completion time, which may already be a
		/// newer folder than the one this worker listed. If creating the watcher fails, the error
		/// is logged and no watcher is left.
		/// </summary>
		private void m_ListFillWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			if(e == null) {
				return;
			}
			if(e.Error == null) {
				DisableWatcher();
				try {
					EnableWatcher();
				}
				catch(Exception ex) {
					log.Exception(ex);
					m_watcher = null;
				}
			}
		}

		/// <summary>
		/// Watcher events arrive on thread-pool threads and are forwarded straight to the listener.
		/// </summary>
		private void onFileDeleted(object sender, FileSystemEventArgs e) {
			string nativePath = e.FullPath;
			Peru.Uri uri = Pathes.NativePathToUri(nativePath);
			if(m_ParserListener != null) {
				m_ParserListener.OnFileDeleted(uri);
			}
		}

		private void onFileRenamed(object sender, RenamedEventArgs e) {
			string nativeNewPath = e.FullPath;
			string nativeOldPath = e.OldFullPath;

			Peru.Uri oldUri = Pathes.NativePathToUri(nativeOldPath);
			Peru.Uri newUri = Pathes.NativePathToUri(nativeNewPath);
			if(m_ParserListener != null) {
				m_ParserListener.OnFileRenamed(oldUri, newUri);
			}
		}

		private void onFileCreated(object sender, FileSystemEventArgs e) {
			string nativePath = e.FullPath;
			Peru.Uri uri = Pathes.NativePathToUri(nativePath);
			if(m_ParserListener != null) {
				m_ParserListener.OnFileCreated(uri);
			}
		}
		/// <summary>
		/// Get the uri of the folder that is parsed!
		/// </summary>
		/// <returns>The current parsed folder</returns>
		public Peru.Uri GetCurrentFolderUri() {
			return m_ActualUri;
		}


		/// <summary>
		/// Cancellation is checked before each cursor entry. The worker skips directories, URIs
		/// without the file scheme, and files the listener declines. Entries are only handed to the
		/// listener after the whole folder is listed and sorted.
		/// </summary>
		private void FillFileListThread(Object sender, DoWorkEventArgs e) {
			BackgroundWorker worker = (BackgroundWorker)sender;
			startParams _startParams = (startParams)e.Argument;
			Peru.Uri folderUri = _startParams.folder;

			if(folderUri != null) {
				IMainDirParserListener parserListener = _startParams.parserListener;
				if(parserListener != null) {

					Peru.FileObjectCursor cursor = FileSystemManager.CreateVirtualFolderContentsCursor(folderUri);
					List<Peru.Uri> fileNames = new List<Peru.Uri>();

					while(cursor != null && cursor.Next()) {
						if(worker.CancellationPending) {
							return;
						}
						System.GC.Collect();
						System.GC.WaitForPendingFinalizers();

						if(cursor.IsFile()) {
							Peru.Uri file = cursor.GetURI();
							if(file != null && utils.uriHasScheme(file, "file")) {
								if(parserListener.GuessCanHandleFile(file)) {
									fileNames.Add(file);
								}
							}
						}
					}

					// The stored setting picks the order, defaulting to 2. For example, 1 sorts
					// alphanumerically, 2 uses numeric-based order, and any other value keeps the
					// cursor's order.
					int sortMethod = MainWindow.Instance.LoadInt(GlobalDefines.REG_FILELIST_SORTMETHOD, 2);
					switch(sortMethod) {
						case 1:
							fileNames.Sort(AlphanumericStringComparer);
							break;
						case 2:
							fileNames.Sort(NumericBasedStringComparer);
							break;
					}

					// This loop has no cancellation check; the worker is passed to the listener
					// with each item.
					for(int i = 0; i < fileNames.Count(); i++) {
						parserListener.AddUribasedItem(fileNames[i], worker);
					}
				}
			}
		}

		/// <summary>
		/// Compares the full URI strings. Files in one folder share a prefix, so their names decide
		/// the order. A null URI or a missing comparer makes the pair compare equal.
		/// </summary>
		private static int NumericBasedStringComparer(Peru.Uri uri1, Peru.Uri uri2) {
			if(uri1 == null || uri2 == null || numericBasedStringComparer == null) {
				return 0;
			}
			string s1 = uri1.ToString();
			string s2 = uri2.ToString();
			return numericBasedStringComparer.CompareStrings(s1, s2);
		}

		private static int AlphanumericStringComparer(Peru.Uri uri1, Peru.Uri uri2) {
			if(uri1 == null || uri2 == null || alphanumericStringComparer == null) {
				return 0;
			}
			string s1 = uri1.ToString();
			string s2 = uri2.ToString();
			return alphanumericStringComparer.CompareStrings(s1, s2);
		}
	}
}
