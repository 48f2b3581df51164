/*
 * Picks the header style for each group in a grouped item list. Groups whose first item has a
 * group name or group image, and named groups with no items, get the "groupHeaderStyle" resource;
 * any other item gets null, so no style is chosen here.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using ConfigurationStudio.ViewModel;

namespace ConfigurationStudio.View
{
    public class ModuleGroupStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style retValue = null;
            FrameworkElement element = container as FrameworkElement;
            ProjectTreeItemViewModel projectTreeItemViewModel = null;
            CollectionViewGroup collectionViewGroup = null;

            if (element != null && item != null && item is CollectionViewGroup)
            {
                collectionViewGroup = item as CollectionViewGroup;
                if (collectionViewGroup != null)
                {
                    // The decision rests on the first item alone: a group of three items whose
                    // first item has GroupName set gets the header style, whatever the other two
                    // hold.
                    if (collectionViewGroup.ItemCount > 0)
                    {
                        projectTreeItemViewModel = collectionViewGroup.Items[0] as ProjectTreeItemViewModel;
                        if (projectTreeItemViewModel.GroupName != null || projectTreeItemViewModel.GroupImageUri != null)
                        {
                            // FindResource searches from the container up through its ancestors to
                            // the application resources, and throws if no resource with this key
                            // is found.
                            retValue = element.FindResource("groupHeaderStyle") as Style;
                        }
                    }
                    else if (collectionViewGroup.Name != null) //allow group w/ name and no items
                    {
                        retValue = element.FindResource("groupHeaderStyle") as Style;
                    }
                }
            }

            return retValue;
        }
    }
}
