/*
 * Chooses a data template for each filter item, giving date filters their own layout apart from
 * the general filter template.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Presentation.Views
{
    public class FiltersDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FilterTemplate { get; set; }
        public DataTemplate DateFilterTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Any other item, null included, fails this type test and gets FilterTemplate.
            if (item is MediaLibraryDateFilterItem)
                return DateFilterTemplate;
            else
                return FilterTemplate;
        }
    }
}
