/*
 * Resolves localized text for a LocalizedMessageType, either once as a XAML markup extension or
 * per binding as a value converter. Both resolve ILocalizationService from ServiceLocator in their
 * constructor, so the locator must be configured before any XAML that uses them is loaded.
 */
using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using MelneDor.Common.Applications.Utils;
using Tortenex.CrmDesktop.Common.Localization;

namespace Tortenex.CrmDesktop.Views.Converters;

public class Localization: MarkupExtension
{
    private ILocalizationService _LocalizationService;

    public Localization()
    {
        _LocalizationService = ServiceLocator.Current.GetInstance<ILocalizationService>().ThrowIfNull();
    }

    public LocalizedMessageType LocalizedMessage { get; set; }

    /// <summary>
    /// Looks up the LocalizedMessage set in markup when XAML asks for the value; if markup never
    /// sets it, the enum's default value is looked up.
    /// </summary>
    protected override object ProvideValue()
    {
        return _LocalizationService.GetLocalizedText(LocalizedMessage);
    }
}

public class LocalizedMessageConverter : IValueConverter
{
    private ILocalizationService _LocalizationService;

    public LocalizedMessageConverter()
    {
        _LocalizationService = ServiceLocator.Current.GetInstance<ILocalizationService>().ThrowIfNull();
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        string returnText = null;

        // Any value that is not a LocalizedMessageType, including null, gives null text.
        if (value is LocalizedMessageType)
        {
            LocalizedMessageType messageType = (LocalizedMessageType)value;
            returnText = _LocalizationService.GetLocalizedText(messageType);
        }

        return returnText;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Localized text cannot be turned back into a message type.
        throw new NotSupportedException();
    }
}
