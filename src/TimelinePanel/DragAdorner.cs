/*
 * Draws a rounded rectangle that follows the pointer during drag and drop. The rectangle is either
 * a translucent green of a given size or painted with a VisualBrush of a timeline item. Each
 * constructor adds the adorner to its layer, and Destroy removes it. UpdatePosition stores the
 * pointer offsets. GetDesiredTransform applies them as a translation minus the grab point within
 * the element, so the image keeps the same spot under the pointer where it was grabbed.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MovieStudio.TimelinePanel
{
    #region Drag&Drop Helper

    /// <summary>
    /// Shows a transparent green rectangle or an image of an UI element as a Drag&Drop image.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private AdornerLayer m_AdornerLayer;
        private Rectangle m_child;
        private double m_leftOffset;
        private double m_topOffset;
        /// <summary>
        /// Point inside the dragged element where it was grabbed. It stays zero for the plain green
        /// rectangle.
        /// </summary>
        private double m_leftStartOffsetOnElement;
        private double m_topStartOffsetOnElement;

        public DragAdorner(AdornerLayer adornerLayer, double Width, double Height, double opacity)
            : base(adornerLayer)
        {
            m_leftStartOffsetOnElement = 0;
            m_topStartOffsetOnElement = 0;

            m_leftOffset = 0;
            m_topOffset = 0;

            m_AdornerLayer = adornerLayer;

            System.Windows.Media.SolidColorBrush rectangleBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
            rectangleBrush.Opacity = opacity;

            m_child = new Rectangle();
            m_child.RadiusX = 12;
            m_child.RadiusY = 12;
            // A negative width is clamped to 0, but the height is not clamped.
            m_child.Width = System.Math.Max(0, Width);
            m_child.Height = Height;
            m_child.Fill = rectangleBrush;

            // Adding the adorner in the constructor makes it visible at once, so the caller must
            // call Destroy to remove it.
            m_AdornerLayer.Add(this);
        }
        public DragAdorner(TimelineBaseItem adornedElement, AdornerLayer adornerLayer, double opacity, double leftStartOffsetOnElement, double topStartOffsetOnElement, double fObjectLength)
            : base(adornerLayer)
        {
            // necessary to get the actual size of the visual object
            adornedElement.UpdateLayout();

            m_leftStartOffsetOnElement = leftStartOffsetOnElement;
            m_topStartOffsetOnElement = topStartOffsetOnElement;

            m_leftOffset = 0;
            m_topOffset = 0;

            m_AdornerLayer = adornerLayer;

            // A VisualBrush paints the element as it currently looks rather than a fixed snapshot.
            VisualBrush v = new VisualBrush(adornedElement);
            v.Opacity = opacity;

            m_child = new Rectangle();
            m_child.RadiusX = 12;
            m_child.RadiusY = 12;
            m_child.Width = System.Math.Max(0, fObjectLength);
            // The width comes from fObjectLength and the height from PreferredHeight, not from the
            // element's measured size.
            m_child.Height = adornedElement.PreferredHeight;
            m_child.Fill = v;

            m_AdornerLayer.Add(this);
        }

        /// <summary>
        /// The adorner's size is the desired size of its single rectangle.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            m_child.Measure(constraint);
            return m_child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            m_child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// The index is ignored because VisualChildrenCount is 1, so the rectangle is the only
        /// child.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return m_child;
        }

        public Vector GetInitialOffset()
        {
            return new Vector(
                m_leftStartOffsetOnElement,
                m_topStartOffsetOnElement);
        }
        /// <summary>
        /// Example: offsets 200,50 with a grab point of 30,10 give a top-left corner at 170,40.
        /// </summary>
        public Point GetScreenPosition()
        {
            return new Point(
                m_leftOffset - m_leftStartOffsetOnElement, 
                m_topOffset - m_topStartOffsetOnElement);
        }
        public void UpdatePosition(double left, double top)
        {
            m_leftOffset = left;
            m_topOffset = top;
            if (m_AdornerLayer != null)
            {
                // The layer was passed to the base as the adorned element, so this refreshes the
                // adorners on the layer and applies the new transform.
                m_AdornerLayer.Update(AdornedElement);
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            // The base transform is applied first, then the same translation that
            // GetScreenPosition computes.
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(
                    m_leftOffset - m_leftStartOffsetOnElement,
                    m_topOffset - m_topStartOffsetOnElement));
            return result;
        }
        public void Destroy()
        {
            // After removal the adorner is no longer drawn, and UpdatePosition then has nothing
            // visible to move.
            m_AdornerLayer.Remove(this);
        }

        /// <summary>
        /// Must agree with GetVisualChild, which always returns the rectangle.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }
    }
    #endregion
}
