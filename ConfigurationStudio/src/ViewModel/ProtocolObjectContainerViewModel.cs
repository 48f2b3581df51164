/*
 * Keeps a flat table of rows for a tree container, one row per branch of shown descendants: each
 * row pairs the chain of tree objects with their heading/value pairs. The constructors build the
 * column headings first, then replay a Reset of Children so the rows can be generated. Later
 * changes to Children reach HandleChildrenCollectionChanged, which adds, removes or moves rows and
 * forwards the same change to the parent container, so every ancestor container's table follows
 * along. Setting edits on shown objects arrive through SettingChanged and are written into the
 * matching rows here and in every ancestor. The table can also be exported as a comma-separated
 * file on a background worker.
 */
using ConfigurationStudio.Messaging;
using ConfigurationStudio.Model;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static ConfigurationStudio.Utilities;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// Base for containers whose table mirrors their descendants; rows for an object appear in this
    /// container's table and in the tables of all container ancestors above it.
    /// </summary>
    public abstract class ProtocolObjectContainerViewModel : ProjectTreeItemViewModel
    {
        #region Projected Properties
        /// <summary>
        /// The setter moves the CollectionChanged subscription from the old collection to the new
        /// one. It then replays a Reset when the new collection already has items, so the rows are
        /// rebuilt from it.
        /// </summary>
        public override ObservableCollection<ProjectTreeItemViewModel> Children
        {
            get { return base.Children; }
            protected set
            {
                // Reference comparison: assigning the same collection again does nothing, so the
                // handler is not subscribed twice.
                if (value != Children)
                {
                    if (Children != null)
                    {
                        // Detached before the swap so edits to the old collection stop changing
                        // this table.
                        Children.CollectionChanged -= HandleChildrenCollectionChanged;
                    }

                    base.Children = value;

                    if (Children != null)
                    {
                        Children.CollectionChanged += HandleChildrenCollectionChanged;

                        if (Children.Count > 0)
                        {
                            // A Reset passes no items, so the handler reads the children from the
                            // sender, which must be the collection itself.
                            HandleChildrenCollectionChanged(Children, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When false, a parent container does not make rows for this container itself. Its
        /// children are fed to the parent's handler as an Add instead. A null override in the model
        /// gives false.
        /// </summary>
        public bool IsDetailsGeneratorRoot { get; set; }

        /// <summary>
        /// Column order for the table; it is used to ask generators for values and as the exported
        /// header row. It is filled by AddItemChildrenDetails.
        /// </summary>
        public List<string> ProjectTreeItemDetailsHeadings { get; protected set; }

        /// <summary>
        /// The table rows; each row is rebuilt or edited in place by the handlers below.
        /// </summary>
        public ObservableCollection<ProjectTreeItemDetailsPair> ProjectTreeItemDetailsList { get; protected set; }

        /// <summary>
        /// While PropertyName is empty, Move events reorder rows to follow the tree; a non-empty
        /// PropertyName makes Move events leave the rows where they are.
        /// </summary>
        public SortDescription CurrentDetailsSortDescription { get; set; }

        public IComparer<ProjectTreeItemDetailsPair> CustomDetailsComparer { get; set; }

        public ICommand ExportObjectList { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Order matters here: the lists must exist before headings are gathered, and headings must
        /// exist before the Reset replay. The handler returns at once while
        /// ProjectTreeItemDetailsList is null, so if Children is assigned during the base
        /// constructor, that first replay does nothing and the one at the end of this constructor
        /// builds the rows.
        /// </summary>
        public ProtocolObjectContainerViewModel(ProjectTreeItemModel itemModel)
            : base(itemModel)
        {
            // A null override means false; for example, an override of true marks this container
            // as a root of its own rows.
            IsDetailsGeneratorRoot = (itemModel.IsDetailsGeneratorRootOverride != null) ? ((bool)itemModel.IsDetailsGeneratorRootOverride) : false;

            ProjectTreeItemDetailsList = new ObservableCollection<ProjectTreeItemDetailsPair>();
            ProjectTreeItemDetailsHeadings = new List<string>();
            CurrentDetailsSortDescription = new SortDescription();
            CustomDetailsComparer = null;
            
            ExportObjectList = new RelayCommand(ExecuteExportObjectList, CanExecuteExportObjectList);

            // Headings come before rows because GetItemTreeDetailsList pads each row with "N/A"
            // for every heading that it lacks.
            AddItemChildrenDetails(this);

            if (Children.Count > 0)
            {
                HandleChildrenCollectionChanged(Children, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Copies the headings into a new list and shares the sort description and comparer, but
        /// builds no rows from the source. The rows come from this copy's own Children through the
        /// Reset replay below.
        /// </summary>
        public ProtocolObjectContainerViewModel(ProtocolObjectContainerViewModel item)
            : base(item)
        {
            IsDetailsGeneratorRoot = item.IsDetailsGeneratorRoot;

            ProjectTreeItemDetailsList = new ObservableCollection<ProjectTreeItemDetailsPair>();
            ProjectTreeItemDetailsHeadings = new List<string>(item.ProjectTreeItemDetailsHeadings);
            CurrentDetailsSortDescription = item.CurrentDetailsSortDescription;
            CustomDetailsComparer = item.CustomDetailsComparer;

            ExportObjectList = new RelayCommand(ExecuteExportObjectList, CanExecuteExportObjectList);

            if (Children.Count > 0)
            {
                HandleChildrenCollectionChanged(Children, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        #endregion

        #region Commands/Command Methods
        /// <summary>
        /// Only checks that both lists exist; an empty table still exports a header line.
        /// </summary>
        protected bool CanExecuteExportObjectList()
        {
            return ProjectTreeItemDetailsHeadings != null && ProjectTreeItemDetailsList != null;
        }

        /// <summary>
        /// Exports only when a DeviceViewModel and a ProtocolViewModel ancestor are both found;
        /// otherwise the command does nothing. For example, device "Dev1", protocol "P" and
        /// container "Points" suggest the name "Dev1 P Points Object List".
        /// </summary>
        protected void ExecuteExportObjectList()
        {
          DeviceViewModel device = GetParentItem<DeviceViewModel>();
          ProtocolViewModel protocol = GetParentItem<ProtocolViewModel>();
        
          if (device != null && protocol != null)
          {
            string initialFileName;

            // For a protocol item its own Name already holds the protocol part, so the protocol
            // name is not added twice.
            if (this is ProtocolViewModel)
            {
              initialFileName = device.Name + " " + Name + " Object List";
            }
            else
            {
              initialFileName = device.Name + " " + protocol.Name + " " + Name + " Object List";
            }

            // Splitting on the invalid file name characters and joining with "_" replaces each
            // such character with an underscore, so "A/B" becomes "A_B".
            FileDialogMessage fileDialogMessage = new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.SaveFileDialog, ExportObjectListDialogMessageCallback)
            {
              FileName = string.Join("_", initialFileName.Split(Path.GetInvalidFileNameChars())),
              Filter = "CSV (Comma delimited) (*.csv)|*.csv"
            };

            // Whoever handles FileDialogMessage shows the dialog and calls
            // ExportObjectListDialogMessageCallback with the outcome and the chosen path.
            Messenger.Default.Send<FileDialogMessage>(fileDialogMessage);
          }
        }

        /// <summary>
        /// Only a result of true proceeds; false or null is treated as a cancelled dialog and
        /// writes nothing.
        /// </summary>
        protected void ExportObjectListDialogMessageCallback(bool? result, string filePath)
        {
            if (result == true && ProjectTreeItemDetailsHeadings != null && ProjectTreeItemDetailsList != null)
            {
                // The file is written off the UI thread; busy status is shown before the worker
                // starts and cleared when it completes.
                BackgroundWorker generator = new BackgroundWorker();
                // The headings and rows are copied here, on the UI thread, so edits made while the
                // file is written do not reach the worker.
                List<string> headings = new List<string>(ProjectTreeItemDetailsHeadings);
                List<ProjectTreeItemDetailsPair> rows = new List<ProjectTreeItemDetailsPair>(ProjectTreeItemDetailsList);

                // This runs on a pool thread and reads only the copies.
                generator.DoWork += (object obj, DoWorkEventArgs workArgs) =>
                {
                    // The path comes in through RunWorkerAsync. An empty path sets Result to
                    // false, and the completion handler reports that as a generic error.
                    string path = workArgs.Argument as string;
                    if (!String.IsNullOrEmpty(path))
                    {
                        // new StreamWriter(path) creates the file or overwrites an existing one.
                        using (StreamWriter writer = new StreamWriter(path))
                        {
                            // Header line: commas are stripped from headings rather than quoted,
                            // so "A,B" is written as "AB". Separators go only between columns, so
                            // there is no trailing comma.
                            for (int i = 0; i < headings.Count; i++)
                            {
                                // A null heading leaves an empty cell but still keeps its
                                // separator.
                                if (headings[i] != null)
                                {
                                    writer.Write(headings[i].Replace(",", null));
                                }

                                if (i + 1 < headings.Count)
                                {
                                    writer.Write(",");
                                }
                            }

                            writer.WriteLine();

                            // One output line per row, with cells in heading order. A null row or
                            // a row with null Details still ends the line, so it writes a blank
                            // line.
                            foreach (ProjectTreeItemDetailsPair itemPair in rows)
                            {
                                if (itemPair != null && itemPair.Details != null)
                                {
                                    for (int i = 0; i < headings.Count; i++)
                                    {
                                        KeyValuePair<string, string> detail = itemPair.Details.Find(match => match.Key == headings[i]);
                                        if (!detail.Equals(new KeyValuePair<string, string>()) && detail.Value != null)
                                        {
                                            writer.Write(detail.Value.Replace(",", null));
                                        }

                                        if (i + 1 < headings.Count)
                                        {
                                            writer.Write(",");
                                        }
                                    }
                                }

                                writer.WriteLine();
                            }
                        }

                        workArgs.Result = true;
                    }
                    else
                    {
                        workArgs.Result = false;
                    }
                };

                // RunWorkerCompleted is raised on the thread that started the worker when that
                // thread has a synchronization context, so the dialog messages go out from the UI
                // thread.
                generator.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs workArgs) =>
                {
                    bool success = false;

                    // Error is checked before Result is read, because reading
                    // RunWorkerCompletedEventArgs.Result after DoWork has thrown raises an
                    // exception.
                    if (workArgs != null && workArgs.Error == null && workArgs.Result != null)
                    {
                        success = (bool)workArgs.Result;
                    }

                    if (workArgs.Error != null)
                    {
                        // An exception in DoWork, such as a locked file, is shown with its
                        // message.
                        DialogMessage message = new DialogMessage("An error occurred while exporting the object list:\n\n" + workArgs.Error.Message, null);
                        message.Caption = Utilities.GetApplicationTitle();
                        message.Icon = MessageBoxImage.Error;
                        Messenger.Default.Send<DialogMessage>(message);
                    }
                    else if (!success)
                    {
                        DialogMessage message = new DialogMessage("An error occurred while exporting the object list.", null);
                        message.Caption = Utilities.GetApplicationTitle();
                        message.Icon = MessageBoxImage.Error;
                        Messenger.Default.Send<DialogMessage>(message);
                    }

                    // Sent in every outcome to clear the busy status set before the worker
                    // started.
                    Messenger.Default.Send<AppStatusMessage>(new AppStatusMessage(false, "Exporting Object List..."));
                };

                Messenger.Default.Send<AppStatusMessage>(new AppStatusMessage(true, "Exporting Object List..."));

                generator.RunWorkerAsync(filePath);
            }
        }
        #endregion

        #region Private/Protected/Internal Methods
        /// <summary>
        /// Keeps the rows in step with a children collection. The sender can be this container's
        /// Children, a non-root child container's Children when called recursively, or a
        /// descendant's collection forwarded by a child container. Move, Reset, Remove, Replace and
        /// Add are each handled, and the change is then passed up to the parent container when the
        /// rows here changed in a way the parent must repeat.
        /// </summary>
        protected virtual void HandleChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && ProjectTreeItemDetailsList != null)
            {
                IList list = null;
                IList resetItems = null;
                int startingPosition;
                int endingPosition;
                List<ProjectTreeItemDetailsPair> itemTreeDetails;
                List<KeyValuePair<string, string>> objectDetails;
         
                ProjectTreeItemViewModel found = null;

                ProjectTreeItemViewModel currentMatch;
                ProtocolObjectContainerViewModel parentObjectCollection;

                // Set when the parent must repeat this change. The appending paths clear it
                // because AppendObjectToDetails, UpdateObjectDetails and RemoveObjectFromDetails
                // already walk up the ancestors themselves.
                bool needToNotifyParent = false;

                // Only single-item moves are handled; with several old items, found stays null and
                // no rows move.
                if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    if (e.OldItems != null && e.OldItems.Count == 1)
                    {
                        found = e.OldItems[0] as ProjectTreeItemViewModel;
                    }

                    // Rows follow the tree only while no sort is active and the moved item is a
                    // shown generator that has rows of its own, meaning it does not append to its
                    // parent.
                    if (String.IsNullOrEmpty(CurrentDetailsSortDescription.PropertyName) && found != null && found is IObjectDetailsListGenerator && found.ShowInObjectDetails && !((IObjectDetailsListGenerator)found).AppendsToParentDetails)
                    {
                        // The sender already holds the new order, so items after NewStartingIndex
                        // are the ones the moved item now sits before.
                        list = sender as IList;

                        // With no shown sibling after the new position, the block moves to the end
                        // of the table.
                        endingPosition = ProjectTreeItemDetailsList.Count;

                        // find the first available item in the same branch that is affected by the move
                        // to set the ending position of the object to be moved
                        for (int i = e.NewStartingIndex + 1; i < list.Count; i++)
                        {
                            currentMatch = list[i] as ProjectTreeItemViewModel;
                            if (currentMatch != null && currentMatch.ShowInObjectDetails)
                            {
                                for (int j = 0; j < ProjectTreeItemDetailsList.Count; j++)
                                {
                                    if (ProjectTreeItemDetailsList[j].Objects.Contains(currentMatch))
                                    {
                                        endingPosition = j;
                                        break;
                                    }
                                }

                                // Only the first shown sibling is used; if it has no rows, the
                                // ending position stays at the end of the table.
                                break;
                            }
                        }

                        // find the start of the branch that the moved object is in
                        startingPosition = -1;
                        int rangeCount = 0;
                        for (int i = 0; i < ProjectTreeItemDetailsList.Count; i++)
                        {
                            if (ProjectTreeItemDetailsList[i].Objects.Contains(found))
                            {
                                if (rangeCount == 0)
                                {
                                    startingPosition = i;
                                }

                                rangeCount++;
                            }
                            else
                            {
                                if (rangeCount > 0)
                                {
                                    break;
                                }
                            }
                        }

                        // movement operation
                        if (startingPosition >= 0)
                        {
                            // Moving up, each row goes to endingPosition and both indexes advance,
                            // so block rows 5 and 6 with an end of 2 land at 2 and 3. Moving down,
                            // the block's first row keeps sliding into the start slot, so each
                            // Move to endingPosition - 1 keeps the order: rows 1 and 2 with an end
                            // of 5 end at 3 and 4. Nothing moves when the block is already in
                            // place.
                            for (; rangeCount > 0; rangeCount--)
                            {
                                if (startingPosition > endingPosition)
                                {
                                    ProjectTreeItemDetailsList.Move(startingPosition, endingPosition);
                                    startingPosition++;
                                    endingPosition++;
                                }
                                else if (startingPosition < endingPosition - 1)
                                {
                                    ProjectTreeItemDetailsList.Move(startingPosition, endingPosition - 1);
                                }
                            }
                        }
                    }

                    // Set even when the move was skipped here, so each ancestor checks the same
                    // move against its own table and sort.
                    needToNotifyParent = true;
                }
                else
                {
                    // A Reset drops every row. The first object of each row, its topmost ancestor
                    // below this container, is kept so the parent can remove the same branches.
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        // create a list of items in the first column (holds each branch)
                        resetItems = new List<ProjectTreeItemViewModel>();
                        foreach (ProjectTreeItemDetailsPair itemPair in ProjectTreeItemDetailsList)
                        {
                            // Objects[0] is the top of the row's chain, because
                            // GetItemTreeDetailsList puts ancestors at the front.
                            if (itemPair.Objects != null && itemPair.Objects.Count > 0 && !resetItems.Contains(itemPair.Objects[0]))
                            {
                                resetItems.Add(itemPair.Objects[0]);
                            }

                            // The objects of the cleared rows stop pushing updates to this table;
                            // the rebuild below subscribes the current ones again.
                            itemPair.Objects?.ForEach(rowObject => rowObject.SettingChanged -= HandleObjectDetailsItemPropertyChanged);
                        }

                        ProjectTreeItemDetailsList.Clear();
                        needToNotifyParent = true;
                    }

                    // Replace first removes the rows of the old items here, and the Add branch
                    // below then builds rows for the new ones.
                    if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        list = e.OldItems;
                        if (list != null)
                        {
                            foreach (ProjectTreeItemViewModel child in list)
                            {
                                // An appending child has no rows of its own; its values sit in the
                                // rows of its nearest non-appending ancestor generator, which live
                                // in that generator's parent container and the containers above
                                // it.
                                if (child is IObjectDetailsListGenerator && ((IObjectDetailsListGenerator)child).AppendsToParentDetails)
                                {
                                    parentObjectCollection = null;

                                    // Nearest ancestor that generates details without appending;
                                    // its Parent's table holds the rows that carry this child's
                                    // values.
                                    found = GetParentDetailsGenerator(child);
                                    if (found != null)
                                    {
                                        parentObjectCollection = (found.Parent as ProtocolObjectContainerViewModel);
                                    }

                                    if (parentObjectCollection != null)
                                    {
                                      objectDetails = new List<KeyValuePair<string, string>>();

                                      foreach (KeyValuePair<string, string> detail in ((IObjectDetailsListGenerator)child).GenerateObjectDetailsList(ProjectTreeItemDetailsHeadings))
                                      {
                                          // Each heading the child produces is set to "N/A", so
                                          // its columns in those rows no longer show its values.
                                          objectDetails.Add(new KeyValuePair<string, string>(detail.Key, "N/A"));
                                      }

                                      parentObjectCollection.UpdateObjectDetails(child, objectDetails);
                                      // Values are cleared before the object is cut from the rows,
                                      // because UpdateObjectDetails finds rows by the child being
                                      // in Objects.
                                      parentObjectCollection.RemoveObjectFromDetails(child);
                                    }

                                    needToNotifyParent = false;
                                }
                                else
                                {
                                    // Every row whose chain contains the removed child is dropped,
                                    // which covers the rows of all its descendants too.
                                    List<ProjectTreeItemDetailsPair> matchingEntries = ProjectTreeItemDetailsList.Where(pair => pair.Objects.Contains(child)).ToList();
                                    if (matchingEntries != null)
                                    {
                                        foreach (ProjectTreeItemDetailsPair currentEntry in matchingEntries)
                                        {
                                            ProjectTreeItemDetailsList.Remove(currentEntry);
                                        }

                                        needToNotifyParent = true;
                                    }
                                }

                                // The removed child stops sending setting edits to this table.
                                child.SettingChanged -= HandleObjectDetailsItemPropertyChanged;
                            }
                        }
                    }

                    if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Reset || e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            // A Reset carries no NewItems, so the current collection is read from
                            // the sender.
                            list = sender as IList;
                        }
                        else
                        {
                            list = e.NewItems;
                        }

                        if (list != null)
                        {
                            foreach (ProjectTreeItemViewModel child in list)
                            {
                                // Hidden children and children that generate no details get no
                                // rows and no subscription.
                                if (child != null && child is IObjectDetailsListGenerator && child.ShowInObjectDetails)
                                {
                                    // A non-root container gets no rows of its own here: its
                                    // children are replayed as an Add, with its Children as the
                                    // sender, and that recursive call places the rows and notifies
                                    // the parent itself.
                                    if (child is ProtocolObjectContainerViewModel && !((ProtocolObjectContainerViewModel)child).IsDetailsGeneratorRoot)
                                    {
                                        if (child.Children != null && child.Children.Count > 0)
                                        {
                                            HandleChildrenCollectionChanged(child.Children, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, child.Children));
                                        }

                                        needToNotifyParent = false;
                                    }
                                    else
                                    {
                                        // An appending child joins the rows of its nearest
                                        // non-appending ancestor generator instead of getting new
                                        // rows. Its object is added to those rows first, so
                                        // UpdateObjectDetails can then find them and write its
                                        // values.
                                        if (((IObjectDetailsListGenerator)child).AppendsToParentDetails)
                                        {
                                            parentObjectCollection = null;

                                            found = GetParentDetailsGenerator(child);
                                            if (found != null)
                                            {
                                                parentObjectCollection = (found.Parent as ProtocolObjectContainerViewModel);
                                            }

                                            if (parentObjectCollection != null)
                                            {
                                                parentObjectCollection.AppendObjectToDetails(found, child);

                                                // Values are asked for with this container's
                                                // headings, so only columns this table knows are
                                                // filled.
                                                objectDetails = ((IObjectDetailsListGenerator)child).GenerateObjectDetailsList(ProjectTreeItemDetailsHeadings);
                                                parentObjectCollection.UpdateObjectDetails(child, objectDetails);
                                            }

                                            needToNotifyParent = false;
                                        }
                                        else
                                        {
                                            // Builds the rows for the child's whole subtree,
                                            // carrying ancestor values from just below this
                                            // container down.
                                            itemTreeDetails = GetItemTreeDetailsList(child, ProjectTreeItemDetailsHeadings);
                                            if (itemTreeDetails != null)
                                            {
                                                // An empty table or a direct child appends at the
                                                // end; a Reset adds the direct children in
                                                // collection order, so the rows follow it.
                                                if (ProjectTreeItemDetailsList.Count == 0 || Children.Contains(child))
                                                {
                                                    foreach (ProjectTreeItemDetailsPair pair in itemTreeDetails)
                                                    {
                                                        ProjectTreeItemDetailsList.Add(pair);
                                                    }
                                                }
                                                else
                                                {
                                                    // Otherwise the child is deeper, either recursed or
                                                    // forwarded, so the direct child of this container
                                                    // that holds it is found by climbing Parent.
                                                    found = child.Parent;

                                                    while (found != null && !Children.Contains(found))
                                                    {
                                                        found = found.Parent;
                                                    }

                                                    if (found != null)
                                                    {
                                                        startingPosition = -1;

                                                        // The new rows go right after the last row of that
                                                        // direct child. If it has none, earlier siblings are
                                                        // tried in turn: with Children [A, B, C], a new row
                                                        // under C where C has no rows and B's last row is at
                                                        // 7 goes in at 8.
                                                        int parentIndex = Children.IndexOf(found);
                                                        while (startingPosition < 0 && parentIndex >= 0)
                                                        {
                                                            for (int i = ProjectTreeItemDetailsList.Count - 1; i >= 0; i--)
                                                            {
                                                                if (ProjectTreeItemDetailsList[i].Objects.Contains(found))
                                                                {
                                                                    startingPosition = i + 1;
                                                                    break;
                                                                }
                                                            }

                                                            if (startingPosition < 0)
                                                            {
                                                                parentIndex--;
                                                                if (parentIndex >= 0)
                                                                {
                                                                    found = Children[parentIndex];
                                                                }
                                                            }
                                                        }

                                                        // No earlier sibling has rows, so the new rows go at
                                                        // the top.
                                                        if (startingPosition < 0)
                                                        {
                                                            startingPosition = 0;
                                                        }

                                                        foreach (ProjectTreeItemDetailsPair pair in itemTreeDetails)
                                                        {
                                                            // The post-increment keeps the new rows in their
                                                            // generated order.
                                                            ProjectTreeItemDetailsList.Insert(startingPosition++, pair);
                                                        }
                                                    }
                                                }

                                                needToNotifyParent = true;
                                            }
                                        }
                                    }
                                    // Subscribed for every shown generator, including non-root
                                    // containers and appending objects, so a setting edit always
                                    // reaches the rows that hold its values. A child added again
                                    // is subscribed once.
                                    child.SettingChanged -= HandleObjectDetailsItemPropertyChanged;
                                    child.SettingChanged += HandleObjectDetailsItemPropertyChanged;
                                }
                            }
                        }
                    }
                }

                // The parent repeats the change on its own table, and its own handler forwards it
                // further, so the change climbs to the top container.
                if (needToNotifyParent)
                {
                    parentObjectCollection = this.Parent as ProtocolObjectContainerViewModel;
                    if (parentObjectCollection != null)
                    {
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            // A Reset is passed up as a Replace: the old items are the branch
                            // heads collected above, so the parent drops those rows, and the new
                            // items are the current collection, so it rebuilds them.
                            parentObjectCollection.HandleChildrenCollectionChanged(sender, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender as IList, resetItems));
                        }
                        else
                        {
                            // Other actions are forwarded unchanged with the same sender, so the
                            // parent reads the same indexes and items.
                            parentObjectCollection.HandleChildrenCollectionChanged(sender, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the values for only the settings that changed and writes them into every row
        /// holding the sender, here and in all container ancestors.
        /// </summary>
        protected virtual void HandleObjectDetailsItemPropertyChanged(object sender, ProjectTreeItemViewModel.SettingChangedEventArgs e)
        {
            ProjectTreeItemViewModel item = sender as ProjectTreeItemViewModel;
            IObjectDetailsListGenerator generator = sender as IObjectDetailsListGenerator;
            if (item != null && generator != null && item.ShowInObjectDetails)
            {
                if (e != null && e.Settings != null)
                {
                    // Headings are made from the changed settings with the same method
                    // AddItemChildrenDetails uses, so they match the column keys.
                    List<string> headingNames = new List<string>();
                    foreach (SettingViewModel setting in e.Settings)
                    {
                        headingNames.Add(setting.GetSettingHeadingString());
                    }

                    List<KeyValuePair<string, string>> objectDetails = generator.GenerateObjectDetailsList(headingNames);

                    // Headings the generator did not return are padded with "N/A": settings X and
                    // Y with only X returned gives Y = "N/A", so a stale value is overwritten.
                    // Padding is skipped when the counts already match.
                    if (objectDetails != null && objectDetails.Count != headingNames.Count)
                    {
                        foreach(string heading in headingNames)
                        {
                            KeyValuePair<string, string> detail = objectDetails.Find(pair => pair.Key.Equals(heading));
                            if (detail.Equals(new KeyValuePair<string, string>()))
                            {
                                objectDetails.Add(new KeyValuePair<string, string>(heading, "N/A"));
                            }
                        }
                    }

                  // UpdateObjectDetails only replaces keys already present in a row; headings this
                  // table lacks are ignored.
                  UpdateObjectDetails(item, objectDetails);
                }
            }
        }

        /// <summary>
        /// Merges the visible setting headings of every unique descendant into one column list,
        /// keeping each child's own relative order. A heading not yet in the list is held as an
        /// orphan until the next known heading is found and is then inserted just before it: with
        /// list [A, C] and settings A, B, C, B goes in before C to give [A, B, C]. Orphans left at
        /// the end of a child are appended.
        /// </summary>
        protected void AddItemChildrenDetails(ProjectTreeItemViewModel item)
        {
            string heading;
            List<ProjectTreeItemViewModel> childrenList;

            List<string> orphanedHeadings = new List<string>();

            childrenList = GetUniqueChildrenList(item);

            foreach (ProjectTreeItemViewModel child in childrenList)
            {
                if (child is IObjectDetailsListGenerator && child.ShowInObjectDetails)
                {
                    if (child.Settings != null)
                    {
                        bool typeHeadingAdded = false;

                        // Add headings that identify Node/SubNode packet types
                        if (child is NodeViewModel)
                        {
                            // List<string>.Find returns null when no heading matches, which is how
                            // "not added yet" is tested.
                            if (ProjectTreeItemDetailsHeadings.Find(name => name == "Transaction Type") == null)
                            {
                                if (child.Id == (uint)eNode5TT.eT5_MSTP_Data_Expecting_Reply || child.Id == (uint)eNode5TT.eT5_MSTP_Data_Not_Expecting_Reply)
                                {
                                    ProjectTreeItemDetailsHeadings.Add("Transaction Type");
                                    typeHeadingAdded = true;
                                }
                            }
                        }
                        if (!typeHeadingAdded && child is SubNodeViewModel)
                        {
                            if (ProjectTreeItemDetailsHeadings.Find(name => name == "Packet Type") == null)
                            {
                                if (child.Id == (uint)eSMASData.eSMASD_Read_Data || child.Id == (uint)eSMASData.eSMASD_Write_Data)
                                {
                                    ProjectTreeItemDetailsHeadings.Add("Packet Type");
                                    typeHeadingAdded = true;
                                }
                            }
                        }
                        // ProtocolObjectViewModel children get "Object Type" only when no node or
                        // packet type heading was added for the same child.
                        if (!typeHeadingAdded && child is ProtocolObjectViewModel)
                        {
                            if (ProjectTreeItemDetailsHeadings.Find(name => name == "Object Type") == null)
                            {
                                ProjectTreeItemDetailsHeadings.Add("Object Type");
                            }
                        }

                        int lastFoundIndex = -1;
                        int existingHeadingIndex;

                        for (int i = 0; i < child.Settings.Count; i++)
                        {
                            if (!child.Settings[i].IsSettingHidden)
                            {
                                heading = child.Settings[i].GetSettingHeadingString();
                                // The index of the previous known heading, so a known heading
                                // found earlier in the list can be moved after it.
                                existingHeadingIndex = lastFoundIndex;
                                lastFoundIndex = ProjectTreeItemDetailsHeadings.IndexOf(heading);
                                if (lastFoundIndex >= 0)
                                {
                                    // A known heading sitting before the previous one is moved to
                                    // that previous index: with list [C, A] and settings A, C, C
                                    // is moved so the list becomes [A, C].
                                    if (lastFoundIndex < existingHeadingIndex)
                                    {
                                        ProjectTreeItemDetailsHeadings.RemoveAt(lastFoundIndex);
                                        ProjectTreeItemDetailsHeadings.Insert(existingHeadingIndex, heading);
                                        lastFoundIndex = existingHeadingIndex;
                                    }

                                    if (orphanedHeadings.Count > 0)
                                    {
                                        for (int j = orphanedHeadings.Count - 1; j >= 0; j--)
                                        {
                                            // Inserting from the last orphan back to the first at
                                            // the same index keeps the orphans in their original
                                            // order, just before the matched heading.
                                            ProjectTreeItemDetailsHeadings.Insert(lastFoundIndex, orphanedHeadings[j]);
                                        }

                                        orphanedHeadings.Clear();
                                    }
                                }
                                else
                                {
                                    orphanedHeadings.Add(heading);
                                }
                            }
                        }

                        if (orphanedHeadings.Count > 0)
                        {
                            ProjectTreeItemDetailsHeadings.AddRange(orphanedHeadings);
                            orphanedHeadings.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree level by level through Children plus AvailableModules and returns the
        /// items in that breadth order. Below the first level, items of the same type and Id under
        /// different parents are kept only once, in an order merged the same way as the headings.
        /// Only the kept items are walked further, so the descendants of a dropped duplicate are
        /// not visited.
        /// </summary>
        protected List<ProjectTreeItemViewModel> GetUniqueChildrenList(ProjectTreeItemViewModel item)
        {
            List<ProjectTreeItemViewModel> uniqueChildren = new List<ProjectTreeItemViewModel>();

            List<ProjectTreeItemViewModel> currentChildren = new List<ProjectTreeItemViewModel>();
            List<ProjectTreeItemViewModel> tempChildren = new List<ProjectTreeItemViewModel>();
            List<ProjectTreeItemViewModel> orphanedChildren = new List<ProjectTreeItemViewModel>();

            // Union keeps the first of any items that compare equal, so an item in both Children
            // and AvailableModules appears once.
            currentChildren.AddRange(item.Children.Union(item.AvailableModules));

            while (currentChildren.Count > 0)
            {
                tempChildren.AddRange(currentChildren);
                currentChildren.Clear();
                // Each level is added to the result before the next level is built from it.
                uniqueChildren.AddRange(tempChildren);

                for (int i = 0; i < tempChildren.Count; i++)
                {
                    int lastFoundIndex = -1;
                    int existingTypeIndex;

                    ProjectTreeItemViewModel match;

                    foreach (ProjectTreeItemViewModel child in tempChildren[i].Children.Union(tempChildren[i].AvailableModules))
                    {
                        existingTypeIndex = lastFoundIndex;

                        // Items match by runtime type and Id, not by reference, so equal items
                        // under different parents merge into the first one seen.
                        match = currentChildren.FirstOrDefault(candidate => candidate.GetType() == child.GetType() && candidate.Id == child.Id);
                        if (match != null)
                        {
                            lastFoundIndex = currentChildren.IndexOf(match);
                        }
                        else
                        {
                            lastFoundIndex = -1;
                        }

                        if (lastFoundIndex >= 0)
                        {
                            // With A's children [X1, Y1] and B's children [Z2, Y2], where Y1 and
                            // Y2 match, Z2 is held as an orphan and then inserted before Y1,
                            // giving [X1, Z2, Y1]; with B's children [Y2, Z2], Z2 is appended
                            // instead, giving [X1, Y1, Z2].
                            if (lastFoundIndex < existingTypeIndex)
                            {
                                currentChildren.RemoveAt(lastFoundIndex);

                                currentChildren.Insert(existingTypeIndex, match);
                                lastFoundIndex = existingTypeIndex;
                            }

                            if (orphanedChildren.Count > 0)
                            {
                                for (int j = orphanedChildren.Count - 1; j >= 0; j--)
                                {
                                    currentChildren.Insert(lastFoundIndex, orphanedChildren[j]);
                                }

                                orphanedChildren.Clear();
                            }
                        }
                        else
                        {
                            orphanedChildren.Add(child);
                        }
                    }

                    if (orphanedChildren.Count > 0)
                    {
                        currentChildren.AddRange(orphanedChildren);
                        orphanedChildren.Clear();
                    }
                }

                tempChildren.Clear();
            }

            return uniqueChildren;
        }

        /// <summary>
        /// Climbs Parent recursively past any ancestor that is not a generator or that appends to
        /// its own parent, and returns the first one that makes its own rows. It returns null when
        /// the top is reached first.
        /// </summary>
        protected ProjectTreeItemViewModel GetParentDetailsGenerator(ProjectTreeItemViewModel item)
        {
            if (item != null && item.Parent != null)
            {
                IObjectDetailsListGenerator generator = item.Parent as IObjectDetailsListGenerator;
                if (generator != null && !generator.AppendsToParentDetails)
                {
                    return item.Parent;
                }
                else
                {
                    return GetParentDetailsGenerator(item.Parent);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the rows for the subtree under item. Each row's Objects run from the highest
        /// ancestor below this container down through item to one descendant generator, and its
        /// Details hold their values. Every row is padded so each given heading appears. Returns
        /// null for a null or hidden item or null headings, and an empty list when item does not
        /// generate details.
        /// </summary>
        private List<ProjectTreeItemDetailsPair> GetItemTreeDetailsList(ProjectTreeItemViewModel item, List<string> headings, bool includeParents = true)
        {
            ProjectTreeItemViewModel currentParent;
            ProtocolObjectContainerViewModel parentObjectCollection;
            IObjectDetailsListGenerator parentGenerator;
            List<ProjectTreeItemViewModel> overrideDetailsObjects;

            List<ProjectTreeItemDetailsPair> treeDetails = null;
            List<KeyValuePair<string, string>> itemDetails;
            List<ProjectTreeItemDetailsPair> childTreeDetails;
            List<KeyValuePair<string, string>> curDetails;
            KeyValuePair<string, string> foundDetail;
            List<string> remainingHeadings;

            bool foundMatchingChildren = false;

            if (item != null && headings != null && item.ShowInObjectDetails)
            {
                treeDetails = new List<ProjectTreeItemDetailsPair>();

                overrideDetailsObjects = new List<ProjectTreeItemViewModel>();
                itemDetails = new List<KeyValuePair<string, string>>();

                // Get details for all parent items
                if (includeParents)
                {
                    // Walks up to, but not including, this container. Each ancestor's values are
                    // put in front, so the values and objects end up ordered from the top down.
                    for (currentParent = item.Parent; currentParent != null && !currentParent.Equals(this); currentParent = currentParent.Parent)
                    {
                        parentGenerator = currentParent as IObjectDetailsListGenerator;
                        if (parentGenerator != null)
                        {
                            curDetails = parentGenerator.GenerateObjectDetailsList(headings);
                            foreach (KeyValuePair<string, string> kvPair in curDetails)
                            {
                                // When a higher ancestor gives a key that a deeper one already
                                // gave, the deeper pair is removed, so the higher ancestor's value
                                // is kept.
                                foundDetail = itemDetails.Find(pair => pair.Key.Equals(kvPair.Key));
                                if (!foundDetail.Equals(new KeyValuePair<string, string>()))
                                {
                                    itemDetails.Remove(foundDetail);
                                }
                            }

                            overrideDetailsObjects.Insert(0, currentParent);
                            itemDetails.InsertRange(0, curDetails);
                        }
                    }
                }

                parentGenerator = item as IObjectDetailsListGenerator;
                parentObjectCollection = item as ProtocolObjectContainerViewModel;
                if (parentGenerator != null)
                {
                    curDetails = parentGenerator.GenerateObjectDetailsList(headings);

                    overrideDetailsObjects.Add(item);
                    itemDetails.AddRange(curDetails);

                    if (item.Children != null && item.Children.Count > 0)
                    {
                        // Children are only asked for headings that item and its ancestors have
                        // not already filled; includeParents is false because those values are
                        // already in itemDetails.
                        remainingHeadings = headings.Where(heading => !itemDetails.Exists(pair => pair.Key.Equals(heading))).ToList();

                        foreach (ProjectTreeItemViewModel child in item.Children)
                        {
                            if (child != null && child is IObjectDetailsListGenerator && child.ShowInObjectDetails)
                            {
                                childTreeDetails = GetItemTreeDetailsList(child, remainingHeadings, false);

                                if (childTreeDetails != null)
                                {
                                    foreach (ProjectTreeItemDetailsPair childPair in childTreeDetails)
                                    {
                                        // An appending child of a container item is merged into
                                        // item's own row: its objects are added and its values are
                                        // added except "N/A" ones, so its padding does not hide
                                        // real values.
                                        if (parentObjectCollection != null && ((IObjectDetailsListGenerator)child).AppendsToParentDetails)
                                        {
                                            overrideDetailsObjects.AddRange(childPair.Objects);
                                            itemDetails.AddRange(childPair.Details.Where(pair => pair.Value != "N/A"));

                                            foundMatchingChildren = true;
                                        }
                                        else
                                        {
                                            // A non-appending child gets its own row, prefixed
                                            // with item's chain and values; ToList makes copies,
                                            // so these rows do not share lists with each other.
                                            treeDetails.Add(new ProjectTreeItemDetailsPair(overrideDetailsObjects.Concat(childPair.Objects).ToList(), itemDetails.Concat(childPair.Details).ToList()));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Item gets a row of its own when it is a leaf or when something was appended
                    // into it; a container whose children all make their own rows has none.
                    if (item.Children == null || item.Children.Count == 0 || foundMatchingChildren)
                    {
                        treeDetails.Add(new ProjectTreeItemDetailsPair(overrideDetailsObjects, itemDetails));
                    }
                    
                    // For example, with headings [A, B] and a row holding only A, B is added as
                    // "N/A", so the export and the setting updates find every column.
                    foreach (string heading in headings)
                    {
                        foreach (ProjectTreeItemDetailsPair pair in treeDetails)
                        {
                            foundDetail = pair.Details.Find(pred =>
                            {
                                return pred.Key.Equals(heading);
                            });

                            if (foundDetail.Equals(new KeyValuePair<string, string>()))
                            {
                                pair.Details.Add(new KeyValuePair<string, string>(heading, "N/A"));
                            }
                        }
                    }
                }
            }
            
            return treeDetails;
        }

        /// <summary>
        /// For every row holding item, replaces the values of keys the row already has and then
        /// puts a new pair object at the same index. Setting an index on ObservableCollection
        /// raises a Replace event, which is how views see the change, since the pair raises no
        /// events. It then repeats the update in the parent container.
        /// </summary>
        private void UpdateObjectDetails(ProjectTreeItemViewModel item, List<KeyValuePair<string, string>> itemDetails)
        {
            if (item != null && itemDetails != null)
            {
                int foundIndex;

                for (int i = 0; i < ProjectTreeItemDetailsList.Count; i++)
                {
                    if (ProjectTreeItemDetailsList[i].Objects.Contains(item))
                    {
                        foreach (KeyValuePair<string, string> detail in itemDetails)
                        {
                            foundIndex = ProjectTreeItemDetailsList[i].Details.FindIndex(pair => pair.Key.Equals(detail.Key));
                            if (foundIndex >= 0)
                            {
                                ProjectTreeItemDetailsList[i].Details[foundIndex] = new KeyValuePair<string, string>(detail.Key, detail.Value);
                            }
                        }

                        ProjectTreeItemDetailsList[i] = new ProjectTreeItemDetailsPair(ProjectTreeItemDetailsList[i].Objects, ProjectTreeItemDetailsList[i].Details);
                    }
                }

                ProtocolObjectContainerViewModel parent = this.Parent as ProtocolObjectContainerViewModel;
                if (parent != null)
                {
                    parent.UpdateObjectDetails(item, itemDetails);
                }
            }
        }

        /// <summary>
        /// Adds newItem to the chain of every row that holds matchingItem, here and in every
        /// container ancestor. The Objects lists change in place and raise no collection event.
        /// </summary>
        private void AppendObjectToDetails(ProjectTreeItemViewModel matchingItem, ProjectTreeItemViewModel newItem)
        {
            if (matchingItem != null && newItem != null)
            {
                foreach (ProjectTreeItemDetailsPair pair in ProjectTreeItemDetailsList)
                {
                    if (pair.Objects.Contains(matchingItem))
                    {
                        pair.Objects.Add(newItem);
                    }
                }

                ProtocolObjectContainerViewModel parent = this.Parent as ProtocolObjectContainerViewModel;
                if (parent != null)
                {
                    parent.AppendObjectToDetails(matchingItem, newItem);
                }
            }
        }

        /// <summary>
        /// Cuts each row's chain from item to the end, so [P, G, C, D] with C removed becomes [P,
        /// G]. The same is then done in every container ancestor.
        /// </summary>
        private void RemoveObjectFromDetails(ProjectTreeItemViewModel item)
        {
            if (item != null)
            {
                ProtocolObjectContainerViewModel parent;
                foreach (ProjectTreeItemDetailsPair pair in ProjectTreeItemDetailsList)
                {
                    int index = pair.Objects.IndexOf(item);
                    if (index >= 0)
                    {
                        pair.Objects.RemoveRange(index, pair.Objects.Count - index);
                    }
                }

                parent = this.Parent as ProtocolObjectContainerViewModel;
                if (parent != null)
                {
                    parent.RemoveObjectFromDetails(item);
                }
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// One table row: the chain of tree objects it belongs to and its heading/value pairs. Both
        /// lists are edited in place by the methods above.
        /// </summary>
        public class ProjectTreeItemDetailsPair
        {
            public List<ProjectTreeItemViewModel> Objects { get; private set; }
            public List<KeyValuePair<string, string>> Details { get; private set; }

            public ProjectTreeItemDetailsPair(List<ProjectTreeItemViewModel> objects, List<KeyValuePair<string, string>> details)
            {
                Objects = objects;
                Details = details;
            }
        }

        /// <summary>
        /// Orders rows by the value under the sort heading, using AlphaNumericCompare, and reverses
        /// the result for a descending sort. A row without that heading passes a null Value to the
        /// comparison.
        /// </summary>
        public class ItemSettingComparer<T> : SortComparer<T> where T : ProjectTreeItemDetailsPair
        {
            public ItemSettingComparer(SortDescription sortDesc)
                : base(sortDesc)
            {
            }

            public override int Compare(T x, T y)
            {
                int retval = 0;

                ProjectTreeItemDetailsPair item1 = x;
                ProjectTreeItemDetailsPair item2 = y;

                // Copied to a local so the Find lambdas below capture the sort description value.
                SortDescription sortDesc = this._sortDesc;

                // A null row or a row with null Details compares as equal to any other row, giving
                // 0.
                if (item1 != null && item2 != null && item1.Details != null && item2.Details != null)
                {
                    KeyValuePair<string, string> detail1 = item1.Details.Find(kvPair => kvPair.Key == sortDesc.PropertyName);
                    KeyValuePair<string, string> detail2 = item2.Details.Find(kvPair => kvPair.Key == sortDesc.PropertyName);

                    retval = Utilities.AlphaNumericCompare(detail1.Value, detail2.Value);

                    if (sortDesc.Direction == ListSortDirection.Descending)
                    {
                        retval = -retval;
                    }
                }

                return retval;
            }
        }
        #endregion
    }
}
