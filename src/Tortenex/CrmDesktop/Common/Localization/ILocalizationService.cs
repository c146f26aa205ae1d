/*
 * Turns message types into localized text and reports the current culture.
 */
using System.Globalization;

namespace Tortenex.CrmDesktop.Common.Localization;

public interface ILocalizationService
{
    string GetLocalizedText(LocalizedMessageType localizedMessage);
    CultureInfo GetCurrentCultureInfo();
}
