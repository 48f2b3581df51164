/*
 * Lets the user reorder a DataGrid's rows by dragging them with the left mouse button, for any
 * grid whose attached EnableRowsMove is set to true. Turning the property on hooks three preview
 * mouse handlers on the grid. Button down records the row under the pointer as the dragged item,
 * stored on the grid itself. Each mouse move past the system drag distance moves that item within
 * the grid's IList ItemsSource and auto-scrolls near the edges. Button up clears the dragged item.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ConfigurationStudio
{
    public class DataGridHelper
    {
        #region Singleton
        private static DataGridHelper _instance;
        /// <summary>
        /// Created on first access and shared by every grid, so all grids use the same handler
        /// delegates and the same two mouse-position fields.
        /// </summary>
        private static DataGridHelper Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new DataGridHelper();
                }
                return _instance;
            }
        }
        #endregion Singleton
        #region EnableRowsMove
        /// <summary>
        /// Defaults to false, and each change of value runs EnableRowsMoveChanged.
        /// </summary>
        public static readonly DependencyProperty EnableRowsMoveProperty = 
            DependencyProperty.RegisterAttached("EnableRowsMove", typeof(bool), typeof(DataGridHelper), new PropertyMetadata(false, EnableRowsMoveChanged));
        public static bool GetEnableRowsMove(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableRowsMoveProperty);
        }
        public static void SetEnableRowsMove(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableRowsMoveProperty, value);
        }
        /// <summary>
        /// Elements that are not a DataGrid are ignored. Because the handlers always come from the
        /// one shared instance, the -= calls remove exactly the delegates that the += calls added.
        /// </summary>
        private static void EnableRowsMoveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = d as DataGrid;
            if(dataGrid != null)
            {
                if((bool)e.NewValue)
                {
                    dataGrid.PreviewMouseLeftButtonDown += Instance.OnPreviewMouseLeftButtonDown;
                    dataGrid.PreviewMouseLeftButtonUp += Instance.OnPreviewMouseLeftButtonUp;
                    dataGrid.PreviewMouseMove += Instance.OnPreviewMouseMove;
                }
                else
                {
                    dataGrid.PreviewMouseLeftButtonDown -= Instance.OnPreviewMouseLeftButtonDown;
                    dataGrid.PreviewMouseLeftButtonUp -= Instance.OnPreviewMouseLeftButtonUp;
                    dataGrid.PreviewMouseMove -= Instance.OnPreviewMouseMove;
                }
            }
        }
        #endregion EnableRowsMove
        #region private properties
        /// <summary>
        /// Holds the item being dragged separately on each grid; null means no drag is in progress.
        /// </summary>
        private static readonly DependencyProperty DraggedItemProperty =
               DependencyProperty.RegisterAttached("DraggedItem", typeof(object), typeof(DataGridHelper), new PropertyMetadata(null));
        
        private static object GetDraggedItem(DependencyObject obj)
        {
            return obj.GetValue(DraggedItemProperty);
        }
        private static void SetDraggedItem(DependencyObject obj, object value)
        {
            obj.SetValue(DraggedItemProperty, value);
        }
        #endregion private properties
        #region private event handlers
        Point _initialMousePosition;
        Point _curMousePosition;
        /// <summary>
        /// Only single clicks start a drag. A row in edit mode, or a click outside any row, stores
        /// null, so later mouse moves do nothing.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // record the position of the mouse click at the beginging of the drag gesture
            if(e.ClickCount == 1)
            {
                _initialMousePosition = e.GetPosition(sender as DataGrid);
                var row = Utilities.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(sender as DataGrid));
                if(row != null && !row.IsEditing)
                {
                    SetDraggedItem(sender as DataGrid, row.Item);
                }
                else
                {
                    SetDraggedItem(sender as DataGrid, null);
                }
            }
        }
        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // clear the dragged item when the mouse gesture ends
            SetDraggedItem(sender as DataGrid, null);
        }
        /// <summary>
        /// Runs on every mouse move while the button is held. An item counts only if it is still in
        /// ItemsSource, and ItemsSource must implement IList, otherwise no row is moved.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var item = GetDraggedItem(sender as DependencyObject);
            if(item != null && e.LeftButton == MouseButtonState.Pressed)
            {
                PerformDragScroll(sender, e);

                var itemsSource = (sender as DataGrid).ItemsSource as IList;
                var oldIndex = itemsSource != null ? itemsSource.IndexOf(item) : -1;
                
                if(itemsSource != null && oldIndex >= 0)
                {
                    // Only move rows once the mouse has been dragged far enough vertically

                    _curMousePosition = e.GetPosition(sender as DataGrid);
                    // The distance is always measured from the button-down point, not from the
                    // last move.
                    if(Math.Abs(_curMousePosition.Y - _initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Get the data row on the position, where the currently selected data row should be moved to
                        var dataRow = Utilities.TryFindFromPoint<DataGridRow>(sender as UIElement, e.GetPosition(sender as DataGrid));

                        // Walk up to the row that belongs to this grid, skipping rows of nested grids
                        while(dataRow != null && !Object.ReferenceEquals(Utilities.FindVisualParent<DataGrid>(dataRow), sender))
                        {
                            // Climbs to the enclosing row until it reaches one whose parent grid
                            // is the sender.
                            dataRow = Utilities.FindVisualParent<DataGridRow>(dataRow);
                        }

                        if(dataRow != null && !dataRow.IsEditing && !Object.ReferenceEquals(item, dataRow.Item))
                        {
                            var dataRowIndex = itemsSource.IndexOf(dataRow.Item);
                            if(dataRowIndex >= 0)
                            {
                                Point relativePosition = e.GetPosition(dataRow);
                                // The swap happens only once the pointer passes the target row's
                                // midpoint in the direction of travel. For example, when dragging
                                // index 5 upward over index 3 with a row height of 20, the pointer
                                // must be in the top 10 px of row 3.
                                if(dataRowIndex < oldIndex && relativePosition.Y < dataRow.ActualHeight / 2
                                    || dataRowIndex > oldIndex && relativePosition.Y > dataRow.ActualHeight / 2)
                                {
                                    // Remove then Insert lands the item at the target index in
                                    // both directions. Moving 2→5, removal shifts the old row 5 to
                                    // 4 and the item is inserted at 5. Moving 5→3, removal leaves
                                    // index 3 untouched and the old row 3 shifts to 4.
                                    itemsSource.Remove(item);
                                    itemsSource.Insert(dataRowIndex, item);
                                    (sender as DataGrid).SelectedIndex = dataRowIndex;
                                    (sender as DataGrid).Focus();
                                }
                            }
                        }
                    }

                    // Set whenever the dragged item is still in the list, even below the drag
                    // threshold. This keeps the grid's own mouse-move handling from acting during
                    // the gesture.
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Called before the row move on each qualifying mouse move. Scrolls by at most 5 px per
        /// event when the pointer is within 40 px of the top or bottom of the area below the
        /// header, and never scrolls past either end.
        /// </summary>
        private void PerformDragScroll(object sender, MouseEventArgs e)
        {
            // Scroll the grid when a row is dragged near its top or bottom edge.

            var grid = sender as DataGrid;
            var topMargin = 40.0;
            var dy = 5.0;

            if(grid != null)
            {
                DataGridColumnHeadersPresenter headerPresenter = Utilities.FindVisualChild<DataGridColumnHeadersPresenter>(grid);
                ScrollViewer scrollContainer = Utilities.FindVisualChild<ScrollViewer>(grid);
                
                if(scrollContainer != null)
                {
                    double y = e.GetPosition(grid).Y;
                    double yBottom = grid.ActualHeight;
                    if(headerPresenter != null)
                    {
                        // Measures the pointer position from the bottom of the column headers
                        // rather than from the grid's top.
                        y = y - headerPresenter.ActualHeight;
                        yBottom = yBottom - headerPresenter.ActualHeight;
                    }
                    if(y < topMargin == true)
                    {
                        // Clamps the step to the offset that remains. For example, with an offset
                        // of 3 the step becomes -3, so scrolling stops at 0.
                        if(dy > scrollContainer.VerticalOffset)
                        {
                            dy = -scrollContainer.VerticalOffset;
                        }
                        else
                        {
                            dy = -dy;
                        }
                    }
                    else
                    {
                        if(y > (yBottom - topMargin) == true)
                        {
                            if(dy > (scrollContainer.ScrollableHeight - scrollContainer.VerticalOffset))
                            {
                                // Clamps the downward step to the room left below,
                                // ScrollableHeight minus VerticalOffset.
                                dy = scrollContainer.ScrollableHeight - scrollContainer.VerticalOffset;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    // A step of zero means the view is already at that end.
                    if(dy != 0.0)
                    {
                        scrollContainer.ScrollToVerticalOffset(scrollContainer.VerticalOffset + dy);
                    }
                }
            }
        }

        #endregion private event handlers
    }
}
