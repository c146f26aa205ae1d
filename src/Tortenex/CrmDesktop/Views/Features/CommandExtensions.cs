/*
 * Shorthands that create ReactiveUI view bindings and add each returned binding to a
 * CompositeDisposable, so disposing that composite tears them all down together. The caller owns
 * the composite and decides when it is disposed. Two small Visibility helpers sit alongside.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using ReactiveUI;

namespace Tortenex.CrmDesktop.Views.Features;

public static class CommandExtensions
{
    public static IReactiveBinding<TView, TVProp> OneWayBindDispose<TViewModel, TView, TVMProp, TVProp>(
        this TView view,
        CompositeDisposable disposables,
        TViewModel viewModel,
        Expression<Func<TViewModel, TVMProp>> vmProperty,
        Expression<Func<TView?, TVProp>> viewProperty)
        where TViewModel : class
        where TView : class, IViewFor
    {
        // DisposeWith adds the binding to the composite and returns it, so callers can still chain
        // on the binding.
        return view.OneWayBind(viewModel, vmProperty, viewProperty).DisposeWith(disposables);
    }

    public static IReactiveBinding<TView, TOut> OneWayBindDispose<TViewModel, TView, TProp, TOut>(
        this TView view,
        CompositeDisposable disposables,
        TViewModel viewModel,
        Expression<Func<TViewModel, TProp>> vmProperty,
        Expression<Func<TView?, TOut>> viewProperty,
        Func<TProp, TOut> selector)
        where TViewModel : class
        where TView : class, IViewFor
    {
        // The selector turns each view-model value into the view property's type before it is set,
        // for example a bool into a Visibility.
        return view.OneWayBind(viewModel, vmProperty, viewProperty, selector).DisposeWith(disposables);
    }
    
    public static IReactiveBinding<TView, (object ViewModel, bool Data)> BindDispose<TViewModel, TView, TProp, TOut>(
        this TView view,
        CompositeDisposable disposables,
        TViewModel viewModel,
        Expression<Func<TViewModel, TProp>> vmProperty,
        Expression<Func<TView?, TOut>> viewProperty)
        where TViewModel : class
        where TView : class, IViewFor
    {
        // Two-way: changes flow in both directions until the composite is disposed.
        return view.Bind(viewModel, vmProperty, viewProperty).DisposeWith(disposables);
    }

    public static IReactiveBinding<TView, TProp> BindCommandDispose<TView, TViewModel, TProp, TControl>(
        this TView view,
        CompositeDisposable disposables,
        TViewModel viewModel,
        Expression<Func<TViewModel, TProp>> propertyName,
        Expression<Func<TView, TControl>> controlName)
        where TView : class, IViewFor<TViewModel>
        where TViewModel : class
        where TProp : ICommand
    {
        // Hooks the command to the chosen control; the binding is released with the composite like
        // the others.
        return view.BindCommand(viewModel, propertyName, controlName).DisposeWith(disposables);
    }
    
    public static Visibility ToVisibility(this bool input)
    {
        return input ? Visibility.Visible : Visibility.Collapsed;
    }

    public static Visibility Invert(this Visibility visibility)
    {
        // A one-argument call picks this overload over ViewExtensions.Invert, which would need its
        // default filled in; both give Collapsed for Visible and Visible otherwise.
        return visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }
}
