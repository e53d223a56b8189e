namespace MovieStudio.Classes
{
    public class DisplaySettings
    {
        /// <summary>
        /// Frame rate is kept as numerator over denominator, the length of one frame in seconds, e.g.
        /// 1001/30000 for about 29.97 frames per second.
        /// </summary>
        public int FrameRateNum { set; get; }
        public int FrameRateDen { set; get; }
        public bool Is169 { set; get; }
        public bool IsPal { set; get; }

        /// <summary>
        /// The maximum width of preview videos
        /// </summary>
        public int MaxVideoWidth { set; get; }

        /// <summary>
        /// The maximum height of preview videos
        /// </summary>
        public int MaxVideoHeight { set; get; }
    }
}
