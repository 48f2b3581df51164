using ConfigurationStudio.Model;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A port of a device; its modules are the protocols the port can run.
    /// </summary>
    public class PortViewModel : ProjectTreeItemViewModel
    {
        public override string ModuleTypeString => "Protocol";

        public PortViewModel(PortModel port)
            : base(port)
        {
        }

        public PortViewModel(PortViewModel portVM)
            : base(portVM)
        {
        }
    }
}
