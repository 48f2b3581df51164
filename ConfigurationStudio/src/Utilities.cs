/*
 * Static helpers for a WPF front end: custom DataGrid sorting, cached assembly title and version,
 * tree searches, delegates with out parameters and a reader with a settable line delimiter. When
 * DataGrid_CustomSorting handles a grid's sorting event, it wraps a SortComparer for the clicked
 * column into a CompoundComparer kept in the view's CustomSort. The view then calls the compound
 * comparer, which asks each SortComparer in precedence order. Each SortComparer reads its property
 * by reflection, turns both values into strings and orders them with AlphaNumericCompare, so
 * numbers sort by value rather than as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ConfigurationStudio
{
    public static class Utilities
    {
        /// <summary>
        /// Compares items by the string value of the property named in the sort description,
        /// using an alphanumeric comparison and honouring the sort direction.
        /// </summary>
        public class SortComparer<T> : IComparer<T>, System.Collections.IComparer
        {
            #region Member Variables

            /// <summary>
            /// Property name and direction; the name is looked up on T by reflection in Compare,
            /// and the name alone decides IsMatch.
            /// </summary>
            protected SortDescription _sortDesc;

            #endregion // Member Variables

            #region Constructors

            public SortComparer(SortDescription sortDesc)
            {
                _sortDesc = sortDesc;
            }

            #endregion // Constructors

            #region Methods

            /// <summary>
            /// True when both comparers sort on the same property name, whatever their directions,
            /// so CompoundComparer can drop an older comparer for the same column.
            /// </summary>
            public virtual bool IsMatch(SortComparer<T> comparer)
            {
                return (comparer != null) && (this._sortDesc.PropertyName == comparer._sortDesc.PropertyName);
			}

			public virtual int Compare(T x, T y)
            {
                int iReturn = 0;
                Type myType = typeof(T);

                // Get the property info for that particular field
                PropertyInfo propInfo = myType.GetProperty(_sortDesc.PropertyName);
                // If T has no public property by that name, every pair compares equal, so this
                // comparer never decides an order and leaves it to the next one.
                if (propInfo != null)
                {
                    // Get the actual values that we want to compare
                    string sXValue = null;
                    string sYValue = null;
                    // A null item or a null property value stays a null string, which
                    // AlphaNumericCompare sorts before any non-empty text.
                    if (x != null)
                    {
						object oValue = propInfo.GetValue(x, null);
						if (oValue != null)
						{
							sXValue = oValue.ToString();
						}
                    }
                    if (y != null)
                    {
						object oValue = propInfo.GetValue(y, null);
						if (oValue != null)
						{
							sYValue = oValue.ToString();
						}
					}

                    // Compare the values as needed
                    iReturn = Utilities.AlphaNumericCompare(sXValue, sYValue);

                    // Specify if we need to specify the return value
                    if (_sortDesc.Direction == ListSortDirection.Descending)
                    {
                        // Negating the result flips the whole order for descending, including
                        // where null and "N/A" values land.
                        iReturn = (-iReturn);
                    }
                }
                return iReturn;
            }

#region IComparer Members

            /// <summary>
            /// Non-generic entry that ListCollectionView.CustomSort calls; an item that cannot be
            /// cast to T is treated as default(T), which for reference types is null and so sorts
            /// like an empty value.
            /// </summary>
            public int Compare(object x, object y)
            {
                T xVal;
                try
                {
                    xVal = (T)x;
                }
                catch
                {
                    xVal = default(T);
				}
				T yVal;
				try
				{
					yVal = (T)y;
				}
				catch
				{
					yVal = default(T);
				}
				return this.Compare(xVal, yVal);
            }
            #endregion // IComparer Members

            #endregion // Methods
        }

        /// <summary>
        /// Combines several sort comparers; the most recently added one takes precedence
        /// and the others are used in turn to break ties.
        /// </summary>
        public class CompoundComparer<T, U> : IComparer<U>, System.Collections.IComparer where T : SortComparer<U>
        {
            #region Member Variables

            /// <summary>
            /// Ordered by precedence, index 0 first; it holds at most one comparer per property
            /// name because AddComparer removes matches before inserting.
            /// </summary>
            private List<T> _comparerList;

            #endregion // Member Variables

            #region Constructors

            public CompoundComparer(T comparer)
            {
                _comparerList = new List<T>();
                _comparerList.Add(comparer);
            }

            #endregion // Constructors

            #region Methods

            public virtual void AddComparer(T comparer)
            {
                // find existing match
                List<T> comparerMatches = _comparerList.FindAll(delegate(T comp)
                    { return comp.IsMatch(comparer); });
                foreach (T dupComparer in comparerMatches)
                {
                    _comparerList.Remove(dupComparer);
                }

                // add so it takes precedence in the list
                _comparerList.Insert(0, comparer);
            }

            public virtual int Compare(U x, U y)
            {
                int iReturn = 0;

                // determine comparison for each comparer, until we figure out one that determines it
                foreach (T comparer in _comparerList)
                {
                    iReturn = comparer.Compare(x, y);
                    if (iReturn != 0)
                    {
                        break;
                    }
                }
                return iReturn;
            }

            #region IComparer Members

            /// <summary>
            /// Same cast-or-default handling as SortComparer's non-generic Compare.
            /// </summary>
            public int Compare(object x, object y)
            {
                U xVal;
                try
                {
                    xVal = (U)x;
                }
                catch
                {
                    xVal = default(U);
                }
                U yVal;
                try
                {
                    yVal = (U)y;
                }
                catch
                {
                    yVal = default(U);
                }
                return Compare(xVal, yVal);
            }
            #endregion // IComparer Members

            #endregion // Methods
        }

        /// <summary>
        /// Reads the executing assembly's AssemblyTitleAttribute once and caches it in _appTitle;
        /// with no attribute the result is an empty string. An empty or missing title is not
        /// cached, so the reflection lookup repeats on the next call.
        /// </summary>
        public static string GetApplicationTitle()
        {
            string result = "";
            if (string.IsNullOrEmpty(_appTitle))
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    PropertyInfo titleInfo = titleAttribute.GetType().GetProperty("Title", BindingFlags.Public | BindingFlags.Instance);
                    if (titleInfo != null)
                    {
                        _appTitle = titleInfo.GetValue(attributes[0], null) as string;
                        result = _appTitle;
                    }
                }
            }
            else
            {
                result = _appTitle;
            }
            return result;
        }
        private static string _appTitle;

        /// <summary>
        /// Same cache pattern as the title, using the assembly name's Version formatted by
        /// Version.ToString; an empty string is returned when no version is available.
        /// </summary>
        public static string GetApplicationVersion()
        {
            string result = "";
            if (string.IsNullOrEmpty(_appVersion))
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                if (version != null && !string.IsNullOrEmpty(version.ToString()))
                {
                    _appVersion = version.ToString();
                    result = _appVersion;
                }
            }
            else
            {
                result = _appVersion;
            }
            return result;
        }
        private static string _appVersion;

        /// <summary>
        /// Sort order for two strings: null or empty sorts first, "N/A" sorts after any other
        /// non-empty value, numbers compare by value, and the rest compare case-insensitively. The
        /// tests run in the order below, so the first rule that fits both strings decides.
        /// </summary>
        public static int AlphaNumericCompare(string x, string y)
        {
            int result = 0;
            if (!string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y))
            {
                if (x.Equals("N/A") && y.Equals("N/A"))
                {
                    result = 0;
                }
                else if (x.Equals("N/A"))
                {
                    result = +1;
                }
                else if (y.Equals("N/A"))
                {
                    result = -1;
                }
                else
                {
                    double xValue, yValue;
                    long xLongValue, yLongValue;
                    // Both strings need the 0x prefix and must parse as hex after it; e.g. "0x1F"
                    // against "0xA" compares 31 to 10 and gives +1.
                    if (x.StartsWith("0x") && y.StartsWith("0x") &&
                        long.TryParse(x.Substring(2), System.Globalization.NumberStyles.HexNumber,
                        NumberFormatInfo.CurrentInfo, out xLongValue) &&
                        long.TryParse(y.Substring(2), System.Globalization.NumberStyles.HexNumber,
                        NumberFormatInfo.CurrentInfo, out yLongValue))
                    {
                        result = xLongValue.CompareTo(yLongValue);
                    }
                    else if (long.TryParse(x, out xLongValue) && long.TryParse(y, out yLongValue) ||
                        long.TryParse(x, System.Globalization.NumberStyles.HexNumber,
                        NumberFormatInfo.CurrentInfo, out xLongValue) &&
                        long.TryParse(y, System.Globalization.NumberStyles.HexNumber,
                        NumberFormatInfo.CurrentInfo, out yLongValue))
                    {
                        // Reached when both parse as decimal longs, or failing that both parse as
                        // bare hex; because && binds tighter than ||, "10" against "AB" fails as
                        // decimal and is retried as hex, so it compares 16 to 171 and gives -1.
                        result = xLongValue.CompareTo(yLongValue);
                    }
                    else if (double.TryParse(x, out xValue) && double.TryParse(y, out yValue))
                    {
                        // Decimal fractions such as "2.5" against "10.25" land here; parsing
                        // follows the current culture's number format.
                        result = xValue.CompareTo(yValue);
                    }
                    else
                    {
                        // Fallback compares lower-cased text by character code, so "apple" and
                        // "Apple" tie; mixed pairs like "5" and "xyz" also end here.
                        result = string.CompareOrdinal(x.ToLower(), y.ToLower());
                    }
                }
            }
            else if (string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y))
            {
                result = 0;
            }
            else if (string.IsNullOrEmpty(x))
            {
                result = -1;
            }
            else if (string.IsNullOrEmpty(y))
            {
                result = +1;
            }
            return result;
        }

        /// <summary>
        /// Enables custom sorting in a datagrid.
        /// </summary>
        public static void DataGrid_CustomSorting<T>(object sender, DataGridSortingEventArgs e)
        {
            ItemsControl dataGrid = sender as ItemsControl;
            ListCollectionView listView = null;
            if (dataGrid != null && dataGrid.ItemsSource != null)
            {
                listView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource)
                                             as ListCollectionView;
            }
            // Without a ListCollectionView, event arguments or column nothing changes and
            // e.Handled stays unset, so the grid's own sort still runs.
            if (listView != null && e != null && e.Column != null)
            {
                //
                // e.Column is the selected column in the DataGrid.
                // It has properties like SortMemberPath and SortDirection, which are both filled in by the DataGrid when this event is launched.
                //

                // figure out the new sort order
                ListSortDirection sortOrder = ListSortDirection.Ascending;
                // Direction cycles per click: none or descending becomes ascending, and ascending
                // becomes descending.
                if (e.Column.SortDirection.HasValue)
                {
                    if (e.Column.SortDirection.Value == ListSortDirection.Ascending)
                    {
                        sortOrder = ListSortDirection.Descending;
                    }
                }

                // CustomSort accepts only an IComparer object.
                // Convert the existing (or a new) one to a CompoundComparer.
                CompoundComparer<SortComparer<T>, T> comparer = listView.CustomSort as CompoundComparer<SortComparer<T>, T>;
                // A CustomSort that is empty or holds another kind of comparer is replaced by a
                // fresh compound comparer; otherwise the clicked column moves to the front and
                // earlier columns break its ties.
                if (comparer == null)
                {
                    // create a new comparer
                    comparer = new CompoundComparer<SortComparer<T>, T>(new SortComparer<T>(new SortDescription(e.Column.SortMemberPath, sortOrder)));
                }
                else
                {
                    // add a new comparer
                    comparer.AddComparer(new SortComparer<T>(new SortDescription(e.Column.SortMemberPath, sortOrder)));
                }
                // Reassigning, even the same comparer object, is what makes the view apply the
                // changed order, since AddComparer only edits the comparer's list.
                listView.CustomSort = comparer;

                // remember the new sort order so the arrow shows properly
                e.Column.SortDirection = sortOrder;

                // always flag that the default should not execute
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of type T, excluding obj itself, or null at the root.
        /// Inline content such as a hyperlink is no Visual, so it goes up to its logical parent.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            // Each call climbs one level and picks logical or visual lookup for that step alone,
            // so trees mixing inline content and visuals are walked.
            DependencyObject parentObject = obj is ContentElement ? LogicalTreeHelper.GetParent(obj) : System.Windows.Media.VisualTreeHelper.GetParent(obj);

            T p = parentObject as T;
            if (p != null)
            {
                return p;
            }
            else if (parentObject != null)
            {
                return FindVisualParent<T>(parentObject);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search in child order: each child and then its whole subtree are checked
        /// before the next sibling, the first T found is returned, obj itself is never returned,
        /// and null means none.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                T result = child as T;
                if (result != null)
                {
                    return result;
                }
                else if(child != null)
                {
                    result = Utilities.FindVisualChild<T>(child);
                }
                if(result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Hit-tests point in reference's coordinates and returns the hit element if it is a T,
        /// else its nearest T ancestor, or null when nothing is hit.
        /// </summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point)
            where T : DependencyObject
           {
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null)
            {
                return null;
            }
            else if (element is T)
            {
                return (T)element;
            }
            else
            {
                return FindVisualParent<T>(element);
            }
        }

        /// <summary>
        /// Delegate shapes for methods that return a value and also hand back results through out
        /// parameters, which Func cannot express.
        /// </summary>
        public delegate TResult OutFunc<T, TResult>(out T obj);
        public delegate TResult OutFunc<T1, T2, TResult>(out T1 obj1, out T2 obj2);
        public delegate TResult InOutFunc<T1, T2, TResult>(T1 obj1, out T2 obj2);
        public delegate TResult InOutFunc<T1, T2, T3, TResult>(T1 obj1, T2 obj2, out T3 obj3);

        /// <summary>
        /// StreamReader whose ReadLine splits on any delimiter string set in NewLine; with NewLine
        /// null or empty it reads lines as the base reader does, and other read methods are not
        /// affected.
        /// </summary>
        public class DelimitedStreamReader : StreamReader
        {
            private string _newLine = null;

            public string NewLine
            {
                get
                {
                    return _newLine;
                }
                set
                {
                    _newLine = value;
                }
            }

            public DelimitedStreamReader(String path)
                : base(path)
            {
                NewLine = null;
            }

            public DelimitedStreamReader(Stream stream)
                : base(stream)
            {
                NewLine = null;
            }

            public override string ReadLine()
            {
                if (string.IsNullOrEmpty(this._newLine))
                {
                    return base.ReadLine();
                }
                else
                {
                    string result = null;
                    StringBuilder builder = new StringBuilder();
                    bool found = false;
                    char readChar;
                    // Counts how many leading delimiter characters the end of builder currently
                    // matches.
                    int newLineIndex = 0;
                    // Text left after the last delimiter at end of stream is returned as the
                    // last line, as StreamReader.ReadLine does.
                    while (!found && this.Peek() >= 0)
                    {
                        readChar = (char)this.Read();
                        // Each character is kept before matching, so a partial delimiter that
                        // turns out not to match stays in the line text.
                        builder.Append(readChar);
                        if (readChar == NewLine[newLineIndex])
                        {
                            newLineIndex++;
                            if (newLineIndex == NewLine.Length)
                            {
                                found = true;
                            }
                        }
                        else
                        {
                            // On a mismatch the match goes on from the longest end of the text
                            // read that begins the delimiter, so partial overlaps are found; e.g.
                            // delimiter "aab" in "aaab".
                            while (newLineIndex > 0 && builder.ToString(builder.Length - newLineIndex, newLineIndex) != NewLine.Substring(0, newLineIndex))
                            {
                                newLineIndex--;
                            }
                        }
                        if (found)
                        {
                            // The delimiter is stripped from the end; e.g. NewLine "||" over
                            // "ab||c" returns "ab" and leaves "c" for the next call.
                            result = builder.ToString(0, builder.Length - NewLine.Length);
                        }
                    }
                    // At end of stream with nothing read, result stays null, the same end signal
                    // the base ReadLine gives.
                    if (!found && builder.Length > 0)
                    {
                        result = builder.ToString();
                    }
                    return result;
                }
            }
        }
    }
}
