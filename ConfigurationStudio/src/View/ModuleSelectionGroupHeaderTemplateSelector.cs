/*
 * Chooses the header template for a DetailsGroup item. A group with an ImageUri gets
 * "imageGroupHeaderTemplate" and one without gets "noImageGroupHeaderTemplate"; any other item, or
 * a container that is not a FrameworkElement, gets null.
 */
using System.Windows.Controls;
using System.Windows;
using ConfigurationStudio.Helper_Classes;

namespace ConfigurationStudio.View
{
    public class ModuleSelectionGroupHeaderTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate retValue = null;
            FrameworkElement element = container as FrameworkElement;
            DetailsGroup group = null;

            if (element != null && item != null && item is DetailsGroup)
            {
                group = item as DetailsGroup;
                if (group != null)
                {
                    if (group.ImageUri != null)
                    {
                        // FindResource looks the key up from the container outward through its
                        // ancestors and application resources, and throws if it finds it nowhere.
                        retValue = element.FindResource("imageGroupHeaderTemplate") as DataTemplate;
                    }
                    else
                    {
                        retValue = element.FindResource("noImageGroupHeaderTemplate") as DataTemplate;
                    }
                }
            }

            return retValue;
        }
    }
}
