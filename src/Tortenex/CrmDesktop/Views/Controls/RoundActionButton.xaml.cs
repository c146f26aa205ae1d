/*
 * Provides a round image button whose command, enabled state and visibility are bound one-way to
 * property paths on a data context supplied through Init. Its style switches between two
 * application resource styles as IsReactionButton changes. The constructor sets up two ReactiveUI
 * subscriptions on the main thread scheduler, one for the inner button's pointer-over state and
 * one for the flag. Pointer changes are forwarded to an optional callback given to Init. The
 * subscriptions are disposed by Dispose or when the control unloads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MelneDor.Common;

namespace Tortenex.CrmDesktop.Views.Controls;

public sealed partial class RoundActionButton : UserControl, IDisposable
{
    /// <summary>
    /// Subscriptions awaiting disposal. The list is set to null after cleanup, so later cleanup
    /// calls return at once.
    /// </summary>
    private List<IDisposable> _rxDisposables = [];
    private OnMouseOverDelegate _onMouseOver;

    public delegate void OnMouseOverDelegate(bool isMouseOver);

    [ReactiveUI.Fody.Helpers.Reactive]
    public bool IsReactionButton { get; set; }

    public RoundActionButton()
    {
        InitializeComponent();

        // Until Init supplies a callback, pointer changes are still observed but dropped by the
        // null-conditional invoke.
        AddRxDisposable(btnAction.WhenAnyValue(x => x.IsPointerOver)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(UpdateMouseOverStatus));


        AddRxDisposable(this.WhenAnyValue(x => x.IsReactionButton)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(OnIsReactionButtonChanged));
    }

    public void Init(object dataContext,
        string imagePath,
        string actionCmdPropertyPath,
        string isActionEnabledPropertyPath,
        string isVisiblePropertyPath,
        OnMouseOverDelegate onMouseOver = null)
    {
        // With a null data context, the callback, image and all three bindings are skipped.
        if (dataContext == null)
        {
            return;
        }
        _onMouseOver = onMouseOver;
        // DataContext is assigned before binding because BindProperty uses it as each binding's
        // explicit Source.
        DataContext = dataContext;

        btnImage.Source = new BitmapImage
        {
            UriSource = new Uri(imagePath, UriKind.RelativeOrAbsolute)
        };

        BindProperty(btnAction,
            Button.CommandProperty,
            actionCmdPropertyPath);

        BindProperty(btnAction,
            IsEnabledProperty,
            isActionEnabledPropertyPath);

        BindProperty(this,
            VisibilityProperty,
            isVisiblePropertyPath);
    }

    private void BindProperty(FrameworkElement fe,
        DependencyProperty dp,
        string path)
    {
        // A null or blank path skips just that binding, so callers can leave any of command,
        // enabled state or visibility unbound.
        if (fe is null || dp is null || string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        var b = new Microsoft.UI.Xaml.Data.Binding()
        {
            Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay,
            Source = DataContext,
            Path = new PropertyPath(path)
        };

        fe.SetBinding(dp, b);
    }

    private void UpdateMouseOverStatus(bool isMouseOver)
    {
        _onMouseOver?.Invoke(isMouseOver);
    }

    private void OnIsReactionButtonChanged(bool isReactionButton)
    {
        // The style is looked up by key in application resources. A resource that is not a Style
        // becomes null through the as cast.
        btnAction.Style = Microsoft.UI.Xaml.Application.Current.Resources[(isReactionButton ? "CircleReactionImageBtnStyle" : "CircleToolBarImageBtnStyle")] as Style;
    }

    public void Dispose()
    {
        CleanupRxDisposables();
    }

    private void Control_Unloaded(object sender, RoutedEventArgs e)
    {
        // Cleanup runs only when the Unloaded sender is a UserControl.
        if (sender is UserControl)
        {
            CleanupRxDisposables();
        }
    }

    protected void AddRxDisposable(IDisposable disposable)
    {
        _rxDisposables.Add(disposable);
    }

    protected void CleanupRxDisposables()
    {
        if (_rxDisposables is null)
        {
            return;
        }

        // Each subscription is disposed before the list is cleared and released.
        _rxDisposables.ForEach(x =>
        {
            x.Dispose();
            x = null;
        });

        _rxDisposables.Clear();
        _rxDisposables = null;
    }
}
