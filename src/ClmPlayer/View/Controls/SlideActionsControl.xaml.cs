/*
 * Declares a ReactiveUI user control whose view model is typed as IVMSlideActions. The view model
 * is taken from DataContext on load. On unload, the control calls the view model's Cleanup, clears
 * ViewModel and detaches its own handlers.
 */
using System.Diagnostics.CodeAnalysis;
using ClmPlayer.ViewModel;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using ReactiveUI;
using MelneDor.Common.Wrappers;

namespace ClmPlayer.View.Controls;

/// <summary>
/// Closes the generic ReactiveUserControl over IVMSlideActions, giving SlideActionsControl a
/// non-generic base type.
/// </summary>
public abstract class SlideActionsControlBase : ReactiveUserControl<IVMSlideActions>
{
}

public partial class SlideActionsControl : SlideActionsControlBase
{
    public SlideActionsControl()
    {
        this.InitializeComponent();
#pragma warning disable CS0612
        // Registers an empty activation block, with the CS0612 obsolete warning suppressed around
        // the call.
        this.WhenActivated(_ =>
        {
        });
#pragma warning restore CS0612
    }

    #region Dependency Properties

    /// <summary>
    /// Read-only registration with a default of 0; only code that holds this key can set the value.
    /// </summary>
    private static readonly System.Windows.DependencyPropertyKey MinWidthNoOverlapPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly(
        nameof(MinWidthNoOverlap), typeof(int), typeof(SlideActionsControl), new System.Windows.FrameworkPropertyMetadata(0));

    public static readonly System.Windows.DependencyProperty MinWidthNoOverlapProperty = MinWidthNoOverlapPropertyKey.DependencyProperty;

    /// <summary>
    /// The getter returns the constant 600.
    /// </summary>
    public int MinWidthNoOverlap => 600;

    #endregion

    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        // The hard cast throws if DataContext is some other type; a null DataContext passes
        // through as null.
        this.ViewModel = (IVMSlideActions)this.DataContext;
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs routedEventArgs)
    {
        if (this.DataContext is IVMSlideActions vm)
        {
            // Cleanup runs only if DataContext is still an IVMSlideActions at unload time.
            vm.Cleanup();
        }

        this.ViewModel = null;
        this.Loaded -= this.OnLoaded;
        this.Unloaded -= this.UserControl_Unloaded;
    }
}
