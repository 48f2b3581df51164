using ConfigurationStudio.Messaging;
using ConfigurationStudio.Model;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// View model of the main window: the project path and options the program was started with,
    /// the status bar, the open project with its selected and copied items, and the menu's
    /// commands.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private const string PROJECT_FILE_FILTER = "Project Files (*.prj)|*.prj|All Files (*.*)|*.*";

        private string _statusText;
        private bool _isBusy;
        private ProjectViewModel _project;
        private ProjectTreeItemViewModel _selectedItem;
        private string _projectFilePath;
        private bool _hasUnsavedChanges;

        public string StatusText
        {
            get
            {
                return _statusText;
            }

            private set
            {
                if (value != _statusText)
                {
                    _statusText = value;

                    RaisePropertyChanged("StatusText");
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;

                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// The "-" options of the command line, lowercased; none of them has a meaning yet.
        /// </summary>
        public List<string> CommandLineOptions { get; private set; }

        /// <summary>
        /// The file the project was opened from or last saved to; null for a new project.
        /// </summary>
        public string ProjectFilePath
        {
            get
            {
                return _projectFilePath;
            }

            private set
            {
                _projectFilePath = value;

                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// The open project, or null before the first one is made.
        /// </summary>
        public ProjectViewModel Project
        {
            get
            {
                return _project;
            }

            private set
            {
                ProjectViewModel oldProject = _project;

                _project = value;

                // Broadcast: the online devices of the project it replaces go offline.
                RaisePropertyChanged("Project", oldProject, value, true);
                RaisePropertyChanged("ProjectItems");
            }
        }

        /// <summary>
        /// The tree's items: the project alone.
        /// </summary>
        public IEnumerable<ProjectViewModel> ProjectItems
        {
            get
            {
                return Project != null ? new[] { Project } : null;
            }
        }

        /// <summary>
        /// The item last selected in the project tree.
        /// </summary>
        public ProjectTreeItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            private set
            {
                Set(ref _selectedItem, value);
            }
        }

        /// <summary>
        /// The item Copy kept for Paste.
        /// </summary>
        public ProjectTreeItemViewModel CopiedItem { get; private set; }

        /// <summary>
        /// Set by an "Unsaved Change" of the project's items, cleared when the project is made,
        /// opened or saved; the title is marked while it is set.
        /// </summary>
        public bool HasUnsavedChanges
        {
            get
            {
                return _hasUnsavedChanges;
            }

            private set
            {
                _hasUnsavedChanges = value;

                RaisePropertyChanged("Title");
            }
        }

        public string Title
        {
            get
            {
                return (ProjectFilePath != null ? Path.GetFileName(ProjectFilePath) : "New Project") + (HasUnsavedChanges ? "*" : string.Empty) + " - " + Utilities.GetApplicationTitle();
            }
        }

        public ICommand NewProject { get; private set; }

        public ICommand Open { get; private set; }

        public ICommand Save { get; private set; }

        public ICommand SaveAs { get; private set; }

        public ICommand Exit { get; private set; }

        public ICommand Copy { get; private set; }

        public ICommand Paste { get; private set; }

        public MainViewModel()
        {
            CommandLineOptions = new List<string>();

            NewProject = new RelayCommand(ExecuteNewProject);
            Open = new RelayCommand(ExecuteOpen);
            Save = new RelayCommand(() => SaveProject(false), () => Project != null);
            SaveAs = new RelayCommand(() => SaveProject(true), () => Project != null);
            Exit = new RelayCommand(ExecuteExit);
            Copy = new RelayCommand(() => CopiedItem = SelectedItem, () => SelectedItem != null && SelectedItem.IsCopyable);
            Paste = new RelayCommand(() => SelectedItem.PasteChild.Execute(CopiedItem), () => SelectedItem != null && SelectedItem.PasteChild.CanExecute(CopiedItem));

            Messenger.Default.Register<AppStatusMessage>(this, ReceiveAppStatusMessage);
            Messenger.Default.Register<NotificationMessage>(this, ReceiveNotificationMessage);
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, ReceiveSelectionMessage);
        }

        /// <summary>
        /// Takes the project path and options that Program stored at start or on a later launch;
        /// a null argument leaves its value as it is.
        /// </summary>
        public void ApplyArguments(string projectFilePath, List<string> commandLineOptions)
        {
            if (commandLineOptions != null)
                CommandLineOptions = commandLineOptions;

            if (projectFilePath != null)
                OpenProject(projectFilePath);
        }

        /// <summary>
        /// Opens the file in place of the project, once unsaved changes are saved or given up.
        /// </summary>
        public void OpenProject(string path)
        {
            if (ConfirmDiscardChanges())
                LoadProject(path);
        }

        /// <summary>
        /// Asks whether to save unsaved changes: true when they were saved or given up (or there
        /// were none), false when the user cancelled or the save did not happen.
        /// </summary>
        public bool ConfirmDiscardChanges()
        {
            return !HasUnsavedChanges || AskToSaveChanges();
        }

        /// <summary>
        /// What a drop on a tree item does: a module of the item's own list is added to it, and
        /// one of its movable siblings is moved next to it.
        /// </summary>
        public bool CanDrop(ProjectTreeItemViewModel dragged, ProjectTreeItemViewModel target)
        {
            if (dragged == null || target == null)
                return false;

            if (dragged.Parent == null)
                return target.AvailableModules.Contains(dragged) && target.AddToChildren.CanExecute(dragged);

            return dragged != target && dragged.Parent == target.Parent && dragged.IsMovable && target.IsMovable;
        }

        public void Drop(ProjectTreeItemViewModel dragged, ProjectTreeItemViewModel target, bool insertBefore)
        {
            if (dragged.Parent == null)
            {
                target.AddToChildren.Execute(dragged);
            }
            else
            {
                int oldIndex = target.Parent.Children.IndexOf(dragged), newIndex = target.Parent.Children.IndexOf(target);

                // Taking the item out shifts the items after it: [A, B, C] with A dropped before
                // C gives [B, A, C], A at 1.
                if (oldIndex < newIndex && insertBefore)
                    newIndex--;
                else if (oldIndex > newIndex && !insertBefore)
                    newIndex++;

                if (oldIndex != newIndex)
                    target.Parent.Children.Move(oldIndex, newIndex);
            }
        }

        /// <summary>
        /// The text shows only while the work runs; the end of it clears the text.
        /// </summary>
        private void ReceiveAppStatusMessage(AppStatusMessage msg)
        {
            IsBusy = msg.IsBusy;
            StatusText = msg.IsBusy ? msg.StatusText : string.Empty;
        }

        /// <summary>
        /// Only the open project's items count: an opened file's tree sends changes while it is
        /// built.
        /// </summary>
        private void ReceiveNotificationMessage(NotificationMessage msg)
        {
            if (msg.Notification == "Unsaved Change" && msg.Sender is ProjectTreeItemViewModel item && item.GetParentItem<ProjectViewModel>() == Project)
                HasUnsavedChanges = true;
        }

        /// <summary>
        /// Tree items broadcast their IsSelected changes; the tree binds IsSelected two-way.
        /// </summary>
        private void ReceiveSelectionMessage(PropertyChangedMessage<bool> msg)
        {
            if (msg.PropertyName == "IsSelected" && msg.NewValue && msg.Sender is ProjectTreeItemViewModel item)
                SelectedItem = item;
        }

        private void ExecuteNewProject()
        {
            if (ConfirmDiscardChanges())
                SetProject(new ProjectViewModel(DeviceCatalog.CreateProject()), null);
        }

        private void ExecuteOpen()
        {
            if (ConfirmDiscardChanges())
            {
                FileDialogMessage msg = new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.OpenFileDialog, (result, fileName) =>
                {
                    if (result == true)
                        LoadProject(fileName);
                });

                msg.Filter = PROJECT_FILE_FILTER;

                Messenger.Default.Send(msg);
            }
        }

        /// <summary>
        /// Loads the file into a fresh catalog project and rebuilds the view tree from what it
        /// parsed; on any failure the open project stays as it was.
        /// </summary>
        private void LoadProject(string path)
        {
            ProjectModel model = DeviceCatalog.CreateProject();
            ProjectViewModel project = null;
            string error = "It is not a project file.";

            try
            {
                if (model.LoadConfiguration(path))
                {
                    project = new ProjectViewModel(model);

                    if (!project.PopulateWithParsedChildren(model))
                    {
                        project = null;
                        error = "It holds items this program does not know.";
                    }
                }
            }
            catch (Exception ex)
            {
                project = null;
                error = ex.Message;
            }

            if (project != null)
                SetProject(project, path);
            else
                ShowError("The project could not be opened from " + path + ".\n\n" + error);
        }

        /// <summary>
        /// Writes the project to its file, or to one the user picks when askForPath is set or it
        /// has none; true when it was written.
        /// </summary>
        private bool SaveProject(bool askForPath)
        {
            string path = askForPath ? null : ProjectFilePath;

            if (path == null)
            {
                FileDialogMessage msg = new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.SaveFileDialog, (result, fileName) =>
                {
                    if (result == true)
                        path = fileName;
                });

                msg.Filter = PROJECT_FILE_FILTER;
                msg.FileName = ProjectFilePath != null ? Path.GetFileName(ProjectFilePath) : Project.Name;

                Messenger.Default.Send(msg);

                if (path == null)
                    return false;
            }

            string error = null;

            try
            {
                if (!((ProjectModel)Project.BuildTempXmlTree()).WriteConfiguration(path))
                    error = "The file could not be written.";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            if (error != null)
            {
                ShowError("The project could not be saved to " + path + ".\n\n" + error);
                return false;
            }

            ProjectFilePath = path;
            HasUnsavedChanges = false;

            return true;
        }

        private void SetProject(ProjectViewModel project, string path)
        {
            Project = project;
            ProjectFilePath = path;
            HasUnsavedChanges = false;

            project.IsSelected = true;
        }

        /// <summary>
        /// The Yes/No/Cancel question; answered synchronously by the window's receiver.
        /// </summary>
        private bool AskToSaveChanges()
        {
            bool proceed = false;

            DialogMessage msg = new DialogMessage("The project has unsaved changes.\nDo you want to save them?", result =>
            {
                proceed = result == MessageBoxResult.No || (result == MessageBoxResult.Yes && SaveProject(false));
            });

            msg.Button = MessageBoxButton.YesNoCancel;
            msg.DefaultResult = MessageBoxResult.Yes;
            msg.Caption = Utilities.GetApplicationTitle();
            msg.Icon = MessageBoxImage.Question;

            Messenger.Default.Send(msg);

            return proceed;
        }

        private void ShowError(string text)
        {
            DialogMessage msg = new DialogMessage(text, null);

            msg.Caption = Utilities.GetApplicationTitle();
            msg.Icon = MessageBoxImage.Error;

            Messenger.Default.Send(msg);
        }

        private void ExecuteExit()
        {
            Application.Current.MainWindow.Close();
        }
    }
}
