/*
 * Drives the vault login screen by binding a VaultLogInVM to its controls each time the view
 * activates, and shows the log-in, vault-selection or MS365 sign-in panel according to the view
 * model's ViewMode. While IsBusy is true, the login button is swapped for a spinner and the inputs
 * are disabled. The user name comes from a text box or, when more than one stored name exists,
 * from a combo box whose typed text is written back to the view model. Error messages open a
 * prompt window and are then cleared. Pressing Enter runs the login command.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ReactiveUI;
using MelneDor.HostApp.Applications.Views;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Features;
using Windows.System;
using Splat;
using Tortenex.CrmDesktop.Common.Features;

namespace MelneDor.HostApp.Presentation.Views;

public partial class VaultLogInView : VaultLogInViewBase, ILogInView
{
    private readonly ICrmWindowProvider _windowProvider;
    private readonly ILocalizationService _localizationService;
    
    /// <summary>
    /// Both services are fetched once from the global service locator, so they must be registered
    /// before the view is constructed.
    /// </summary>
    public VaultLogInView()
    {
        InitializeComponent();

        _windowProvider = ServiceLocator.Current.GetInstance<ICrmWindowProvider>();
        _localizationService = ServiceLocator.Current.GetInstance<ILocalizationService>();
        
        this.WhenActivated(
            disposable =>
            {
                // The view model is read from DataContext on every activation, so DataContext must
                // already hold a VaultLogInVM; all bindings below are disposed on deactivation.
                ViewModel = (VaultLogInVM)DataContext;

                this.BindCommand(ViewModel, viewModel => viewModel.LogIn, view => view.LoginButton)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy, view => view.BusySpinner.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy, view => view.BusySpinner.IsActive)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsEnabled, view => view.LoginButton.IsEnabled)
                    .DisposeWith(disposable);

                // This is the inverse of the spinner binding above, so exactly one of the spinner
                // and the login button is visible at a time.
                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy, view => view.LoginButton.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy,
                        view => view.UsernameBox.IsEnabled, x => !x)
                    .DisposeWith(disposable);

                this.Bind(ViewModel, viewModel => viewModel.Username, view => view.UsernameBox.Text)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy,
                        view => view.UserNameComboBox.IsEnabled, x => !x)
                    .DisposeWith(disposable);

                // Selection follows Username in one direction only; the reverse direction is
                // handled by the Text subscription below.
                this.OneWayBind(ViewModel, viewModel => viewModel.Username,
                        view => view.UserNameComboBox.SelectedItem)
                    .DisposeWith(disposable);

                //When manually entered change will be propagated from <view.UserNameComboBox.Text> to <viewModel.Username>
                this.WhenAnyValue(v => v.UserNameComboBox.Text)
                    .Subscribe(newString =>
                    {
                        // Typed text only reaches the view model while the combo box is the
                        // visible input, so a hidden combo box cannot overwrite a name entered in
                        // UsernameBox.
                        if (UserNameComboBox.Visibility == Visibility.Visible && ViewModel != null)
                        {
                            ViewModel.Username = newString;
                        }
                    }).DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsTestingMode, view => view.TestingModePanel.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed)
                    .DisposeWith(disposable);

                this.OneWayBind(ViewModel, viewModel => viewModel.IsBusy, view => view.AuthDomainComboBox.IsEnabled, x => !x)
                    .DisposeWith(disposable);

                // Null or empty messages are filtered out, so the ClearErrorMessage call in
                // ShowSignInError does not reopen the prompt.
                ViewModel.WhenAnyValue(vm => vm.ErrorMessage)
                    .Where(errorMessage => !string.IsNullOrEmpty(errorMessage))
                    .Subscribe(ShowSignInError)
                    .DisposeWith(disposable);

                // Visibility changes are marshalled to the UI thread, and each of the three modes
                // shows exactly one panel.
                ViewModel.WhenAnyValue(vm => vm.ViewMode)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(viewMode =>
                    {
                        LoginView.Visibility = viewMode == VaultLogInViewMode.LogIn ? Visibility.Visible : Visibility.Collapsed;
                        VaultSelectionView.Visibility =
                            viewMode == VaultLogInViewMode.VaultSelection
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                        MS365SignInView.Visibility =
                            viewMode == VaultLogInViewMode.MS365SignIn
                                ? Visibility.Visible
                                : Visibility.Collapsed;
                    })
                    .DisposeWith(disposable);

                ViewModel.WhenAnyValue(vm => vm.UserNames)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(userNames =>
                    {
                        // For example, two stored names show the combo box and hide the text box,
                        // while zero or one name shows the text box instead.
                        UsernameBox.Visibility = userNames.Any() && userNames.Count() > 1
                            ? Visibility.Collapsed
                            : Visibility.Visible;
                        UserNameComboBox.Visibility =
                            userNames.Any() && userNames.Count() > 1
                                ? Visibility.Visible
                                : Visibility.Collapsed;

                    })
                    .DisposeWith(disposable);
            });

        //Default view
        UsernameBox.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Wraps the message in a small prompt with a localized title and OK label, then clears it, so
    /// a later identical error still counts as a change and is shown again.
    /// </summary>
    private void ShowSignInError(string errorMessage)
    {
        string topMsg = _localizationService.GetLocalizedText(LocalizedMessageType.SignInError);
        string okMsg = _localizationService.GetLocalizedText(LocalizedMessageType.OK);
        UserPromptInfo promptInfo = new UserPromptInfo(topMsg, errorMessage, okMsg);
        _windowProvider.ShowUserPromptWindow(promptInfo, DialogSize.Small);

        ViewModel?.ClearErrorMessage();
    }

    /// <summary>
    /// Enter runs the login command through ExecuteSafe and marks the key as handled; nothing runs
    /// if the view model or the command is null.
    /// </summary>
    private void VaultLogInViewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Enter)
        {
            ViewModel?.LogIn?.ExecuteSafe();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Only acts in testing mode. The submitted text has its scheme stripped and is stored as
    /// SelectedAuthDomain, and the box text is rewritten only when it differs, so a value typed
    /// with a scheme is shown without it.
    /// </summary>
    private void AuthDomainComboBox_OnTextSubmitted(ComboBox sender, ComboBoxTextSubmittedEventArgs args)
    {
        if (ViewModel?.IsTestingMode is not true)
        {
            return;
        }

        var submittedDomain = UrlBuilder.StripScheme(args.Text);

        ViewModel.SelectedAuthDomain = submittedDomain;

        if (!sender.Text.IsSameAs(submittedDomain)) {
            sender.Text = submittedDomain;
        }
    }
}

/// <summary>
/// Closes the generic ReactiveUserControl over VaultSelectionVM so that the partial
/// VaultSelectionView can derive from it.
/// </summary>
public abstract class VaultSelectionViewBase : ReactiveUserControl<VaultSelectionVM>
{
}
