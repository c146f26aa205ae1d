/*
 * Keeps the displayed icon of the inner MainDSIcon in step with the toggle state: one icon type is
 * shown while checked and another otherwise. Both the Checked and Unchecked events and changes to
 * either icon property route to the same UpdateIcon method, so the choice is re-evaluated
 * whichever of them changes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels;



namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem;
public sealed partial class DSIconToggleButton
{
    #region Constructor

    public DSIconToggleButton()
    {
        InitializeComponent();
        // Re-evaluating on both events is needed because UpdateIcon chooses between two
        // properties; without the Unchecked handler the checked icon would stay after untoggling.
        Checked += (_, _) => UpdateIcon();
        Unchecked += (_, _) => UpdateIcon();
    }


    #endregion


    #region Dependency properties

    public static readonly DependencyProperty DSIconTypeProperty = DependencyProperty.Register(nameof(DSIconType),
        typeof(DSIconType), typeof(DSIconToggleButton), new PropertyMetadata(DSIconType.None, IconChanged));

    public DSIconType DSIconType
    {
        get =>  (DSIconType?)GetValue(DSIconTypeProperty) ?? DSIconType.None;
        set => SetValue(DSIconTypeProperty, value);
    }

    /// <inheritdoc cref="DSIconTypeChecked"/>
    public static readonly DependencyProperty DSIconTypeCheckedProperty = DependencyProperty.Register(nameof(DSIconTypeChecked),
        typeof(DSIconType), typeof(DSIconToggleButton), new PropertyMetadata(DSIconType.None, IconChanged));

    /// <summary>
    /// <see cref="DSIconType"/> to use when the toggle is checked.
    /// </summary>
    public DSIconType DSIconTypeChecked
    {
        get =>  (DSIconType?)GetValue(DSIconTypeCheckedProperty) ?? DSIconType.None;
        set => SetValue(DSIconTypeCheckedProperty, value);
    }

    #endregion

    #region Event handlers

    private static void IconChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        (depObj as DSIconToggleButton)?.UpdateIcon();
    }

    private void UpdateIcon()
    {
        // IsChecked is a nullable bool, so the checked icon is used only when it is true; a null
        // or false state both fall back to DSIconType.
        MainDSIcon.DSIconType = IsChecked is not null && (bool)IsChecked ? DSIconTypeChecked : DSIconType;
    }

    #endregion
}
