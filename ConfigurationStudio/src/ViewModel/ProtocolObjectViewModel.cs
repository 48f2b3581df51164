using ConfigurationStudio.Model;
using System.Collections.Generic;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A protocol object. It is one row of the object details, into which its sub-objects append
    /// their values.
    /// </summary>
    public class ProtocolObjectViewModel : ProtocolObjectContainerViewModel, IObjectDetailsListGenerator
    {
        /// <summary>
        /// A null override counts as false: the object has a row of its own.
        /// </summary>
        public bool AppendsToParentDetails => _itemModel.AppendsToParentDetailsOverride != null && _itemModel.AppendsToParentDetailsOverride.Value;

        public ProtocolObjectViewModel(ProtocolObjectModel protocolObject)
            : base(protocolObject)
        {
            // Unless its model says otherwise, the containers above take the object as a row
            // source instead of expanding it into its sub-objects, which alone give no row.
            IsDetailsGeneratorRoot = protocolObject.IsDetailsGeneratorRootOverride ?? true;
        }

        public ProtocolObjectViewModel(ProtocolObjectViewModel protocolObjectVM)
            : base(protocolObjectVM)
        {
        }

        public List<KeyValuePair<string, string>> GenerateObjectDetailsList(List<string> headings)
        {
            return NodeViewModel.GenerateObjectDetailsList(Settings, headings, "Object Type", _itemModel.Name);
        }
    }
}
