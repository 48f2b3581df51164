/*
 * Chooses the item template for a ProjectTreeItemViewModel in the module selection list. Items
 * with an ImageUri get "imageTemplate" and items without one get "noImageTemplate"; any other
 * item, or a container that is not a FrameworkElement, gets null.
 */
using System.Windows.Controls;
using System.Windows;
using ConfigurationStudio.Helper_Classes;
using ConfigurationStudio.ViewModel;

namespace ConfigurationStudio.View
{
    public class ModuleSelectionItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate retValue = null;
            FrameworkElement element = container as FrameworkElement;
            ProjectTreeItemViewModel project = null;

            if (element != null && item != null && item is ProjectTreeItemViewModel)
            {
                project = item as ProjectTreeItemViewModel;
                if (project != null)
                {
                    // Only whether ImageUri is null matters here, so an item with an empty but
                    // non-null URI still gets the image template.
                    if (project.ImageUri != null)
                    {
                        retValue = element.FindResource("imageTemplate") as DataTemplate;
                    }
                    else
                    {
                        retValue = element.FindResource("noImageTemplate") as DataTemplate;
                    }
                }
            }

            return retValue;
        }
    }
}
