/*
 * Hosts a call-report screen whose content root is bound to a VMAgenticCall built from the given
 * call report, refreshing that view model whenever the control becomes visible. On unload it
 * detaches its own handlers and asks the view model to clean up, and it presents itself through
 * IObjectView under a fixed name.
 */
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Call;

public sealed partial class AgenticCallView : IObjectView
{
    //regular variables

    public const string ViewName = "AgenticCallView";
    private long _visibilityChangedToken;

    #region CONSTRUCTORS

    public AgenticCallView(SeltaVo.ViewModel.VMCallReport callReport)
    {
        InitializeComponent();
        this.ContentRoot.DataContext = new SeltaVo.ViewModel.Call.VMAgenticCall(callReport);
        // The returned token is kept so OnUnloaded can unregister exactly this callback.
        _visibilityChangedToken = this.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, OnVisibilityChanged);
        this.Unloaded += OnUnloaded;
    }

    #endregion

    private void OnVisibilityChanged(DependencyObject sender, DependencyProperty dp)
    {
        // Only the change to Visible triggers a refresh; collapsing the view does nothing.
        if (this.Visibility == Visibility.Visible)
        {
            this.Refresh();
        }
    }
    
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Detaching first keeps this cleanup from running again on a later Unloaded event.
        this.Unloaded -= OnUnloaded;

        this.UnregisterPropertyChangedCallback(UIElement.VisibilityProperty, _visibilityChangedToken);
        
        if (this.ContentRoot.DataContext is SeltaVo.ViewModel.Call.VMAgenticCall vmAgenticCall)
        {
            vmAgenticCall.Cleanup();
        }
    }


    public FrameworkElement GetObjectView()
    {
        return this;
    }

    public string GetViewName()
    {
        return ViewName;
    }

    public void Refresh()
    {
        // The type check skips the refresh if DataContext has been cleared or replaced with
        // another type.
        if (this.ContentRoot.DataContext is SeltaVo.ViewModel.Call.VMAgenticCall vmAgenticCall)
        {
            vmAgenticCall.Refresh();
        }
    }
}
