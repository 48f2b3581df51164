/*
 * Draws a gray, 2-pixel line along the top or bottom edge of an adorned element to mark where a
 * dropped item would land. The constructor adds the adorner to the layer and Detach removes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace ConfigurationStudio
{
    /// <summary>
    /// Represents a Adorner for the insertion mark.
    /// </summary>
    public class InsertionAdorner : Adorner
    {
        /// <summary>
        /// The pen is frozen once in the static constructor and shared by every instance; a frozen
        /// pen cannot be changed afterwards.
        /// </summary>
        private static Pen _pen;
        private AdornerLayer _adornerLayer;
        /// <summary>
        /// This value is read only at render time, so changing it does not redraw the line by
        /// itself.
        /// </summary>
        public bool IsAboveItem { get; set; }

        static InsertionAdorner()
        {
            _pen = new Pen { Brush = Brushes.Gray, Thickness = 2 };
            _pen.Freeze();
        }

        public InsertionAdorner(UIElement adornedElement, AdornerLayer adornerLayer, bool isAboveItem)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;
            _adornerLayer.Add(this);
            IsAboveItem = isAboveItem;
            // Make this adorner really into an Adorner
            this.IsHitTestVisible = false;
        }

        /// <summary>
        /// Detach the Adorner from the AdornerLayer.
        /// </summary>
        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point startPoint = new Point();
            Point endPoint = new Point();

            double width = this.AdornedElement.RenderSize.Width;
            double height = this.AdornedElement.RenderSize.Height;

            endPoint.X = width;
            // When above, the line is drawn at y = 0; otherwise it is drawn at the element's
            // height, so a 200×30 item below gets a line from (0,30) to (200,30).
            if (this.IsAboveItem == false)
            {
                startPoint.Y = height;
                endPoint.Y = height;
            }

            drawingContext.DrawLine(_pen, startPoint, endPoint);
        }
    }
}
