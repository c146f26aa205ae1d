/*
 * Settings contract: toggles for windowed slide shows and always starting presenter view, an
 * upgrade banner flag, and the texts that label them.
 */
namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IAppSettingsVM
    {
        bool IsPlaySlideShowWindowedChecked { get; set; }
        bool AlwaysStartPresenterView { get; set; }
        bool IsUpgradeBannerVisible { get; }
        string SettingsLabel { get; }
        string PlaySlideShowLabel { get; }
        string PlaySlideShowFullscreenLabel { get; }
        string PlaySlideShowWindowedLabel { get; }
        string PresenterViewLabel { get; }
        string AlwaysStartPresenterViewLabel { get; }
    }
}
