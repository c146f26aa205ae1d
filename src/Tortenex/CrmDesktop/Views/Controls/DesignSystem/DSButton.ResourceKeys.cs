/*
 * Names the resource keys that DSButton uses to look up its styles. Each constant's value equals
 * its own identifier because of nameof, so the code never spells a key as a separate string.
 */
namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem;

/// <summary>
/// The keys under which DSButton looks up its styles in the application resources
/// (DSButtonStyles.xaml, merged by App.xaml); each key is its own name.
/// </summary>
public sealed partial class DSButton
{
    /// <summary>
    /// Renaming any of these constants also renames the key it looks up. The matching entry in the
    /// style resources must be renamed with it, or the lookup will no longer find the style.
    /// </summary>
    private const string DefaultDSButtonStyle = nameof(DefaultDSButtonStyle);
    private const string AccentDSButtonStyle = nameof(AccentDSButtonStyle);
    private const string BorderlessDSButtonStyle = nameof(BorderlessDSButtonStyle);
    private const string FlyoutDSButtonStyle = nameof(FlyoutDSButtonStyle);
    private const string PageFieldDSButtonStyle = nameof(PageFieldDSButtonStyle);
    private const string TertiaryDSButtonStyle = nameof(TertiaryDSButtonStyle);
    private const string TertiaryHighEmphasisDSButtonStyle = nameof(TertiaryHighEmphasisDSButtonStyle);
    private const string TertiaryDestructiveDSButtonStyle = nameof(TertiaryDestructiveDSButtonStyle);
    private const string TonalDSButtonStyle = nameof(TonalDSButtonStyle);
    private const string DestructiveDSButtonStyle = nameof(DestructiveDSButtonStyle);
    private const string CautionDSButtonStyle = nameof(CautionDSButtonStyle);
    private const string AttentionDSButtonStyle = nameof(AttentionDSButtonStyle);
    private const string DSButtonDefaultTextBlockStyle = nameof(DSButtonDefaultTextBlockStyle);
    private const string DSButtonDefaultDSIconStyle = nameof(DSButtonDefaultDSIconStyle);
    private const string DSButtonDefaultLogoIconStyle = nameof(DSButtonDefaultLogoIconStyle);
}
