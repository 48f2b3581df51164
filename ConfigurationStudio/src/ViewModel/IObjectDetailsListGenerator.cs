using System.Collections.Generic;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// A tree item that gives values to the object details table of the containers above it.
    /// </summary>
    public interface IObjectDetailsListGenerator
    {
        /// <summary>
        /// True when the item's values go into the row of the nearest generator above it instead
        /// of rows of their own.
        /// </summary>
        bool AppendsToParentDetails { get; }

        /// <summary>
        /// Returns (heading, value) pairs for those of the headings the item has a value for.
        /// </summary>
        List<KeyValuePair<string, string>> GenerateObjectDetailsList(List<string> headings);
    }
}
