using ConfigurationStudio.Model;
using System.Collections.Generic;
using System.Linq;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A node of a protocol. Its setting values head the object details rows of the objects below
    /// it.
    /// </summary>
    public class NodeViewModel : ProtocolObjectContainerViewModel, IObjectDetailsListGenerator
    {
        /// <summary>
        /// A null override counts as false, as for sub-nodes.
        /// </summary>
        public bool AppendsToParentDetails => _itemModel.AppendsToParentDetailsOverride != null && _itemModel.AppendsToParentDetailsOverride.Value;

        public override string ModuleTypeString => "Object";

        public NodeViewModel(NodeModel node)
            : base(node)
        {
        }

        public NodeViewModel(NodeViewModel nodeVM)
            : base(nodeVM)
        {
        }

        public List<KeyValuePair<string, string>> GenerateObjectDetailsList(List<string> headings)
        {
            return GenerateObjectDetailsList(Settings, headings, "Transaction Type", _itemModel.Name);
        }

        /// <summary>
        /// Gives, as SubNodeViewModel does, the value of the first enabled setting under each of the
        /// headings, and the item's name under its type heading.
        /// </summary>
        internal static List<KeyValuePair<string, string>> GenerateObjectDetailsList(IEnumerable<SettingViewModel> settings, List<string> headings, string typeHeading, string typeName)
        {
            List<KeyValuePair<string, string>> details = new List<KeyValuePair<string, string>>();

            if (headings != null)
            {
                foreach (string heading in headings)
                {
                    SettingViewModel setting = settings.FirstOrDefault(match => heading == match.GetSettingHeadingString());

                    if (setting != null && setting.IsSettingNameEnabled)
                    {
                        details.Add(new KeyValuePair<string, string>(heading, setting.GetSettingValueString()));
                    }
                    else if (heading == typeHeading)
                    {
                        details.Add(new KeyValuePair<string, string>(heading, typeName));
                    }
                }
            }

            return details;
        }
    }
}
