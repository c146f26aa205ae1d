using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem;

/// <summary>
/// A progress ring that can show a busy label and be activated/deactivated.
/// </summary>
public sealed partial class DSProgressRing
{
    #region Constructor

    public DSProgressRing()
    {
        InitializeComponent();
    }

    #endregion

    #region Dependency properties

    /// <inheritdoc cref="BusyLabel"/>
    public static readonly DependencyProperty BusyLabelProperty =
        DependencyProperty.Register(nameof(BusyLabel), typeof(string), typeof(DSProgressRing),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Label to display the description of what is currently being synced/busy with.
    /// </summary>
    public string BusyLabel
    {
        get => GetValue(BusyLabelProperty)as string ?? string.Empty;
        set => SetValue(BusyLabelProperty, value);
    }

    /// <inheritdoc cref="IsShowingBusyLabel"/>
    public static readonly DependencyProperty IsShowingBusyLabelProperty =
        DependencyProperty.Register(nameof(IsShowingBusyLabel), typeof(bool), typeof(DSProgressRing),
            new PropertyMetadata(false, IsShowingBusyLabelChanged));

    /// <summary>
    /// Flag to show/hide the busy label.
    /// </summary>
    public bool IsShowingBusyLabel
    {
        get => (bool)GetValue(IsShowingBusyLabelProperty);
        set => SetValue(IsShowingBusyLabelProperty, value);
    }
    
    /// <inheritdoc cref="IsActive"/>
    public static readonly DependencyProperty IsActiveProperty =
        DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(DSProgressRing),
            new PropertyMetadata(false, IsActiveChanged));

    /// <summary>
    /// Flag of whether to activate the progress ring.
    /// </summary>
    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    #endregion

    #region Event handlers

    /// <inheritdoc cref="IsShowingBusyLabel"/>
    private static void IsShowingBusyLabelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        // Ignores any other DependencyObject passed to the callback.
        if (depObj is not DSProgressRing dsProgressRing) return;

        // Only a bool changes the label's visibility; any other value leaves it as it is.
        if (args.NewValue is bool shouldShowBusyLabel)
            dsProgressRing.BusyText.Visibility = shouldShowBusyLabel ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <inheritdoc cref="IsActive"/>
    private static void IsActiveChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        // Ignores any other DependencyObject passed to the callback.
        if (depObj is not DSProgressRing dsProgressRing) return;

        // Only a bool value is applied; any other value is ignored.
        if (args.NewValue is bool isActive)
            dsProgressRing.IsActive = isActive;
    }

    #endregion
}
