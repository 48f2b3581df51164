using ConfigurationStudio.Model;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// Root of the project tree; its modules are the devices of the catalog.
    /// </summary>
    public class ProjectViewModel : ProjectTreeItemViewModel
    {
        public override string ModuleTypeString => "Device";

        public ProjectViewModel(ProjectModel project)
            : base(project)
        {
        }

        public ProjectViewModel(ProjectViewModel projectVM)
            : base(projectVM)
        {
        }
    }
}
