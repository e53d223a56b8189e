// Stand-in for the program's native still renderer: it composes nothing and gives a blank picture of the asked size.
using System;

namespace MovieStudio.Interop.StillPreview
{
    public static class StillPreview
    {
        /// <summary>
        /// The frame of the items at the time (seconds), as a blank picture of width x height
        /// pixels; null for a size below one pixel.
        /// </summary>
        public static Video.VideoPicture CreatePicture(ItemData.ItemData[] items, double fTime, double fWidth, double fHeight)
        {
            int nWidth = (int)Math.Round(fWidth);
            int nHeight = (int)Math.Round(fHeight);
            if (nWidth < 1 || nHeight < 1)
            {
                return null;
            }
            return new Video.VideoPicture(nWidth, nHeight, fTime);
        }
    }
}
