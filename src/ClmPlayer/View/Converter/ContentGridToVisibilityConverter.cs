using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using ClmPlayer.ViewModel;
using Windows.System;

namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// Converter for the Content grid visibility
    /// </summary>
    public sealed class ContentGridToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converter.Convert
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>Visibility of the requested content grid item</returns>
        public object Convert(object value, System.Type targetType, object parameter, string language)
        {

            // The parameter names the ContentGrid item that is asking. Each item binds separately
            // and gets its own visibility. A parameter that is not a string, or is empty, gives
            // Collapsed.
            if (parameter is string)
            {
                var type = (string)parameter;

                if (!string.IsNullOrEmpty(type))
                {
                    // A null item, or one with no slides, shows only the EmptyItem.
                    if (value == null || (value is VmContentItem && ((VmContentItem)value).IsEmptyNoSlides))
                        return type == nameof(ContentGrid.EmptyItem) ? Visibility.Visible : Visibility.Collapsed;

                    // From here on the value is cast to VmContentItem. A placeholder shows only
                    // the NoContentItem.
                    if (((VmContentItem)value).IsPlaceholder)
                    {
                        if (type == nameof(ContentGrid.NoContentItem))
                            return Visibility.Visible;
                    }
                    else
                    {
                        // A video uses the HTMLPDFItem when its browser type is valid, and the
                        // EmptyItem otherwise.
                        if (value is VmVideoContentItem)
                        {
                            switch (type)
                            {
                                case nameof(ContentGrid.HTMLPDFItem):
                                    return ((VmVideoContentItem)value).IsValidBrowserType ? Visibility.Visible : Visibility.Collapsed;
                                case nameof(ContentGrid.EmptyItem):
                                    return ((VmVideoContentItem)value).IsValidBrowserType ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                        else if (value is VmPdfContentItem || value is VmWebContentItem)
                        {
							if (type == nameof(ContentGrid.HTMLPDFItem))
                                return Visibility.Visible;
                        }
                        else if (value is VmImgContentItem)
                        {
							if (type == nameof(ContentGrid.ImageItem))
								return Visibility.Visible;
						}
                        else if (type == nameof(ContentGrid.EmptyItem))
                        {
                            return Visibility.Visible;
                        }
                    }
                }
            }
            // Every combination not matched above is collapsed.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converter.ConvertBack
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="targetType">Target type of the converter</param>
        /// <param name="parameter">Parameter to `the converter</param>
        /// <param name="language">Language of converter</param>
        /// <returns>The value unchanged</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
