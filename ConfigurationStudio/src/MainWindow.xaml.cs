using ConfigurationStudio.Notification;
using ConfigurationStudio.View;
using ConfigurationStudio.ViewModel;

using GalaSoft.MvvmLight.Messaging;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ConfigurationStudio
{
    /// <summary>
    /// The main window. It shows the dialogs the view models ask for, takes the project path
    /// and options that Program stores in Application.Current.Properties, and joins the project
    /// tree's drag and drop and the object details table to their view models.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DialogMessageReceiver _dialogMessageReceiver;
        private readonly ObjectDetailsValueConverter _objectDetailsValueConverter = new ObjectDetailsValueConverter();

        private MainViewModel Main
        {
            get
            {
                return (MainViewModel)DataContext;
            }
        }

        /// <summary>
        /// The DragDropHelper delegates the tree's items and the module list bind to.
        /// </summary>
        public DragDropHelper.CanDragDelegate CanDragItem => CanDragTreeItem;

        public DragDropHelper.CanDragDelegate CanDragModule => CanDragModuleItem;

        public DragDropHelper.CanDropDelegate CanDropOnItem => CanDropOnTreeItem;

        public DragDropHelper.DropDelegate DropOnItem => DropOnTreeItem;

        public MainWindow()
        {
            InitializeComponent();

            _dialogMessageReceiver = new DialogMessageReceiver(this);

            Messenger.Default.Register<NotificationMessage>(this, ReceiveNotificationMessage);
        }

        /// <summary>
        /// The first instance gets no message, so the values Program stored before the window was
        /// made are taken here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Main.NewProject.Execute(null);
            Main.ApplyArguments(Application.Current.Properties["ProjectFilePath"] as string, Application.Current.Properties["CommandLineOptions"] as List<string>);
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !Main.ConfirmDiscardChanges();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ((ViewModelLocator)FindResource("Locator")).Cleanup();
        }

        /// <summary>
        /// Tools > Serial Capture: the one capture window, owned by this window.
        /// </summary>
        private void OnSerialCaptureClick(object sender, RoutedEventArgs e)
        {
            Window window = OwnedWindows.OfType<SerialCaptureWindow>().FirstOrDefault() ?? new SerialCaptureWindow() { Owner = this };

            window.Show();
            window.Activate();
        }

        private bool CanDragTreeItem(object dragObject, out object customData, out DragDropEffects allowedEffects)
        {
            customData = null;
            allowedEffects = DragDropEffects.Move;

            return dragObject is ProjectTreeItemViewModel item && item.IsMovable;
        }

        private bool CanDragModuleItem(object dragObject, out object customData, out DragDropEffects allowedEffects)
        {
            customData = null;
            allowedEffects = DragDropEffects.Copy;

            return dragObject is ProjectTreeItemViewModel;
        }

        /// <summary>
        /// A moved item shows the line where it goes; an added module goes where its item puts it.
        /// </summary>
        private bool CanDropOnTreeItem(object dragObject, object dropObject, object customData, DragEventArgs e, ref bool insertBefore, out object insertTarget)
        {
            ProjectTreeItemViewModel dragged = dragObject as ProjectTreeItemViewModel;
            bool canDrop = Main.CanDrop(dragged, dropObject as ProjectTreeItemViewModel);

            insertTarget = canDrop && dragged.Parent != null ? dropObject : null;
            e.Effects = canDrop ? e.AllowedEffects : DragDropEffects.None;

            return canDrop;
        }

        private void DropOnTreeItem(object dragObject, object dropObject, object customData, DragEventArgs e, bool insertBefore, object insertTarget)
        {
            Main.Drop((ProjectTreeItemViewModel)dragObject, (ProjectTreeItemViewModel)dropObject, insertBefore);
        }

        /// <summary>
        /// The details table has a column per heading of the container it shows, and the
        /// container's sort.
        /// </summary>
        private void OnObjectDetailsDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            ProtocolObjectContainerViewModel container = grid.DataContext as ProtocolObjectContainerViewModel;

            grid.Columns.Clear();

            if (container != null)
            {
                SortDescription sort = container.CurrentDetailsSortDescription;

                foreach (string heading in container.ProjectTreeItemDetailsHeadings)
                {
                    grid.Columns.Add(new DataGridTextColumn()
                    {
                        Header = heading,
                        SortMemberPath = heading,
                        SortDirection = heading == sort.PropertyName ? sort.Direction : (ListSortDirection?)null,
                        Binding = new Binding("Details") { Converter = _objectDetailsValueConverter, ConverterParameter = heading }
                    });
                }

                if (container.CustomDetailsComparer != null)
                    ((ListCollectionView)CollectionViewSource.GetDefaultView(container.ProjectTreeItemDetailsList)).CustomSort = (IComparer)container.CustomDetailsComparer;
            }
        }

        /// <summary>
        /// Sorts by the clicked heading with the container's ItemSettingComparer, which compares
        /// the rows' values under that heading (Utilities.DataGrid_CustomSorting compares by a
        /// property of the row type, and these rows keep their cells in a list); clicks toggle the
        /// direction as there. While the container is sorted, moves in the tree leave its rows alone.
        /// </summary>
        private void OnObjectDetailsSorting(object sender, DataGridSortingEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            ProtocolObjectContainerViewModel container = (ProtocolObjectContainerViewModel)grid.DataContext;
            ListSortDirection direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            container.CurrentDetailsSortDescription = new SortDescription(e.Column.SortMemberPath, direction);
            container.CustomDetailsComparer = new ProtocolObjectContainerViewModel.ItemSettingComparer<ProtocolObjectContainerViewModel.ProjectTreeItemDetailsPair>(container.CurrentDetailsSortDescription);
            ((ListCollectionView)CollectionViewSource.GetDefaultView(grid.ItemsSource)).CustomSort = (IComparer)container.CustomDetailsComparer;

            foreach (DataGridColumn column in grid.Columns)
                column.SortDirection = null;

            e.Column.SortDirection = direction;
            e.Handled = true;
        }

        /// <summary>
        /// Program sends these when the application is launched again.
        /// </summary>
        private void ReceiveNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "Show Application":
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;

                    Activate();
                    break;

                case "Load Project":
                    Main.ApplyArguments(Application.Current.Properties["ProjectFilePath"] as string, null);
                    break;

                case "Command Line Options":
                    Main.ApplyArguments(null, Application.Current.Properties["CommandLineOptions"] as List<string>);
                    break;
            }
        }
    }
}
