/*
 * Wraps a sub-protocol object model for the project tree and turns its settings into heading/value
 * pairs for the object details view. The caller's heading list sets the order of the output, and
 * the model can override whether these details are appended to the parent's.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;

#endregion

namespace ConfigurationStudio.ViewModel
{
    public class SubProtocolObjectViewModel
        : ProjectTreeItemViewModel, IObjectDetailsListGenerator
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Falls back to true when the model's nullable override is unset.
        /// </summary>
        public bool AppendsToParentDetails
        {
            get
            {
                if (_itemModel.AppendsToParentDetailsOverride != null)
                    return _itemModel.AppendsToParentDetailsOverride.Value;
                return true;
            }
        }

        #endregion

        #endregion

        #region Constructor

        public SubProtocolObjectViewModel(Model.SubProtocolObjectModel subObject)
            : base(subObject)
        {
        }

        public SubProtocolObjectViewModel(SubProtocolObjectViewModel subObjVM)
            : base(subObjVM)
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Generates the object details items for this protocol object
        /// </summary>
        public List<KeyValuePair<string, string>> GenerateObjectDetailsList(List<string> headings)
        {
            var detailsList = new List<KeyValuePair<string, string>>();

            // A null heading list produces an empty list rather than null.
            if (headings != null)
            {
                foreach (string heading in headings)
                {
                    // Takes the first setting whose heading text matches exactly; duplicate
                    // headings in the input yield duplicate entries.
                    SettingViewModel setting = Settings.FirstOrDefault(s => heading == s.GetSettingHeadingString());

                    if (setting != null && setting.IsSettingNameEnabled)
                    {
                        string value = setting.GetSettingValueString();
                        detailsList.Add(new KeyValuePair<string, string>(heading, value));
                    }
                    else if (Id == (uint)Model.SubProtocolObjectModel.SubProtocolObjectIds.SubItem && heading == "Object Type")
                    {
                        // Reached when no enabled setting matched. The SubItem object reports its
                        // model name under the literal heading "Object Type", and any other
                        // unmatched heading is skipped.
                        string value = _itemModel.Name;
                        detailsList.Add(new KeyValuePair<string, string>(heading, value));
                    }
                }
            }

            return detailsList;
        }

        #endregion
    }
}
