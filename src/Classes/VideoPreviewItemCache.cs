/*
 * Stores preview data for video files as binary-serialized files in the application's video cache
 * folder. Long-term entries hold a whole VideoPreviewItem per source file, and short-term entries
 * hold one frame bitmap per source file and timestamp. Both are named by an MD5 hash of the
 * source's size, Uri and modification time, plus the timestamp for frames. Readers recompute the
 * same name and return null when no usable file exists. Cleanup walks the folder, removing
 * short-term files every time and long-term files by age; public methods are synchronized on the
 * single instance.
 */
using System;
using MovieStudio.Classes.AccordionItems;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using System.Windows.Media.Imaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using MovieStudio.Interop;
using Uri = Peru.Uri;

namespace MovieStudio.Classes
{
    class VideoPreviewItemCache
    {
        #region singleton

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private static VideoPreviewItemCache m_instance = null;
        private static Object m_instanceLock = new Object();
        public static VideoPreviewItemCache Instance
        {
            get
            {
                // Lazy creation under a lock, so concurrent first calls still share one instance.
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new VideoPreviewItemCache();
                    }
                    return m_instance;
                }
            }
        }

        private VideoPreviewItemCache()
        {
        }

        #endregion

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CleanupCache()
        {
            // Age 0 removes every long-term file along with all short-term files.
            cleanupCacheInt(0);
        }
        private static bool shouldItemBeDeleted(long nMaxAge, FileObjectCursor cursor)
        {
            // Zero disables the age test, so every long-term file qualifies.
            if (nMaxAge == 0)
            {
                return true;
            }
            long itemTimeMicros = cursor.GetModifiedTimeMicros();
            long currentTimeMicros = TimeManager.TimeMicros;
            long nDiff = currentTimeMicros - itemTimeMicros;
            // Example: with a maximum age of one day (86,400,000,000 µs), a file modified 25 hours
            // ago gives a difference of 90,000,000,000 and is deleted, while one modified 23 hours
            // ago is kept.
            return nDiff > nMaxAge;
        }
        private static void cleanupCacheInt(long nMaxAge)
        {
            Uri cacheURI = ((MovieStudio.App)(System.Windows.Application.Current)).VideoCacheBaseUri;
            using (FileObjectCursor cursor = FileSystemManager.CreateFolderContentsCursor(cacheURI, null))
            {
                // No cursor for the folder means there is nothing to clean.
                if (cursor == null)
                {
                    return;
                }
                while (cursor.Next())
                {
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                    if (cursor.IsFile())
                    {
                        Uri uri = cursor.GetURI();
                        // The file's extension is lowercased before comparing, so only lowercase
                        // GlobalDefines extensions can match. Young long-term files fall to the
                        // else branch, which does not match their extension, so they stay.
                        if (uri.FileExtension.ToLower().Equals(GlobalDefines.VideoCacheFileExtension) && shouldItemBeDeleted(nMaxAge, cursor))
                        {
                            Peru.System.DeleteFile(uri);
                        }
                        else if (uri.FileExtension.ToLower().Equals(GlobalDefines.VideoShortCacheFileExtension))
                        {
                            // Short-term frame files are removed on every cleanup, whatever their
                            // age.
                            Peru.System.DeleteFile(uri);
                        }
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CleanupCacheOldItems()
        {
            // Converts days to microseconds: days × 24 h × 60 min × 60 s × 1000 ms × 1000 µs.
            double nMaxAgeInMicros = GlobalDefines.MaxVideoFileCacheAgeDays * 24 * 60 * 60 * 1000 * 1000;
            cleanupCacheInt((long)nMaxAgeInMicros);
        }

        private Peru.Uri getCacheFileUri(Peru.Uri sourceURI, double fTimestamp, string sExtension)
        {
            long size = Peru.System.GetFileSize(sourceURI);
            Uri cacheBaseURI = ((MovieStudio.App)(System.Windows.Application.Current)).VideoCacheBaseUri;
            MD5 md5 = MD5.Create();

            string sHash;
            using (MemoryStream hashmapStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(hashmapStream))
                {
                    // Size, Uri text and modification time feed the hash, so a changed or replaced
                    // source gets a new name and its old entry is simply no longer found.
                    writer.Write(size);
                    writer.Write(sourceURI.ToString());
                    FileObject fileObject = FileSystemManager.GetFileObject(sourceURI);
                    // Without a file object the modification time is left out, and the name
                    // depends on size and Uri alone.
                    if (fileObject != null)
                    {
                        writer.Write(fileObject.GetModifiedTimeMicros());
                    }
                    // A negative timestamp, such as the -1 used for long-term entries, leaves the
                    // time out. Example: 2.5 seconds is written as 2500 milliseconds, so frames
                    // less than a millisecond apart share one file.
                    if (fTimestamp >= 0)
                    {
                        long timeMilliseconds = (long)(fTimestamp * 1000);
                        writer.Write(timeMilliseconds);
                    }
                    // Rewinds so the hash reads the bytes just written rather than starting at the
                    // end of the stream.
                    hashmapStream.Position = 0;
                    byte[] hash = md5.ComputeHash(hashmapStream);
                    // Gives 32 lowercase hex characters; the appended extension then separates
                    // long-term from short-term entries.
                    sHash = BitConverter.ToString(hash).Replace("-", "").ToLower();
                }
            }

            sHash += sExtension;

            Uri cacheFileURI = new Uri(cacheBaseURI, new Uri(sHash));
            return cacheFileURI;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CacheItem(VideoPreviewItem item)
        {
            // FileMode.Create replaces any existing entry for the same source.
            string sCacheFilePath = Pathes.UriToNativePath(getCacheFileUri(item.Uri, -1, GlobalDefines.VideoCacheFileExtension));
            using (FileStream stream = new FileStream(sCacheFilePath, FileMode.Create))
            {
                BinaryFormatter f = new BinaryFormatter();
                f.Serialize(stream, item);
                stream.Close();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void CacheShortTermItem(Uri uri, BitmapSource source, double fTimestamp)
        {
            // BitmapSource is wrapped because BinaryFormatter needs a serializable type.
            BitmapSourceSerializable serializableSource = new BitmapSourceSerializable(source);

            string sCacheFilePath = Pathes.UriToNativePath(getCacheFileUri(uri, fTimestamp, GlobalDefines.VideoShortCacheFileExtension));
            using (FileStream stream = new FileStream(sCacheFilePath, FileMode.Create))
            {
                BinaryFormatter f = new BinaryFormatter();
                f.Serialize(stream, serializableSource);
                stream.Close();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public BitmapSource GetShortTermCachedItem(Uri uri, double fTimestamp)
        {
            Peru.Uri cacheFileURI = getCacheFileUri(uri, fTimestamp, GlobalDefines.VideoShortCacheFileExtension);
            BitmapSourceSerializable img = null;
            try
            {
                if (Peru.System.FileExists(cacheFileURI))
                {
                    string sCacheFilePath = Pathes.UriToNativePath(cacheFileURI);
                    using (FileStream stream = new FileStream(sCacheFilePath, FileMode.Open))
                    {
                        BinaryFormatter f = new BinaryFormatter();
                        img = (BitmapSourceSerializable)f.Deserialize(stream);
                        stream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            // A missing file and a read or deserialization error both end here and return null.
            if (img == null)
            {
                return null;
            }
            return img.Source;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public VideoPreviewItem GetCachedItem(Uri uri)
        {
            Peru.Uri cacheFileURI = getCacheFileUri(uri, -1, GlobalDefines.VideoCacheFileExtension);
            VideoPreviewItem item = null;
            try
            {
                if (Peru.System.FileExists(cacheFileURI))
                {
                    string sCacheFilePath = Pathes.UriToNativePath(cacheFileURI);
                    using (FileStream stream = new FileStream(sCacheFilePath, FileMode.Open))
                    {
                        BinaryFormatter f = new BinaryFormatter();
                        item = (VideoPreviewItem)f.Deserialize(stream);
                        stream.Close();
                        // Items without a stored assembly name are accepted. Items stamped with a
                        // different full assembly name are deleted and reported as absent.
                        if (!string.IsNullOrWhiteSpace(item.AssemblyVersion))
                        {
                            if (!item.AssemblyVersion.Equals(System.Reflection.Assembly.GetExecutingAssembly().FullName))
                            {
                                // delete cache file written by another version
                                Peru.System.DeleteFile(cacheFileURI);
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception the method returns whatever item holds, which is null if
                // deserialization did not finish.
                log.Exception(ex);
            }
            return item;
        }
    }
}
