/*
 * Tests which language the localization service picks for a culture, and checks that message texts
 * come from the built-in English when there are no server messages or translation file.
 */
using System.Globalization;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Localization;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    public class LocalizationServiceTests
    {
        /// <summary>
        /// Builds a service for the given culture with new resource and message services.
        /// </summary>
        private static LocalizationService For(string culture) =>
            new LocalizationService(new LogWrapper(), new CultureInfo(culture), new ResourceService(), new MessageService());

        [Fact]
        public void WithoutServerMessagesOrATranslationFileTheEnglishTextIsUsed()
        {
            var service = For("de-DE");
            Assert.Equal(LocalizedLanguage.de, service.GetLocalizedLanguage(new CultureInfo("de-DE")));
            Assert.Equal("Upgrading application...", service.GetLocalizedText(LocalizedMessageType.UpdateApp));
            // A message type counted from LocalizationUtils.RISE_OFFSET also resolves to English.
            Assert.Equal("Meeting was started successfully.", service.GetLocalizedText((LocalizedMessageType)LocalizationUtils.RISE_OFFSET + 23));
            Assert.Equal("Refresh unsuccessful.", service.GetLocalizedText(LocalizedMessageType.REFRESH_FAILED));
            // A type with no text at all gives null rather than a fallback.
            Assert.Null(service.GetLocalizedText(LocalizedMessageType.SignIn + 1000));
        }

        [Fact]
        public void ACultureIsMatchedWithItsRegionThenItsLanguageThenEnglish()
        {
            var service = For("en-US");
            // es-MX matches its region exactly, fr-CA falls back to plain French, and cy-GB ends
            // at English.
            Assert.Equal(LocalizedLanguage.es_MX, service.GetLocalizedLanguage(new CultureInfo("es-MX")));
            Assert.Equal(LocalizedLanguage.fr, service.GetLocalizedLanguage(new CultureInfo("fr-CA")));
            Assert.Equal(LocalizedLanguage.en, service.GetLocalizedLanguage(new CultureInfo("cy-GB")));
        }
    }
}
