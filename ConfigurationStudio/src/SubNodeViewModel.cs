/*
 * Builds heading/value pairs that describe a sub-node for a details list. Each value comes from
 * the node's settings, with the model name used as a fallback for the "Packet Type" heading.
 * Headings with no usable match are dropped, so the result can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigurationStudio.Model;
using ConfigurationStudio.ViewModel;

namespace ConfigurationStudio
{
    public class SubNodeViewModel : ProtocolObjectContainerViewModel, IObjectDetailsListGenerator
    {
        /// <summary>
        /// A missing override counts as false.
        /// </summary>
        public bool AppendsToParentDetails => _itemModel.AppendsToParentDetailsOverride != null && _itemModel.AppendsToParentDetailsOverride.Value;

        public override string ModuleTypeString => "Object";

        public SubNodeViewModel(SubNodeModel subNode) : base(subNode)
        {
        }

        public SubNodeViewModel(SubNodeViewModel subNodeVM) : base(subNodeVM)
        {
        }

        public List<KeyValuePair<string, string>> GenerateObjectDetailsList(List<string> headings)
        {
            var details = new List<KeyValuePair<string, string>>();
            // A null headings list yields an empty list rather than an exception.
            if (headings != null)
            {
                foreach (var heading in headings)
                {
                    // Only the first setting with a matching heading is used. Output keeps the
                    // input order, and a repeated heading adds a repeated pair.
                    var settingVM = Settings.FirstOrDefault(setting => heading == setting.GetSettingHeadingString());

                    if (settingVM != null && settingVM.IsSettingNameEnabled)
                    {
                        var value = settingVM.GetSettingValueString();
                        details.Add(new KeyValuePair<string, string>(heading, value));
                    }
                    else if (heading == "Packet Type")
                    {
                        var value = _itemModel.Name;
                        details.Add(new KeyValuePair<string, string>(heading, value));
                    }
                }
            }

            return details;
        }
    }
}
