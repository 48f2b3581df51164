/*
 * Shows a half-transparent copy of dragged data over an adorned element, rendered through a
 * DataTemplate, in that element's AdornerLayer. The constructor adds the adorner to the layer
 * immediately. Callers then pass mouse offsets to UpdatePosition, which asks the layer to call
 * GetDesiredTransform again. Detach removes the adorner from the layer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;

namespace ConfigurationStudio
{
    /// <summary>
    /// Represents a Adorner for the dragged data.
    /// </summary>
    public class DraggedAdorner : Adorner
    {
        /// <summary>
        /// This is the only visual child. It measures and arranges the templated content, so the
        /// adorner takes whatever size the template asks for.
        /// </summary>
        private ContentPresenter _contentPresenter;
        private AdornerLayer _adornerLayer;
        /// <summary>
        /// The offset is applied after the layer's own transform. Both values start at 0, so until
        /// the first real change the copy sits at the adorned element's origin.
        /// </summary>
        private double _X;
        private double _Y;

        public DraggedAdorner(object dragDropData, DataTemplate dragDropTemplate, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;
            _adornerLayer.Add(this);

            _contentPresenter = new ContentPresenter();
            _contentPresenter.Content = dragDropData;
            _contentPresenter.ContentTemplate = dragDropTemplate;
            _contentPresenter.Opacity = 0.7;
        }

        /// <summary>
        /// Updates the location of the adorner.
        /// </summary>
        /// <param name="X">The x-coordinates of the mouse.</param>
        /// <param name="Y">The y-coordinates of the mouse.</param>
        public void UpdatePosition(double X, double Y)
        {
            // The layer is refreshed only when the position actually changes; for example, two
            // calls with (10, 20) refresh it only once.
            if (_X != X || _Y != Y)
            {
                _X = X;
                _Y = Y;
                if (_adornerLayer != null)
                    _adornerLayer.Update(AdornedElement);
            }
        }

        /// <summary>
        /// Detach the Adorner from the AdornerLayer.
        /// </summary>
        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _contentPresenter.Measure(constraint);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// The index is ignored because there is exactly one child, which matches
        /// VisualChildrenCount.
        /// </summary>
        protected override Visual GetVisualChild(int index) { return _contentPresenter; }

        protected override int VisualChildrenCount { get { return 1; } }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The base transform is added first and the translation second, so the offset is added
            // on top of where the layer would place the adorner.
            result.Children.Add(new TranslateTransform(_X, _Y));
            return result;
        }
    }
}
