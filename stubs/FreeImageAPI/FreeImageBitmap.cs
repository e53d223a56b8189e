// Replacement for the FreeImage .NET wrapper's FreeImageBitmap: loads and scales an image through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace FreeImageAPI
{
    public enum FREE_IMAGE_FILTER
    {
        FILTER_BICUBIC,
    }

    /// <summary>
    /// An image loaded from a file, which can be scaled and handed out as a System.Drawing.Bitmap.
    /// </summary>
    public class FreeImageBitmap : IDisposable
    {
        private Bitmap m_bitmap;

        /// <summary>
        /// Loads the image into memory; the file is not kept open.
        /// </summary>
        public FreeImageBitmap(string filename)
        {
            using (Image image = Image.FromFile(filename))
            {
                m_bitmap = new Bitmap(image);
            }
        }

        public int Width
        {
            get
            {
                return m_bitmap.Width;
            }
        }

        public int Height
        {
            get
            {
                return m_bitmap.Height;
            }
        }

        /// <summary>
        /// Scales the image to newSize with bicubic interpolation.
        /// </summary>
        public bool Rescale(Size newSize, FREE_IMAGE_FILTER filter)
        {
            Bitmap scaled = new Bitmap(newSize.Width, newSize.Height);
            using (Graphics g = Graphics.FromImage(scaled))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                // Mirrored edge pixels keep the border from fading to transparent.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                g.DrawImage(m_bitmap, new Rectangle(0, 0, newSize.Width, newSize.Height),
                    0, 0, m_bitmap.Width, m_bitmap.Height, GraphicsUnit.Pixel, attributes);
            }
            m_bitmap.Dispose();
            m_bitmap = scaled;
            return true;
        }

        /// <summary>
        /// A copy of the image, owned by the caller.
        /// </summary>
        public Bitmap ToBitmap()
        {
            return new Bitmap(m_bitmap);
        }

        public void Dispose()
        {
            m_bitmap.Dispose();
        }
    }
}
