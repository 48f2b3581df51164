/*
 * Lets WPF elements act as drag sources and drop targets through attached properties, with the
 * decisions about what may be dragged or dropped left to delegates that callers attach to the same
 * elements. Setting IsDragSource, IsDropTarget or AutoScrollOnDrag hooks the element's mouse or
 * drag events to one shared instance, so all drags in the process share one set of drag-state
 * fields. A drag starts in the mouse-move handler once the CanDrag delegate agrees and the pointer
 * has moved past the system drag distance. The payload and the custom data travel in a DataObject
 * under two named formats. While the drag runs, window-level handlers move a DraggedAdorner with
 * the pointer, drop-target handlers call DecideDropTarget to draw an InsertionAdorner, and on drop
 * the Drop delegate receives the target item, the side and the insert target.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace ConfigurationStudio {
    /// <summary>
    /// The instance is not exposed: only the static attached-property change callbacks reach it,
    /// through Instance, to attach its instance handlers.
    /// </summary>
    public class DragDropHelper {
        #region private members

        /// <summary>
        /// Created lazily by Instance on first use and never replaced, so every registered element
        /// shares the drag-state fields below.
        /// </summary>
        private static DragDropHelper instance = null;

        /// <summary>
        /// Both formats are registered by name, and the DataObject is filled and read by that name,
        /// so drop targets must read the same format names to find the payload.
        /// </summary>
        private static DataFormat _dragDropDataFormat = DataFormats.GetDataFormat("DragDropData");
        private static DataFormat _customDragDropDataFormat = DataFormats.GetDataFormat("CustomDragDropData");

        #region drag state

        /// <summary>
        /// Mouse positions and the source position are all relative to _topWindow, so they can be
        /// subtracted from one another directly.
        /// </summary>
        private Point _initialMousePosition;
        private Point _initialSourcePosition;
        private Point _curMousePosition;
        /// <summary>
        /// Offset of the source content inside the source control, later shifted when the source
        /// moves during the drag; ShowDraggedAdorner adds it to the pointer delta.
        /// </summary>
        private Point _sourceOffset;
        /// <summary>
        /// DataContext of the pressed source element; null means no drag is pending, and several
        /// handlers reset it to null to cancel one.
        /// </summary>
        private object _draggedData;
        /// <summary>
        /// DataContext of the current drop-target control, set in DecideDropTarget and passed as
        /// dropObject to the CanDrop and Drop delegates.
        /// </summary>
        private object _targetItem;
        /// <summary>
        /// Item chosen by the CanDrop delegate as the insert point; when non-null, DecideDropTarget
        /// looks up its container so the insertion line can be drawn on it.
        /// </summary>
        private object _insertTarget;

        /// <summary>
        /// Kept between calls so ShowDraggedAdorner only creates the adorner once per drag and then
        /// only moves it.
        /// </summary>
        private DraggedAdorner _draggedAdorner;
        private InsertionAdorner _insertionAdorner;
        /// <summary>
        /// Window holding the source element, found on mouse down; it receives temporary drag
        /// handlers for the length of one DoDragDrop call.
        /// </summary>
        private Window _topWindow;

        /// <summary>
        /// _sourceControl is the element the mouse went down on; _targetControl is the last drop
        /// target that raised a drag event.
        /// </summary>
        private FrameworkElement _sourceControl;
        private FrameworkElement _targetControl;
        /// <summary>
        /// Container the insertion line is drawn on, either the target control itself or the
        /// container of _insertTarget.
        /// </summary>
        private FrameworkElement _insertControl;
        /// <summary>
        /// True when the pointer is in the upper half of the target control; the CanDrop delegate
        /// may overwrite it because it is passed by ref.
        /// </summary>
        private bool _isInFirstHalf;

        #endregion

        #endregion

        #region Singleton

        /// <summary>
        /// Lazy creation without locking; all callers here are dependency-property callbacks and UI
        /// event handlers.
        /// </summary>
        static DragDropHelper Instance { get { if (instance == null) { instance = new DragDropHelper(); } return instance; } }

        #endregion

        #region public members

        #region data formats

        public static DataFormat DragDropDataFormat { get { return _dragDropDataFormat; } }

        public static DataFormat CustomDragDropDataFormat { get { return _customDragDropDataFormat; } }

        #endregion

        #region attached properties

        #region IsDragSource

        /// <summary>
        /// IsDragSource Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(Boolean), typeof(DragDropHelper), new UIPropertyMetadata(false, DragSourceChanged));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static Boolean GetIsDragSource(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsDragSourceProperty);
        }
        public static void SetIsDragSource(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }
        /// <summary>
        /// The property system only calls this when the value actually changes, so one element
        /// never gets the handlers attached twice by setting true again.
        /// </summary>
        private static void DragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = obj as UIElement;
            if (uiElement != null)
            {
                // Equals boxes the comparison, so a null or non-bool value falls into the else
                // branch and detaches the handlers.
                if (Equals(e.NewValue, true))
                {
                    uiElement.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
                    uiElement.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    uiElement.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
                }
                else
                {
                    uiElement.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
                    uiElement.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    uiElement.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
                }
            }
        }
        #endregion

        #region IsDropTarget

        /// <summary>
        /// IsDropTarget Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(Boolean), typeof(DragDropHelper), new UIPropertyMetadata(false, DropTargetChanged));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static Boolean GetIsDropTarget(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(IsDropTargetProperty);
        }
        public static void SetIsDropTarget(DependencyObject obj, Boolean value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }
        /// <summary>
        /// Besides hooking the four drag events, this toggles AllowDrop, which WPF requires before
        /// it raises any drag events on the element.
        /// </summary>
        private static void DropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = obj as UIElement;
            if (uiElement != null)
            {
                if (Equals(e.NewValue, true))
                {
                    // AllowDrop is forced on here and off in the else branch, overriding any value
                    // set on the element before.
                    uiElement.AllowDrop = true;
                    uiElement.DragEnter += Instance.DropTarget_DragEnter;
                    uiElement.DragOver += Instance.DropTarget_DragOver;
                    uiElement.DragLeave += Instance.DropTarget_DragLeave;
                    uiElement.Drop += Instance.DropTarget_Drop;
                }
                else
                {
                    uiElement.AllowDrop = false;
                    uiElement.DragEnter -= Instance.DropTarget_DragEnter;
                    uiElement.DragOver -= Instance.DropTarget_DragOver;
                    uiElement.DragLeave -= Instance.DropTarget_DragLeave;
                    uiElement.Drop -= Instance.DropTarget_Drop;
                }
            }
        }
        #endregion

        #region DragDropTemplate

        /// <summary>
        /// DragDropTemplate Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragDropTemplateProperty =
            DependencyProperty.RegisterAttached("DragDropTemplate", typeof(DataTemplate), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DataTemplate GetDragDropTemplate(DependencyObject obj)
        {
            //if template selector is selected return template from template selector
            var template = (DataTemplate)obj.GetValue(DragDropTemplateProperty);
            // An explicit template wins; the selector is only asked when no template is set on the
            // element.
            var templateSelector = (DataTemplateSelector)obj.GetValue(DragDropTemplateSelectorProperty);
            if (template == null && templateSelector != null)
            {
                // The selector is given the current drag payload and source control, not obj, so
                // it gives a useful answer only while a drag is being prepared or run.
                template = templateSelector.SelectTemplate(Instance._draggedData, Instance._sourceControl);
            }

            return template;
        }
        public static void SetDragDropTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DragDropTemplateProperty, value);
        }
        #endregion

        #region DragDropTemplateSelector

        /// <summary>
        /// DragDropTemplateSelector Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragDropTemplateSelectorProperty =
            DependencyProperty.RegisterAttached("DragDropTemplateSelector", typeof(DataTemplateSelector), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DataTemplateSelector GetDragDropTemplateSelector(DependencyObject obj)
        {
            return (DataTemplateSelector)obj.GetValue(DragDropTemplateSelectorProperty);
        }
        public static void SetDragDropTemplateSelector(DependencyObject obj, DataTemplateSelector value)
        {
            obj.SetValue(DragDropTemplateSelectorProperty, value);
        }
        #endregion

        #region CanDragDelegate

        /// <summary>
        /// Called on every mouse move with the button held, before the distance check; returning
        /// true with allowed effects lets the drag start, and customData is carried with the
        /// payload.
        /// </summary>
        public delegate bool CanDragDelegate(object dragObject, out object customData, out DragDropEffects allowedEffects);
        /// <summary>
        /// CanDragDelegate Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty CanDragDelegateProperty =
            DependencyProperty.RegisterAttached("CanDragDelegate", typeof(CanDragDelegate), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static CanDragDelegate GetCanDragDelegate(DependencyObject obj)
        {
            return (CanDragDelegate)obj.GetValue(CanDragDelegateProperty);
        }
        public static void SetCanDragDelegate(DependencyObject obj, CanDragDelegate value)
        {
            obj.SetValue(CanDragDelegateProperty, value);
        }
        #endregion

        #region CanDropDelegate

        /// <summary>
        /// Called with the payload, the target's DataContext and the custom data; it can flip the
        /// side through insertBefore, set e.Effects, and name an insertTarget to draw the insertion
        /// line on.
        /// </summary>
        public delegate bool CanDropDelegate(object dragObject, object dropObject, object customData, DragEventArgs e, ref bool insertBefore, out object insertTarget);
        /// <summary>
        /// CanDropDelegate Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty CanDropDelegateProperty =
            DependencyProperty.RegisterAttached("CanDropDelegate", typeof(CanDropDelegate), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static CanDropDelegate GetCanDropDelegate(DependencyObject obj)
        {
            return (CanDropDelegate)obj.GetValue(CanDropDelegateProperty);
        }
        public static void SetCanDropDelegate(DependencyObject obj, CanDropDelegate value)
        {
            obj.SetValue(CanDropDelegateProperty, value);
        }
        #endregion

        #region DropDelegate

        /// <summary>
        /// Called once on a successful drop with the values DecideDropTarget worked out at the drop
        /// point.
        /// </summary>
        public delegate void DropDelegate(object dragObject, object dropObject, object customData, DragEventArgs e, bool insertBefore, object insertTarget);
        /// <summary>
        /// DropDelegate Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DropDelegateProperty =
            DependencyProperty.RegisterAttached("DropDelegate", typeof(DropDelegate), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DropDelegate GetDropDelegate(DependencyObject obj)
        {
            return (DropDelegate)obj.GetValue(DropDelegateProperty);
        }
        public static void SetDropDelegate(DependencyObject obj, DropDelegate value)
        {
            obj.SetValue(DropDelegateProperty, value);
        }

        #endregion

        #region DragDropFinishedDelegate

        /// <summary>
        /// Called with no arguments on the source side after DoDragDrop returns, whether or not
        /// anything was dropped.
        /// </summary>
        public delegate void DragDropFinishedDelegate();
        /// <summary>
        /// DragDropFinishedDelegate Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragDropFinishedDelegateProperty =
            DependencyProperty.RegisterAttached("DragDropFinishedDelegate", typeof(DragDropFinishedDelegate), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DragDropFinishedDelegate GetDragDropFinishedDelegate(DependencyObject obj)
        {
            return (DragDropFinishedDelegate)obj.GetValue(DragDropFinishedDelegateProperty);
        }
        public static void SetDragDropFinishedDelegate(DependencyObject obj, DragDropFinishedDelegate value)
        {
            obj.SetValue(DragDropFinishedDelegateProperty, value);
        }

        #endregion

        #region DragEnterProperty

        /// <summary>
        /// DragEnter Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragEnterProperty =
            DependencyProperty.RegisterAttached("DragEnter", typeof(DragEventHandler), typeof(DragDropHelper), new UIPropertyMetadata(null));
        /// <summary>
        /// Unlike the delegates above, DragEnter, DragOver and DragLeave are plain handlers the
        /// drop-target handlers invoke first, before their own logic.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DragEventHandler GetDragEnter(DependencyObject obj)
        {
            return (DragEventHandler)obj.GetValue(DragEnterProperty);
        }
        public static void SetDragEnter(DependencyObject obj, DragEventHandler value)
        {
            obj.SetValue(DragEnterProperty, value);
        }
        #endregion

        #region DragOverProperty

        /// <summary>
        /// DragOver Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragOverProperty =
            DependencyProperty.RegisterAttached("DragOver", typeof(DragEventHandler), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DragEventHandler GetDragOver(DependencyObject obj)
        {
            return (DragEventHandler)obj.GetValue(DragOverProperty);
        }
        public static void SetDragOver(DependencyObject obj, DragEventHandler value)
        {
            obj.SetValue(DragOverProperty, value);
        }
        #endregion

        #region DragLeaveProperty

        /// <summary>
        /// DragLeave Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragLeaveProperty =
            DependencyProperty.RegisterAttached("DragLeave", typeof(DragEventHandler), typeof(DragDropHelper), new UIPropertyMetadata(null));
        [AttachedPropertyBrowsableForType(typeof(UIElement))]
        public static DragEventHandler GetDragLeave(DependencyObject obj)
        {
            return (DragEventHandler)obj.GetValue(DragLeaveProperty);
        }
        public static void SetDragLeave(DependencyObject obj, DragEventHandler value)
        {
            obj.SetValue(DragLeaveProperty, value);
        }
        #endregion

        #region AutoScrollOnDrag
        /// <summary>
        /// AutoScrollOnDrag Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty AutoScrollOnDragProperty =
            DependencyProperty.RegisterAttached("AutoScrollOnDrag", typeof(bool), typeof(DragDropHelper),
            new PropertyMetadata(false, AutoScrollOnDragChanged));
        [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
        public static bool GetAutoScrollOnDrag(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollOnDragProperty);
        }
        public static void SetAutoScrollOnDrag(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollOnDragProperty, value);
        }
        /// <summary>
        /// Only hooks PreviewDragOver, so scrolling happens during any drag over the container,
        /// also for drags this helper did not start.
        /// </summary>
        private static void AutoScrollOnDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = d as FrameworkElement;
            if (container != null)
            {
                if (Equals(e.NewValue, true))
                {
                    container.PreviewDragOver += Instance.Container_PreviewDragOver;
                }
                else
                {
                    container.PreviewDragOver -= Instance.Container_PreviewDragOver;
                }
            }
        }

        /// <summary>
        /// Scrolls the first ScrollViewer found inside the container when the pointer is within 20
        /// pixels of its top or bottom edge, by up to 15 pixels per DragOver event, clamped so it
        /// does not go past either end.
        /// </summary>
        private void Container_PreviewDragOver(object sender, DragEventArgs e)
        {
            // tolerance is the band height at each edge; offset is the step per event.
            double tolerance = 20;
            double offset = 15;

            var container = sender as FrameworkElement;
            if (container != null)
            {
                var scrollViewer = Utilities.FindVisualChild<ScrollViewer>(container);
                if (scrollViewer != null)
                {
                    double y = e.GetPosition(container).Y;
                    // Example: y=10 with VerticalOffset 8 takes this branch, offset becomes -8,
                    // and the view scrolls to 0 instead of to -7.
                    if (y < tolerance)
                    {
                        // we are at the top of the Grid
                        // scroll up
                        if (offset > scrollViewer.VerticalOffset)
                        {
                            // With VerticalOffset 0 this gives 0, which the check further down
                            // turns into no scroll.
                            offset = -scrollViewer.VerticalOffset;
                        }
                        else
                        {
                            offset = -offset;
                        }
                    }
                    else if (y > container.ActualHeight - tolerance)
                    {
                        // we are at the bottom of the Grid
                        // scroll down
                        if (offset > (scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset))
                        {
                            // Example: ScrollableHeight 100 and VerticalOffset 95 clamp the step
                            // to 5, landing exactly on the bottom.
                            offset = scrollViewer.ScrollableHeight - scrollViewer.VerticalOffset;
                        }
                    }
                    else
                    {
                        // we are not at the top or bottom of the list
                        return;
                    }

                    // Skips the call when already at the top or bottom end.
                    if (offset != 0)
                    {
                        // scroll
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
                    }
                }
            }
        }
        #endregion

        #endregion

        #endregion

        #region private methods

        #region drag source event handlers

        /// <summary>
        /// Prepares a possible drag: records the source, its window, the mouse position and the
        /// DataContext, but starts nothing; the drag only begins in the mouse-move handler.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // in case that this click is the start of a 
            // drag/drop gesture, save the start point
            _sourceControl = (FrameworkElement)sender;
            // The nearest ItemsControl above the source supplies the template the dragged adorner
            // will use.
            var itemsControl = Utilities.FindVisualParent<ItemsControl>(_sourceControl);

            // A double click clears the pending data, so the second press of a double click can
            // never start a drag.
            if (e.ClickCount == 1)
            {
                // just a single click, save the start point
                _topWindow = Window.GetWindow(_sourceControl);
                // Saved relative to the window so later pointer positions from PreviewMouseMove
                // and PreviewDrag events can be subtracted from it.
                _initialMousePosition = e.GetPosition(_topWindow);

                //get data context from source control
                if (_sourceControl != null) { _draggedData = _sourceControl.DataContext; }
                else { _draggedData = null; }

                //save item template
                if (itemsControl != null)
                {
                    // Writes the items control's template onto the source element, replacing any
                    // DragDropTemplate set there before; the selector is copied only when there is
                    // no ItemTemplate.
                    if (itemsControl.ItemTemplate != null) { SetDragDropTemplate(_sourceControl, itemsControl.ItemTemplate); }
                    else if (itemsControl.ItemTemplateSelector != null) { SetDragDropTemplateSelector(_sourceControl, itemsControl.ItemTemplateSelector); }
                }
            }
            else
            {
                // reset data, because this is not a drag event
                _draggedData = null;
            }
        }

        /// <summary>
        /// Releasing the button without enough movement ends the gesture, so the next mouse move
        /// will not start a drag.
        /// </summary>
        private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // reset data, because user may have started a
            // drag event and released the mouse button without
            // moving
            this._draggedData = null;
        }

        //layout updated for source control
        private void DragSource_LayoutUpdated(object sender, EventArgs e)
        {
            //check if source control is set
            if (_sourceControl != null)
            {
                //get location of source control
                Point pt = _sourceControl.TranslatePoint(new Point(0, 0), _topWindow);

                //check if position changed
                if (!pt.Equals(_initialSourcePosition))
                {
                    //keep track of sourceOffset when scrolling within the sourceControl
                    _sourceOffset.Offset(_initialSourcePosition.X - pt.X, _initialSourcePosition.Y - pt.Y);

                    //update source location
                    _initialSourcePosition = pt;

                    //update draggedadorner position
                    ShowDraggedAdorner(_curMousePosition);
                }
            }
        }

        // if the user is pressing the left mouse button and
        // has moved the mouse more than the threshold distance,
        // start a drag/drop operation
        private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // save current mouse position
            this._curMousePosition = e.GetPosition(_topWindow);
            // Holds the first ContentPresenter in the source, used only to measure where the
            // content sits inside the source.
            FrameworkElement dragItem = null;

            // A move with the button up, or with no pending data, clears the data so a later press
            // is required to drag.
            if (e.LeftButton == MouseButtonState.Pressed && _draggedData != null)
            {
                object customData = null;
                CanDragDelegate canDrag = null;
                DragDropFinishedDelegate dragFinished = null;

                if (_sourceControl != null)
                {
                    // Both delegates are read from the source element, so each drag source can
                    // have its own drag rules and finish callback.
                    canDrag = GetCanDragDelegate(_sourceControl);
                    dragFinished = GetDragDropFinishedDelegate(_sourceControl);
                }

                //can drag
                DragDropEffects allowedEffects;
                // The CanDrag delegate runs before the distance test, and a missing delegate means
                // the element never starts a drag. Example: a press at (100,50) and a move to
                // (103,50) does not start a drag with the usual 4-pixel minimum, while a move to
                // (104,50) does.
                if (canDrag != null && canDrag(_draggedData, out customData, out allowedEffects)
                    && ((Math.Abs(_curMousePosition.X - _initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(_curMousePosition.Y - _initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance)))
                {
                    //save initial position
                    _initialSourcePosition = _sourceControl.TranslatePoint(new Point(0, 0), _topWindow);

                    //check for source size changes
                    _sourceControl.LayoutUpdated += DragSource_LayoutUpdated;

                    //get offset of content within source control to keep drag item at previous position
                    dragItem = Utilities.FindVisualChild<ContentPresenter>(_sourceControl);
                    // If no ContentPresenter exists, _sourceOffset keeps its earlier value.
                    if (dragItem != null) { _sourceOffset = dragItem.TranslatePoint(new Point(0, 0), _sourceControl); }

                    // create the drag/drop data
                    var data = new DataObject(_dragDropDataFormat.Name, _draggedData);
                    // The custom data is stored even when null, under its own format, so drop
                    // handlers read both formats separately.
                    data.SetData(_customDragDropDataFormat.Name, customData);

                    // The window becomes a drop target for the length of the drag so its preview
                    // handlers can follow the pointer outside the source; the old value is put
                    // back after the drag.
                    bool lastAllowDrop = _topWindow.AllowDrop;
                    //also set topwindow to droptarget to allow dragging outside the current control
                    _topWindow.AllowDrop = true;
                    //register event handlers for updating adorner position
                    _topWindow.PreviewDragEnter += TopWindow_PreviewDragEnter;
                    // Preview handlers run on the window before any element below it, so the
                    // dragged adorner moves even over elements that are not drop targets.
                    _topWindow.PreviewDragOver += TopWindow_PreviewDragOver;
                    _topWindow.PreviewDragLeave += TopWindow_PreviewDragLeave;

                    //disable default handling
                    _topWindow.DragEnter += TopWindow_DragEnter;
                    // These bubbling handlers only run when no drop target below has marked the
                    // event handled, so they turn every area without an accepting target into a
                    // no-drop area.
                    _topWindow.DragOver += TopWindow_DragOver;

                    // start drag/drop operation
                    DragDrop.DoDragDrop(sender as DependencyObject, data, allowedEffects);

                    //remove dragadorner
                    RemoveDraggedAdorner();
                    //re enable dragging
                    _topWindow.AllowDrop = lastAllowDrop;

                    //unregister event handlers for updating adorner position
                    _topWindow.PreviewDragEnter -= TopWindow_PreviewDragEnter;
                    // Must mirror the subscriptions made before DoDragDrop, or the window would
                    // keep reacting to later drags.
                    _topWindow.PreviewDragOver -= TopWindow_PreviewDragOver;
                    _topWindow.PreviewDragLeave -= TopWindow_PreviewDragLeave;
                    _topWindow.DragEnter -= TopWindow_DragEnter;
                    _topWindow.DragOver -= TopWindow_DragOver;

                    // reset data
                    this._draggedData = null;

                    //remove sourcecontrol event handler
                    if (_sourceControl != null)
                    {
                        // LayoutUpdated is raised for layout passes anywhere, so it has to be
                        // removed here or it would keep moving an adorner for a finished drag.
                        _sourceControl.LayoutUpdated -= DragSource_LayoutUpdated;
                        // Clearing the source also stops GetDragDropTemplate's selector path from
                        // using stale state.
                        _sourceControl = null;
                    }

                    //items dragged, call finished event
                    if (dragFinished != null) { dragFinished(); }
                }
            }
            else
            {
                // reset data
                this._draggedData = null;
            }
        }

        #endregion

        #region drop target event handlers

        // on drag enter, activate the highlighting
        // and check if we can drop
        private void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            // The sender is cast directly, so a drop target must be a FrameworkElement; the cast
            // throws for other UIElements.
            _targetControl = (FrameworkElement)sender;

            //check if the dragenter event was handled before
            DragEventHandler dragEnter = GetDragEnter(_targetControl);
            // The caller's handler runs first, but DecideDropTarget then resets e.Effects to None,
            // so the CanDrop delegate sets the final effect.
            if (dragEnter != null) { dragEnter(sender, e); }

            //if target is found show insertion adorner
            bool canInsert;
            // On success the event is marked handled, which keeps the window's DragEnter handler
            // from forcing the effect back to None.
            if (DecideDropTarget(e, out canInsert))
            {
                // An old line is removed before a new one is made, so only one insertion line
                // exists at a time.
                if (canInsert) { RemoveInsertionAdorner(); CreateInsertionAdorner(); }
                e.Handled = true;
            }
        }

        // on drag over, update the adorner position
        // and check if we can drop
        private void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            // DragOver fires repeatedly while the pointer moves, so this handler recomputes the
            // target and side each time.
            _targetControl = (FrameworkElement)sender;

            //check if the dragover event was handled before
            DragEventHandler dragOver = GetDragOver(_targetControl);
            if (dragOver != null) { dragOver.Invoke(sender, e); }

            //if target is found show insertion adorner
            bool canInsert;
            if (DecideDropTarget(e, out canInsert))
            {
                if (canInsert)
                {
                    // Creates the line on first need, or anew when the insert control changed,
                    // then moves it to the current side.
                    if (_insertionAdorner != null && _insertionAdorner.AdornedElement != _insertControl) { RemoveInsertionAdorner(); }
                    // After the removal above this creates a line on the new insert control; when
                    // nothing changed the existing line is kept and only moved.
                    if (_insertionAdorner == null) { CreateInsertionAdorner(); }
                    UpdateInsertionAdornerPosition();
                }
                else
                {
                    RemoveInsertionAdorner();
                }
                e.Handled = true;
            }
            else
            {
                // A refused position shows no line.
                RemoveInsertionAdorner();
            }
        }

        // on drag leave, remove the adorner
        private void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            // The caller's DragLeave handler runs before the line is removed.
            _targetControl = (FrameworkElement)sender;

            // inform the drag leave event is changed
            DragEventHandler dragLeave = GetDragLeave(_targetControl);
            if (dragLeave != null) { dragLeave.Invoke(sender, e); }

            //remove the adorner
            RemoveInsertionAdorner();
            // Marked handled so the event does not bubble to an outer drop target.
            e.Handled = true;
        }

        // on drop, move the item between collections
        private void DropTarget_Drop(object sender, DragEventArgs e)
        {
            // The DragOver state may be out of date, so the target is set again from the sender
            // raising Drop.
            _targetControl = (FrameworkElement)sender;

            // get the drag/drop data 
            var dragData = e.Data.GetData(_dragDropDataFormat.Name);
            var customData = e.Data.GetData(_customDragDropDataFormat.Name);

            //get delegate to work on drop
            DropDelegate drop = GetDropDelegate(_targetControl);
            bool canInsert;
            // The target, side and insert target are decided once more at the drop point, and the
            // Drop delegate only runs when CanDrop agrees; a refused drop only removes the
            // adorners.
            if (DecideDropTarget(e, out canInsert))
            {
                // _targetItem, _isInFirstHalf and _insertTarget come from the DecideDropTarget
                // call just above, not from the last DragOver.
                if (drop != null) { drop(dragData, _targetItem, customData, e, _isInFirstHalf, _insertTarget); }
                e.Handled = true;
            }

            //remove adorners
            RemoveDraggedAdorner();
            // Both adorners go away whether or not the drop was accepted.
            RemoveInsertionAdorner();
        }
        #endregion

        #region target top window event handlers
        //show the dragged adorner when target is a different control
        private void TopWindow_PreviewDragEnter(object sender, DragEventArgs e)
        {
            //save current mouse position
            _curMousePosition = e.GetPosition(_topWindow);
            // The position is stored in _curMousePosition as well, so DragSource_LayoutUpdated can
            // redraw the adorner at the last pointer position when the source moves.
            ShowDraggedAdorner(_curMousePosition);
        }
        //update position of dragged adorner when target is a different control
        private void TopWindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            //save current mouse position
            _curMousePosition = e.GetPosition(_topWindow);
            ShowDraggedAdorner(_curMousePosition);
        }
        //remove dragged adorner
        private void TopWindow_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // The adorner is removed when the pointer leaves the window; a later PreviewDragEnter
            // creates it again.
            RemoveDraggedAdorner();
        }
        //disable dragenter
        private void TopWindow_DragEnter(object sender, DragEventArgs e)
        {
            // Runs only when no drop target handled the event, and marks the position as not
            // droppable.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }
        //disable dragover
        private void TopWindow_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }
        #endregion

        #region drag adorner
        //visualize the dragged object
        private void ShowDraggedAdorner(Point currentPosition)
        {
            //update dragged adorner
            if (_draggedAdorner == null)
            {
                // create the adorner on the topmost adorner layer
                AdornerLayer adornerLayer = null;
                // Walks outward through nested adorner layers: each pass asks for the layer above
                // the parent of the last one, so the loop ends on the outermost layer and the
                // adorner is drawn above nested scroll regions.
                for (Visual v = AdornerLayer.GetAdornerLayer(_sourceControl); v != null; v = AdornerLayer.GetAdornerLayer(VisualTreeHelper.GetParent(v) as Visual))
                {
                    adornerLayer = v as AdornerLayer;
                }
                if (adornerLayer != null)
                {
                    // Without an adorner layer no adorner is created, and each later call tries
                    // again.
                    _draggedAdorner = new DraggedAdorner(_draggedData, GetDragDropTemplate(_sourceControl), _sourceControl, adornerLayer);
                }
            }

            //update position
            if (_draggedAdorner != null)
            {
                // Moves the adorner by the pointer's travel since mouse down plus the content
                // offset. Example: mouse down at (100,50), pointer now at (130,80), _sourceOffset
                // (4,2) gives (34,32).
                _draggedAdorner.UpdatePosition(currentPosition.X - this._initialMousePosition.X + _sourceOffset.X,
                                    currentPosition.Y - this._initialMousePosition.Y + _sourceOffset.Y);
            }
        }

        //remove and clear dragged adorner
        private void RemoveDraggedAdorner()
        {
            if (_draggedAdorner != null)
            {
                this._draggedAdorner.Detach();
                this._draggedAdorner = null;
            }
        }
        #endregion

        #region insertion adorner

        //show insert line
        private void CreateInsertionAdorner()
        {
            // Nothing is drawn when DecideDropTarget found no container for the insert target.
            if (_insertControl != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(_insertControl);
                // The line takes the side decided by the pointer position, or by the CanDrop
                // delegate if it changed it.
                _insertionAdorner = new InsertionAdorner(_insertControl, adornerLayer, _isInFirstHalf);
            }
        }

        //update insertion line
        private void UpdateInsertionAdornerPosition()
        {
            if (_insertionAdorner != null)
            {
                // Only the side changes here; redrawing keeps the same adorner on the same
                // element.
                _insertionAdorner.IsAboveItem = _isInFirstHalf;
                _insertionAdorner.InvalidateVisual();
            }
        }

        //remove and clear insertion line
        private void RemoveInsertionAdorner()
        {
            if (_insertionAdorner != null)
            {
                this._insertionAdorner.Detach();
                this._insertionAdorner = null;
            }
        }

        #endregion

        #region helper methods

        //decide the object that can be dropped at the current position
        private bool DecideDropTarget(DragEventArgs e, out bool canInsert)
        {
            // Sets _targetItem, _isInFirstHalf, _insertTarget and _insertControl for the current
            // pointer position; returns the CanDrop answer, and canInsert is true only when a drop
            // is allowed and the delegate named an insert target.
            bool canDrop = false;
            canInsert = false;

            //set data on null
            _targetItem = null;
            _insertTarget = null;
            _insertControl = null;

            #region getdata
            var dragObject = e.Data.GetData(_dragDropDataFormat.Name);
            var customData = e.Data.GetData(_customDragDropDataFormat.Name);
            #endregion

            // The delegate is read from the current target control, so each drop target has its
            // own rules; with no delegate no drop is ever allowed.
            CanDropDelegate canDropDelegate = GetCanDropDelegate(_targetControl);

            #region dropTests

            canDrop = false;

            // Starts from no effect, so a drop is refused unless the CanDrop delegate sets an
            // effect on e.
            e.Effects = DragDropEffects.None;
            if (_targetControl != null)
            {
                Point pos = e.GetPosition(_targetControl);
                // Example: a 40-pixel-high target with the pointer at y=15 gives true, so the line
                // goes above the item; y=20 gives false.
                _isInFirstHalf = pos.Y < _targetControl.ActualHeight / 2;
                //get target
                _targetItem = _targetControl.DataContext;
            }

            //check if we can drop
            if (canDropDelegate != null)
            {
                // _isInFirstHalf is passed by ref, so the delegate can change the side used for
                // the line and passed later to the Drop delegate.
                canDrop = canDropDelegate(dragObject, _targetItem, customData, e, ref _isInFirstHalf, out _insertTarget);
            }


            //show insert adorner
            if (canDrop && _insertTarget != null)
            {
                canInsert = true;
                // When the insert target is the target's own DataContext, the line is drawn on the
                // target control without searching.
                if (_insertTarget.Equals(_targetItem))
                {
                    _insertControl = _targetControl;
                }
                else
                {
                    //find object data template to use for insert adorner
                    var parent = _targetControl as ItemsControl;
                    // Asks the target and then each ItemsControl that holds it as a container for
                    // a container of the insert target, stopping at the first match.
                    while (parent != null && _insertControl == null)
                    {
                        _insertControl = parent.ItemContainerGenerator.ContainerFromItem(_insertTarget) as FrameworkElement;
                        // ItemsControlFromItemContainer returns the ItemsControl that generated
                        // parent as its item container, or null at the top, which ends the loop.
                        parent = ItemsControl.ItemsControlFromItemContainer(parent);
                    }

                    //try recursive child search
                    if (_insertControl == null) { _insertControl = FindChildContainer(_insertTarget, _targetControl as ItemsControl); }
                }
            }
            #endregion

            return canDrop;
        }

        //find child container that has the specified object as item
        private FrameworkElement FindChildContainer(object item, ItemsControl itemsControl)
        {
            // Depth-first search through nested item containers for the one generated for item;
            // returns the first match or null.
            FrameworkElement container = null;
            if (itemsControl != null && itemsControl.Items != null)
            {
                // Stops as soon as a container is found; the loop condition checks it before each
                // index.
                for (int i = 0; i < itemsControl.Items.Count && container == null; i++)
                {
                    // Only containers that are ItemsControls themselves are searched, and items
                    // without a generated container return null here and are skipped.
                    if (itemsControl.ItemContainerGenerator.ContainerFromIndex(i) is ItemsControl childItemsControl)
                    {
                        container = childItemsControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;

                        //find recursively
                        if (container == null) { container = FindChildContainer(item, childItemsControl); }
                    }
                }
            }
            return container;
        }

        #endregion

        #endregion
    }
}
