// Stands in for the package ReactiveUI.WinUI (not served): TransitioningContentControl and ViewModelViewHost.
// TransitioningContentControl is the ContentControl whose content ViewModelViewHost swaps (this stand-in swaps it
// without an animation). ViewModelViewHost shows the view that the view locator resolves for its ViewModel under
// the current view contract (falling back to the view without a contract unless ContractFallbackByPass), hands that
// view the view model, and shows DefaultContent while there is no view model.
using System;
using System.Reactive.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ReactiveUI
{
    public class TransitioningContentControl : ContentControl
    {
        public TransitioningContentControl()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;
        }
    }

    public class ViewModelViewHost : TransitioningContentControl, IViewFor
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty DefaultContentProperty = DependencyProperty.Register(
            nameof(DefaultContent), typeof(object), typeof(ViewModelViewHost), new PropertyMetadata(null, OnViewChanged));

        public static readonly DependencyProperty ViewContractObservableProperty = DependencyProperty.Register(
            nameof(ViewContractObservable), typeof(IObservable<string>), typeof(ViewModelViewHost), new PropertyMetadata(null, OnContractObservableChanged));

        private string _viewContract;
        private IDisposable _contractSubscription;

        public ViewModelViewHost()
        {
            ViewContractObservable = Observable.Return<string>(null);
        }

        public object ViewModel
        {
            get => GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>What is shown while ViewModel is null.</summary>
        public object DefaultContent
        {
            get => GetValue(DefaultContentProperty);
            set => SetValue(DefaultContentProperty, value);
        }

        /// <summary>The contracts under which the view is resolved; each new one resolves the view again.</summary>
        public IObservable<string> ViewContractObservable
        {
            get => (IObservable<string>)GetValue(ViewContractObservableProperty);
            set => SetValue(ViewContractObservableProperty, value);
        }

        /// <summary>The current view contract; setting it sets ViewContractObservable to that one contract.</summary>
        public string ViewContract
        {
            get => _viewContract;
            set => ViewContractObservable = Observable.Return(value);
        }

        /// <summary>When set, a view model with no view under the contract gets no view (no fallback to the
        /// view registered without a contract).</summary>
        public bool ContractFallbackByPass { get; set; }

        /// <summary>The locator the view is resolved with; null: ViewLocator.Current.</summary>
        public IViewLocator ViewLocator { get; set; }

        private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewModelViewHost)d).ResolveViewForViewModel();
        }

        private static void OnContractObservableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (ViewModelViewHost)d;
            host._contractSubscription?.Dispose();
            host._contractSubscription = (e.NewValue as IObservable<string>)?.Subscribe(contract =>
            {
                host._viewContract = contract;
                if (host.DispatcherQueue == null || host.DispatcherQueue.HasThreadAccess)
                {
                    host.ResolveViewForViewModel();
                }
                else
                {
                    host.DispatcherQueue.TryEnqueue(host.ResolveViewForViewModel);
                }
            });
        }

        private void ResolveViewForViewModel()
        {
            object viewModel = ViewModel;
            if (viewModel == null)
            {
                Content = DefaultContent;
                return;
            }
            IViewLocator locator = ViewLocator ?? ReactiveUI.ViewLocator.Current;
            IViewFor view = locator.ResolveView(viewModel, _viewContract);
            if (view == null && !ContractFallbackByPass)
            {
                view = locator.ResolveView(viewModel);
            }
            if (view == null)
            {
                throw new Exception($"Couldn't find view for '{viewModel}'.");
            }
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
