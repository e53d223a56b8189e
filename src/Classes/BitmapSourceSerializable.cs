/*
 * Lets a WPF image survive .NET serialization: the source field is excluded, and its pixels travel
 * as a JPEG byte buffer instead. Before serializing, the image is encoded at quality 80 into that
 * buffer; afterwards the buffer is cleared, and after deserializing it is decoded back into the
 * source and cleared. A null source leaves the buffer null, so it deserializes as null.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace MovieStudio.Classes
{
    [Serializable]
    public class BitmapSourceSerializable
    {
        [NonSerialized]
        protected BitmapSource m_source;
        public BitmapSource Source
        {
            get { return m_source; }
            set { m_source = value; }
        }

        private byte[] m_SerializedImageData;
        public BitmapSourceSerializable(BitmapSource source)
        {
            m_source = source;
        }

        [OnSerializing]
        public void createSerializableImageCacheField(StreamingContext context)
        {
            // Reset first so a null source serializes as no image rather than stale bytes from an
            // earlier pass.
            m_SerializedImageData = null;
            if( m_source != null )
            {
                using( MemoryStream memStream = new MemoryStream() )
                {
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    // JPEG is lossy, so each serialize round trip can slightly degrade the image.
                    encoder.QualityLevel = 80;
                    encoder.Frames.Add(BitmapFrame.Create(m_source));
                    encoder.Save(memStream);
    
                    m_SerializedImageData = memStream.ToArray();
                }
            }
        }

        [OnSerialized]
        public void cleanupSerializableCacheField(StreamingContext context)
        {
            m_SerializedImageData = null;
        }

        [OnDeserialized]
        public void createPreviewImageFromData(StreamingContext context)
        {
            if (m_SerializedImageData != null)
            {
                using (MemoryStream memStream = new MemoryStream(m_SerializedImageData, false))
                {
                    // BitmapCacheOption.OnLoad decodes the whole frame now, so the stream can be
                    // disposed right after this block.
                    JpegBitmapDecoder decoder = new JpegBitmapDecoder(memStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    m_source = decoder.Frames[0];
                }

                m_SerializedImageData = null;
            }
        }
    }
}
