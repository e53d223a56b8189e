/*
 * Draws a time ruler of tick marks with time labels on a clipped canvas. setScale stores the scale
 * in pixels per time unit and recomputes the tick step. setOffset stores the horizontal scroll
 * offset, and both setters invalidate the visual so OnRender redraws. Ticks start at the first
 * step multiple at or after the offset; every tenth tick is long and labeled, the others are
 * short.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ash_Lang2;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using MovieStudio.Classes;

namespace MovieStudio.TimelinePanel
{
    /// <summary>
    /// A canvas drawing the time "ruler" below the timeline panel.
    /// </summary>
    public class TimelineCanvas : Canvas
    {
        #region Members

        private double m_fScale = 1;

        private double m_fOffset;

        private double m_fSteps = 10;

        // Values of the transparent/dark gradient pens
        private Pen renderPen;

        private Pen darkPen;

        private Pen transparentPen;

        #endregion Members

        #region Constructors

        public TimelineCanvas()
        {
            // Get the pens from the resources
            renderPen = (Pen)TryFindResource("TimelineCanvasFontPen");
            darkPen = (Pen)TryFindResource("TimelineCanvasFontDarkPen");
            transparentPen = (Pen)TryFindResource("TimelineCanvasFontTransparentPen");

            ClipToBounds = true;

            m_fOffset = 0;
            m_fScale = 1;
            m_fSteps = 10;

            RecalcDividers();

            SnapsToDevicePixels = true;
        }

        #endregion Constructors

        #region Methods

        public void setOffset(double fValue)
        {
            m_fOffset = fValue;
            InvalidateVisual();
        }

        public void setScale(double fValue)
        {
            m_fScale = 1 * fValue;
            RecalcDividers();
            InvalidateVisual();
        }

        private void RecalcDividers()
        {
            double[] dividers = new double[]
                                    {
                                        1, 
                                    2, 
                                    5
                                    };
            // Picks a 1-2-5 step from the scale. At scale 100, factor 100 gives power10 ceil(6)=6
            // and step 1*10^2=100; at scale 50, factor 200 gives power10 ceil(6.9)=7 and step
            // 2*10^2=200. Both yield ticks 10 pixels apart in OnRender. Above scale 10000 the
            // factor is clamped to 1, giving step 1.
            double factor = Math.Max(1, (10000.0 / m_fScale));
            int power10 = (int)Math.Ceiling(Math.Log10(factor) * 3);
            m_fSteps = dividers[power10 % 3] * Math.Pow(10, Math.Floor(power10 / 3.0));
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            double width = ActualWidth;
            double height = ActualHeight;

            if (width > 0)
            {
                String currentLangId = "en-us";
                if (AshLangManager.CurrentLanguage != null)
                {
                    currentLangId = AshLangManager.CurrentLanguage.FullID;
                }

                double stepWidth = (m_fSteps / 1000.0) * m_fScale;
                // start is the x of the first tick at a step multiple, and first is that tick's
                // index counted from zero: offset 25 with stepWidth 10 gives start 5 and first 3.
                double start = (stepWidth - (m_fOffset % stepWidth)) % stepWidth;
                int first = (int)Math.Ceiling(m_fOffset / stepWidth);

                GuidelineSet guidelinesSet = new GuidelineSet();
                guidelinesSet.GuidelinesY.Add(5);
                guidelinesSet.GuidelinesY.Add(6);
                guidelinesSet.GuidelinesY.Add(15);
                guidelinesSet.GuidelinesY.Add(14);
                guidelinesSet.GuidelinesY.Add(15);
                dc.PushGuidelineSet(guidelinesSet);
                int i = 0;
                // x is recomputed from i instead of being accumulated, so rounding does not build
                // up across ticks.
                for (double x = start; x <= width; x = (start + (stepWidth * i)))
                {
                    GuidelineSet guidelinesSet2 = new GuidelineSet();
                    guidelinesSet2.GuidelinesX.Add(x);
                    guidelinesSet2.GuidelinesX.Add(x - 0.5);
                    // Each tick pushes its own guideline set, popped at the end of the iteration,
                    // so the lines snap to device pixels; the outer set is popped after the loop.
                    dc.PushGuidelineSet(guidelinesSet2);

                    // Counting from zero keeps the long ticks at fixed times while scrolling, e.g.
                    // with first 3 the tick at i = 7 is labeled.
                    if ((i + first) % 10 == 0)
                    {
                        dc.DrawLine(renderPen, new Point(x, 0.0), new Point(x, 15.0));
                        // The dark line, half a pixel left and one pixel shorter, draws a shadow
                        // beside the tick.
                        dc.DrawLine(darkPen, new Point(x - 0.5, 0.0), new Point(x - 0.5, 14.0));

                        // The label time comes from the absolute position: x 5, offset 25 and
                        // scale 100 give 0.3.
                        double time = (x + m_fOffset) / m_fScale;
                        String sText = Classes.utils.FormatTimeString(time);

                        FormattedText ftext = Classes.utils.createTextObject(sText, currentLangId, 8, darkPen.Brush);
                        dc.DrawText(ftext, new Point(x - ftext.Width / 2 - 1, height - ftext.Height - 3 - 1));

                        // The text is drawn twice, the dark copy one pixel left and up, so the
                        // light copy on top gets a shadow.
                        FormattedText ftext2 = Classes.utils.createTextObject(sText, currentLangId, 8, renderPen.Brush);
                        dc.DrawText(ftext2, new Point(x - ftext.Width / 2 - 0, height - ftext.Height - 3 - 0));
                    }
                    else
                    {
                        dc.DrawLine(renderPen, new Point(x, 0.0), new Point(x, 6.0));
                        dc.DrawLine(darkPen, new Point(x - 0.5, 0.0), new Point(x - 0.5, 5.0));
                    }
                    dc.Pop();
                    ++i;
                }
                dc.Pop();
            }
        }
        #endregion Methods
    }
}
