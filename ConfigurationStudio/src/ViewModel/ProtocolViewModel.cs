using ConfigurationStudio.Model;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A protocol of a port; it holds the object details table of all the objects below it.
    /// </summary>
    public class ProtocolViewModel : ProtocolObjectContainerViewModel
    {
        public ProtocolViewModel(ProtocolModel protocol)
            : base(protocol)
        {
        }

        public ProtocolViewModel(ProtocolViewModel protocolVM)
            : base(protocolVM)
        {
        }
    }
}
