namespace MelneDor.HostApp.Presentation.Views
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using MelneDor.HostApp.Applications.ViewModels;
    using Tortenex.CrmDesktop.Views.Converters;

    /// <summary>
    /// Selects which template to use for MREC navigation items based on whether they have an icon.
    /// </summary>
    public class NavigationViewItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Template for items that have an icon
        /// </summary>
        public DataTemplate WithIconTemplate { get; set; }

        /// <summary>
        /// Template for items that don't have an icon
        /// </summary>
        public DataTemplate WithoutIconTemplate { get; set; }

        /// <summary>
        /// Selects the appropriate template based on whether the item has an icon.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // Only NavigationModeOption items are checked for an icon; the icon decision comes
            // from the same converter the item template uses, so the choice matches what is
            // actually drawn.
            if (item is NavigationModeOption navItem)
            {
                // Check if the item has an icon using the same converter logic
                var iconGeometry = _iconConverter.Convert(navItem.Mode, typeof(object), null, string.Empty);

                // If no icon geometry is returned, use the template without icon
                return iconGeometry == null ? WithoutIconTemplate : WithIconTemplate;
            }

            // Any other item type, including null, gets the icon-free template.
            return WithoutIconTemplate;
        }

        /// <summary>
        /// One shared converter instance serves every selector; it is static so each template
        /// choice does not allocate a new one.
        /// </summary>
        private static readonly NavigationModeToIconConverter _iconConverter =
            new NavigationModeToIconConverter();
    }
}
