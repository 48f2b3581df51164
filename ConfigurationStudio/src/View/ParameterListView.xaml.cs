/*
 * A WPF dialog that lists drive parameters in a grouped DataGrid, and the converters and template
 * selectors its XAML binds to. The four buttons set the window's Result and the view model's
 * Result action, then close; Save and OK first run the view model's validation and keep the dialog
 * open if it fails. Typing in the filter box restarts a one-shot timer, and when it fires the
 * filter text is copied and the default collection view is refreshed. The refresh raises
 * CollectionChanged, which updates the result count. In monitor mode, each scroll recomputes which
 * parameter rows are on screen and hands that list to the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using ConfigurationStudio.ViewModel;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using ConfigurationStudio.Controls;

namespace ConfigurationStudio.View
{
	/// <summary>
	/// Interaction logic for ParameterListView.xaml
	/// </summary>
	public partial class ParameterListView : Window
	{
		/// <summary>
		/// Default view of the grid's ItemsSource, set in OnLoad; until then filter refreshes only
		/// copy the text.
		/// </summary>
		private ICollectionView _collectionView = null;
		/// <summary>
		/// Snapshot of the filter box text read by CollectionViewSource_Filter; it changes only
		/// through UpdateFilterText, so the filter never reads the TextBox directly.
		/// </summary>
		private string _filterText = null;
		/// <summary>
		/// One-shot debounce timer; its callback runs on a thread-pool thread, not the UI thread.
		/// </summary>
		private System.Threading.Timer _filterRefreshTimer;
		/// <summary>
		/// Re-entry guard for DataGrid_CellEditEnding while it cancels a row edit itself.
		/// </summary>
		private bool _isManualEditCancel = false;

		/// <summary>
		/// True after Load, Save or OK succeed, false after Cancel, and null if the window closes
		/// any other way.
		/// </summary>
		public bool? Result
		{
			get;
			private set;
		}
		
		public ParameterListView()
		{
			InitializeComponent();
			// Created without a due time, so it stays idle until the first text change arms it.
			_filterRefreshTimer = new Timer(new TimerCallback(RefreshFiltering));
		}

		public ParameterListView(Window parent)
			: this()
		{
			this.Owner = parent;
		}

		private void loadButton_Click(object sender, RoutedEventArgs e)
		{
			ParameterListViewModel ctx = this.DataContext as ParameterListViewModel;
			this.Result = true;
			if (ctx != null)
			{
				ctx.Result = ParameterListViewModel.ParameterActions.LOAD;
			}
			this.Close();
		}

		private void saveButton_Click(object sender, RoutedEventArgs e)
		{
			ParameterListViewModel ctx = this.DataContext as ParameterListViewModel;
			// Defaults to valid, so a window with no ParameterListViewModel as DataContext closes
			// without any check.
			ValidationResult validaction = ValidationResult.ValidResult;
			if (ctx != null)
			{
				validaction = ctx.Validate();
			}

			// On failure the error text is shown and the method returns before Result is set, so
			// the dialog stays open for correction.
			if (!validaction.IsValid)
			{
				string message = validaction.ErrorContent as string;
				MessageBox.Show(this, message, Utilities.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			this.Result = true;
			if (ctx != null)
			{
				ctx.Result = ParameterListViewModel.ParameterActions.SAVE;
			}
			this.Close();
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			ParameterListViewModel ctx = this.DataContext as ParameterListViewModel;
			ValidationResult validaction = ValidationResult.ValidResult;
			if (ctx != null)
			{
				validaction = ctx.Validate();
			}

			if (!validaction.IsValid)
			{
				string message = validaction.ErrorContent as string;
				MessageBox.Show(this, message, Utilities.GetApplicationTitle(), MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}				

			this.Result = true;
			if (ctx != null)
			{
				ctx.Result = ParameterListViewModel.ParameterActions.OK;
			}
			this.Close();
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			ParameterListViewModel ctx = this.DataContext as ParameterListViewModel;
			this.Result = false;
			if (ctx != null)
			{
				ctx.Result = ParameterListViewModel.ParameterActions.NONE;
			}
			this.Close();
		}

		/// <summary>
		/// This is a part of the workaround to allow clicking in a cell not focused on the datagrid
		/// and have it focus the control for editing.
		/// </summary>
		private void DataGridCellGotKeyboardFocus(object sender, RoutedEventArgs e)
		{
			// Get the clicked cell
			DataGridCell cell = sender as DataGridCell;
			
			// Only read-only cells are redirected
			if (cell == null || !cell.IsReadOnly)
			{
				return;
			}

			// Get the parent datagrid
			DataGrid dg = Utilities.FindVisualParent<DataGrid>(cell);

			// Get the row of the cell clicked
			DataGridRow row = Utilities.FindVisualParent<DataGridRow>(cell);

			// Set the keyboard focus to the container of the 2nd column in the datagrid on the cell clicked
			// This is so that the cell can enter edit mode
			if (dg != null && row != null)
			{
				// Moves keyboard focus to the cell of column index 1 in the same row, so a click
				// on a read-only cell still leads to an editable one.
				Keyboard.Focus((DataGridCell)dg.Columns[1].GetCellContent(row).Parent);
			}
		}

		/// <summary>
		/// This is a part of the workaround to allow clicking in a cell not focused on the datagrid
		/// and have it focus the control for editing.
		/// </summary>
		private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
		{
			// Get the datagrid
			DataGrid dg = sender as DataGrid;

			// Don't do anything if we're already in the process of cancelling an edit or trying to cancel an edit
			if (dg != null && !_isManualEditCancel && e != null)
			{
				// Make sure we don't go through this block again if we manually cancel an edit
				_isManualEditCancel = true;

				// Only a cancelled edit is widened to the whole row; a committed cell edit is left
				// to the grid.
				if (e.EditAction == DataGridEditAction.Cancel)
				{
					dg.CancelEdit(DataGridEditingUnit.Row);
				}

				// Cleared after the nested cancel has run, so the next edit the user ends is
				// handled again.
				_isManualEditCancel = false;
			}
		}

		private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			ParameterListViewModel viewModel = this.DataContext as ParameterListViewModel;
			DataGrid dg = null;
			ScrollViewer scroll = null;

			dg = sender as DataGrid;
			scroll = e.Source as ScrollViewer;

			// Visible rows are only tracked in MONITOR operation, and only when the event came
			// from a ScrollViewer.
			if (viewModel != null && viewModel.Operation == ParameterListViewModel.ParameterOperations.MONITOR && scroll != null && dg != null && dg.Items != null)
			{
				List<ParameterListViewModel.MonitorDriveParameter> syncParams = new List<ParameterListViewModel.MonitorDriveParameter>();
				// VerticalOffset and ViewportHeight are treated as row counts, group headers
				// included; one extra row covers a partly shown last row.
				int startIndex = (int)scroll.VerticalOffset;
				int itemsToAdd = (int)scroll.ViewportHeight + 1;
				int curDataIndex = 0;
				string prevGroupName = null;
				// Each pass stands for one visual row, either a group header or a parameter.
				// Example: offset 3, items A(2 expanded), B(3 collapsed), C(5): row 0 header A,
				// rows 1–2 A's items, row 3 header B with B skipped, row 4 header C, rows 5–7
				// C1–C3, which are the only ones added.
				for (int i = 0; i < startIndex + itemsToAdd; i++)
				{
					while (curDataIndex < dg.Items.Count && (dg.Items[curDataIndex] == null || !(dg.Items[curDataIndex] is ParameterListViewModel.MonitorDriveParameter)))
					{
						++curDataIndex;
					}

					if (curDataIndex < dg.Items.Count && dg.Items[curDataIndex] != null && dg.Items[curDataIndex] is ParameterListViewModel.MonitorDriveParameter)
					{
						// A new group name uses up this row as its header without advancing
						// curDataIndex, so the group's first item is taken on the next pass.
						if (prevGroupName != ((ParameterListViewModel.MonitorDriveParameter)dg.Items[curDataIndex]).GroupName)
						{
							prevGroupName = ((ParameterListViewModel.MonitorDriveParameter)dg.Items[curDataIndex]).GroupName;
							// A collapsed group shows only its header, so all of its items are
							// skipped here. A group missing from IsGroupExpanded counts as
							// expanded.
							if (prevGroupName != null && viewModel.IsGroupExpanded.ContainsKey(prevGroupName) && !viewModel.IsGroupExpanded[prevGroupName])
							{
								while (curDataIndex < dg.Items.Count && dg.Items[curDataIndex] != null && prevGroupName == ((ParameterListViewModel.MonitorDriveParameter)dg.Items[curDataIndex]).GroupName)
								{
									++curDataIndex;
								}
							}
						}
						// This is the number of rows visible so set the monitor sync params
						else
						{
							// Rows above the offset are walked only to keep the count aligned;
							// they are not added.
							if (i >= startIndex)
							{
								syncParams.Add(dg.Items[curDataIndex] as ParameterListViewModel.MonitorDriveParameter);
							}
							++curDataIndex;
						}
					}
				}
				// The list is replaced on every scroll event, even when it is empty.
				viewModel.MonitorSyncParams = syncParams;
			}
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{
			DataGrid curGrid = sender as DataGrid;

			if (curGrid != null && e != null)
			{
				// Clears any initial selection the grid picked when it loaded.
				curGrid.SelectedItem = null;

				// The filter and the result count both act on this default view, the same one the
				// grid shows.
				_collectionView = CollectionViewSource.GetDefaultView(curGrid.ItemsSource);
				if (_collectionView != null)
				{
					// Refresh raises CollectionChanged on the view, so this handler runs after
					// every filter change.
					_collectionView.CollectionChanged += HandleCollectionViewCollectionChanged;
				}
			}
		}

		#region Filter Related Functions
		/// <summary>
		/// This method filters the parameter list collection when changes are made to the filtering text.
		/// </summary>
		private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
		{
			ParameterListViewModel.DriveParameterBase item = e.Item as ParameterListViewModel.DriveParameterBase;
			// An empty filter, or an item that is not a DriveParameterBase, is always accepted.
			if (!String.IsNullOrEmpty(_filterText) && item != null)
			{
				// Matching is a case-insensitive substring test. The fields are tried in turn:
				// description, group name, parameter number text, then ComNum; the first hit
				// accepts the item.
				if (!String.IsNullOrEmpty(item.Description) && item.Description.ToLower().Contains(_filterText.ToLower()))
				{
					e.Accepted = true;
					return;
				}

				if (!String.IsNullOrEmpty(item.GroupName) && item.GroupName.ToLower().Contains(_filterText.ToLower()))
				{
					e.Accepted = true;
					return;
				}

				if (!String.IsNullOrEmpty(item.ParamNumString) && item.ParamNumString.ToLower().Contains(_filterText.ToLower()))
				{
					e.Accepted = true;
					return;
				}

				if (item.ComNum.ToString().ToLower().Contains(_filterText.ToLower()))
				{
					e.Accepted = true;
					return;
				}

				// Reached only when none of the four fields contains the text.
				e.Accepted = false;
			}
			else
			{
				e.Accepted = true;
			}
		}

		private void FilterClearButton_Click(object sender, RoutedEventArgs e)
		{
			filterTextBox.Clear();
		}

		private void filterTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Each keystroke pushes the single firing 250 ms further out, so the list is refreshed
			// once typing pauses rather than on every character.
			_filterRefreshTimer.Change(250, System.Threading.Timeout.Infinite);
		}

		/// <summary>
		/// This method is called when the timeout for filtering refresh is reached.
		/// </summary>
		private void RefreshFiltering(object state)
		{
			// True only if called on the UI thread; the timer calls it from a pool thread, so the
			// else branch is the usual path.
			if (Dispatcher.CheckAccess())
			{
				UpdateFilterText();

				if (_collectionView != null)
				{
					_collectionView.Refresh();
				}
			}
			else
			{
				// Both calls are queued at the same priority, so the text is copied before the
				// refresh runs and the filter sees the new value.
				Dispatcher.BeginInvoke((Action)(UpdateFilterText));
				if (_collectionView != null)				
				{
					Dispatcher.BeginInvoke((Action)(_collectionView.Refresh));
				}
			}
		}

		/// <summary>
		/// This method updates the filter text from the filterTextBox
		/// </summary>
		private void UpdateFilterText()
		{
			if (filterTextBox != null)
			{
				_filterText = filterTextBox.Text;
			}
			else
			{
				_filterText = null;
			}
		}

		private void HandleCollectionViewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			CollectionView view = sender as CollectionView;
			// The count is shown only while a filter is active; view.Count is the number of items
			// the filter accepted.
			if (!String.IsNullOrEmpty(_filterText) && view != null)
			{
				filterResultsTextBlock.Text = String.Format("Showing {0} Results", view.Count);
			}
			else
			{
				filterResultsTextBlock.Text = null;
			}
		}
		#endregion Filter Related Functions
	}

	public class GroupSelectedConverter : IMultiValueConverter
	{
		/// <summary>
		/// Remembered from the last Convert call so ConvertBack knows which dictionary and key to
		/// write.
		/// </summary>
		private ObservableDictionary<string, bool?> groupParamsSelected = null;
		private string groupName = null;

		/// <summary>
		/// values[0] is the per-group tri-state dictionary and values[1] the group name. A null
		/// name is looked up as the empty key, and a missing key gives null.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values != null && values.Length == 2)
			{
				groupParamsSelected = values[0] as ObservableDictionary<string, bool?>;
				groupName = values[1] as string;
				if (groupName == null)
				{
					groupName = string.Empty;
				}

				if (groupParamsSelected != null && groupParamsSelected.ContainsKey(groupName))
				{
					return groupParamsSelected[groupName];
				}
			}

			return null;
		}

		/// <summary>
		/// Writes the new state into the dictionary entry recorded by the most recent Convert on
		/// this instance. Both sources receive Binding.DoNothing, so the change reaches the view
		/// model only through the dictionary.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			bool? param = value as bool?;
			object[] returnObjs = new object[] { Binding.DoNothing, Binding.DoNothing };

			// Nothing is written for a key not already present, so this never adds groups.
			if (groupParamsSelected != null && groupParamsSelected.ContainsKey(groupName))
			{
				groupParamsSelected[groupName] = param;
			}

			return returnObjs;
		}
	}

	public class GroupExpandedConverter : IMultiValueConverter
	{
		private ObservableDictionary<string, bool> groupExpanded = null;
		private string groupName = null;

		/// <summary>
		/// Same lookup as the selected-state converter, but on the bool group-expanded dictionary;
		/// DataGrid_ScrollChanged reads the same data through IsGroupExpanded.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values != null && values.Length == 2)
			{
				groupExpanded = values[0] as ObservableDictionary<string, bool>;
				groupName = values[1] as string;
				if (groupName == null)
				{
					groupName = string.Empty;
				}

				if (groupExpanded != null && groupExpanded.ContainsKey(groupName))
				{
					return groupExpanded[groupName];
				}
			}

			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// Expects a bool from the target, such as an expander's IsExpanded.
			bool param = (bool)value;
			object[] returnObjs = new object[] { Binding.DoNothing, Binding.DoNothing };

			if (groupExpanded != null && groupExpanded.ContainsKey(groupName))
			{
				groupExpanded[groupName] = param;
			}

			return returnObjs;
		}
	}

	public class GroupPriorityConverter : IMultiValueConverter
	{
		private ObservableDictionary<string, ParameterListViewModel.PriorityDriveParameter.ScanPriority?> groupParamsPriority = null;
		private string groupName = null;

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values != null && values.Length == 2)
			{
				groupParamsPriority = values[0] as ObservableDictionary<string, ParameterListViewModel.PriorityDriveParameter.ScanPriority?>;
				groupName = values[1] as string;
				if (groupName == null)
				{
					groupName = string.Empty;
				}

				if (groupParamsPriority != null && groupParamsPriority.ContainsKey(groupName))
				{
					return groupParamsPriority[groupName];
				}
			}

			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			ParameterListViewModel.PriorityDriveParameter.ScanPriority? param = value as ParameterListViewModel.PriorityDriveParameter.ScanPriority?;
			object[] returnObjs = new object[] { Binding.DoNothing, Binding.DoNothing };

			// A null or non-ScanPriority value leaves the stored priority unchanged.
			if (param != null && groupParamsPriority != null && groupParamsPriority.ContainsKey(groupName))
			{
				groupParamsPriority[groupName] = param;
			}

			return returnObjs;
		}
	}

	/// <summary>
	/// Gives a group's priority options from GroupParamsPriorityOptions; values are the dictionary
	/// and the group name.
	/// </summary>
	public class GroupPriorityOptionsConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			ObservableDictionary<string, System.Collections.ObjectModel.ObservableCollection<ParameterListViewModel.PriorityDriveParameter.ScanPriority>> options =
				values[0] as ObservableDictionary<string, System.Collections.ObjectModel.ObservableCollection<ParameterListViewModel.PriorityDriveParameter.ScanPriority>>;
			// A null group name is looked up as the empty key, as in the other group converters.
			string groupName = (values[1] as string) ?? string.Empty;

			return (options != null && options.ContainsKey(groupName)) ? options[groupName] : null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class ParameterGroupHeaderTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Picks a group header by the type of the group's first item; an empty group or one of
		/// another type gets the plain header.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			CollectionViewGroup cvg = item as CollectionViewGroup;
			if (element != null)
			{
				if (cvg != null && cvg.Items != null && cvg.Items.Count > 0)
				{
					// The checks run in order and the first match wins, so priority parameters are
					// tested before the selected and value kinds.
					if (cvg.Items[0] is ParameterListViewModel.PriorityDriveParameter)
					{
						return element.FindResource("GroupPriorityHeaderTemplate") as DataTemplate;
					}
					else if (cvg.Items[0] is ParameterListViewModel.SelectedDriveParameter || cvg.Items[0] is ParameterListViewModel.ValueDriveParameter)
					{
						return element.FindResource("SelectedGroupHeaderTemplate") as DataTemplate;
					}
					else 
					{
						return element.FindResource("GroupHeaderTemplate") as DataTemplate;
					}
				}
				else
				{
					return element.FindResource("GroupHeaderTemplate") as DataTemplate;
				}
			}

			return null;
		}
	}

	public class ParameterDataGridTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Chooses the grid template for the whole list from the type of its first parameter, so
		/// the list is assumed to hold a single kind.
		/// </summary>
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;
			ParameterListViewModel listViewModel = item as ParameterListViewModel;
			if (element != null)
			{
				if (listViewModel != null && listViewModel.ParameterList != null && listViewModel.ParameterList.Count > 0)
				{
					if (listViewModel.ParameterList[0] is ParameterListViewModel.ValueDriveParameter)
					{
						return element.FindResource("ValueDriveParameterTemplate") as DataTemplate;
					}
					else if (listViewModel.ParameterList[0] is ParameterListViewModel.PriorityDriveParameter)
					{
						return element.FindResource("PriorityDriveParameterTemplate") as DataTemplate;
					}
					else if (listViewModel.ParameterList[0] is ParameterListViewModel.SelectedDriveParameter)
					{
						return element.FindResource("DriveParameterTemplate") as DataTemplate;
					}
					else if (listViewModel.ParameterList[0] is ParameterListViewModel.MonitorDriveParameter)
					{
						return element.FindResource("MonitorDriveParameterTemplate") as DataTemplate;
					}
					else
					{
						return element.FindResource("DriveParameterBaseTemplate") as DataTemplate;
					}
				}
				else
				{
					return element.FindResource("DriveParameterBaseTemplate") as DataTemplate;
				}
			}

			return null;
		}

	}

	public class ParameterValueTextConverter : IMultiValueConverter
	{
		/// <summary>
		/// Radix and data type from the last Convert, reused by ConvertBack to parse the edited
		/// text the same way it was shown.
		/// </summary>
		private int _currentRadix = 0;
		private ConfigurationStudio.Model.DatabaseModel.DataTypes _curDataType = ConfigurationStudio.Model.DatabaseModel.DataTypes.UInt16;
		
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object result = null;
			// All three bound values must be set, the count must equal LAST, and the value must be
			// a boxed UInt32; otherwise the result is null.
			if (values != null && values.Count() == (int)ConverterParameters.LAST && values[(int)ConverterParameters.VALUE] != DependencyProperty.UnsetValue && values[(int)ConverterParameters.RADIX] != DependencyProperty.UnsetValue && values[(int)ConverterParameters.DATATYPE] != DependencyProperty.UnsetValue && (values[(int)ConverterParameters.VALUE] is UInt32))
			{
				try
				{
					_currentRadix = SafeConvert.ToInt32(values[(int)ConverterParameters.RADIX]);
					_curDataType = (ConfigurationStudio.Model.DatabaseModel.DataTypes)values[(int)ConverterParameters.DATATYPE];

					switch (_curDataType)
					{
						// Int16 keeps the low 16 bits as a signed number. Example: 0x0000FFFE
						// gives -2 in decimal and FFFE in hex.
						case ConfigurationStudio.Model.DatabaseModel.DataTypes.Int16:
						{
							if (_currentRadix == (int)ViewModel.ParameterListViewModel.DisplayRadix.Hex)
							{
								result = string.Format("{0:X4}", (Int16)(UInt32)values[(int)ConverterParameters.VALUE]);
							}
							else
							{
								result = string.Format("{0:D}", (Int16)(UInt32)values[(int)ConverterParameters.VALUE]);
							}
							break;
						}
						default:
						{
							// Any other data type is shown as unsigned 16 bits; 0x0000FFFE gives
							// 65534 in decimal and FFFE in hex.
							if (_currentRadix == (int)ViewModel.ParameterListViewModel.DisplayRadix.Hex)
							{
								result = string.Format("{0:X4}", (UInt16)(UInt32)values[(int)ConverterParameters.VALUE]);
							}
							else
							{
								result = string.Format("{0:D}", (UInt16)(UInt32)values[(int)ConverterParameters.VALUE]);
							}
							break;
						}
					}
				}
				catch
				{
					// Any failure in the conversion, such as a data type value that does not cast,
					// shows nothing instead of throwing.
					result = null;
				}
			}
			else
			{
				return null;
			}

			return result;
		}

		/// <summary>
		/// Returns LAST slots. If the value is null or the target count differs, every slot stays
		/// null.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			object[] returnObjs = new object[(int)ConverterParameters.LAST];

			if (value != null && targetTypes != null && targetTypes.Count() == (int)ConverterParameters.LAST)
			{
				switch(_curDataType)
				{
					case ConfigurationStudio.Model.DatabaseModel.DataTypes.Int16:
					{
						// Text is read in base 16 when the stored radix is Hex, else base 10. The
						// stored radix and a fixed data type are sent back with it.
						returnObjs[(int)ConverterParameters.VALUE] = (UInt32)SafeConvert.ToInt16(value as string, (_currentRadix == (int)ParameterListViewModel.DisplayRadix.Hex ? 16 : 10));
						returnObjs[(int)ConverterParameters.RADIX] = _currentRadix;
						returnObjs[(int)ConverterParameters.DATATYPE] = ConfigurationStudio.Model.DatabaseModel.DataTypes.Int16;
						break;
					}
					default:
					{
						// The data type written back is UInt16 for every non-Int16 case, whatever
						// type was converted last.
						returnObjs[(int)ConverterParameters.VALUE] = (UInt32)SafeConvert.ToUInt16(value as string, (_currentRadix == (int)ParameterListViewModel.DisplayRadix.Hex ? 16 : 10));
						returnObjs[(int)ConverterParameters.RADIX] = _currentRadix;
						returnObjs[(int)ConverterParameters.DATATYPE] = ConfigurationStudio.Model.DatabaseModel.DataTypes.UInt16;
						break;
					}
				}
			}

			return returnObjs;
		}
	}

	public class ParameterBinaryValueTextConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string returnStr = null;

			// Null gives null. A value that is not a boxed UInt32 fails the unboxing and also
			// gives null.
			if (value != null)
			{
				try
				{
					// Low 16 bits as binary, zero-padded, with spaces inserted from right to left
					// so earlier inserts don't shift later positions. Example: 0x00A5 gives "0000
					// 0000 1010 0101".
					returnStr = System.Convert.ToString((int)(UInt16)(UInt32)value, 2).PadLeft(16, '0').Insert(12, " ").Insert(8, " ").Insert(4, " ");
				}
				catch
				{
					returnStr = null;
				}
			}

			return returnStr;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
 			// Null or empty text gives 0.
 			UInt16 returnInt = 0;
			string original = value as string;
			if (!string.IsNullOrEmpty(original))
			{
				try
				{
					// Spaces are removed before parsing, so the grouped text produced by Convert
					// is accepted. Text that cannot be parsed, or is longer than 16 bits, gives no
					// value, which the binding reports as a conversion error.
					returnInt = System.Convert.ToUInt16(original.Replace(" ", string.Empty), 2);
				}
				catch
				{
					return DependencyProperty.UnsetValue;
				}
			}

			return (UInt32)returnInt;
		}
	}
}
