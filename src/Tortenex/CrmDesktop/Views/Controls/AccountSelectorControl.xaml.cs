/*
 * Ties an account search box and account list to a view model exposing IAccountSelectorVM. The
 * view model's focus events move keyboard focus to the list or the box, a keyboard accelerator
 * runs its search command with the box text, and the box's template delete button runs its clear
 * command. That button is found in the box's template after a text change while the box is
 * visible, and it is released when the box unloads.
 */
using System;
using CommunityToolkit.WinUI;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using Windows.UI;

namespace Tortenex.CrmDesktop.Views.Controls;

public partial class AccountSelectorControl : UserControl
{
    /// <summary>
    /// Cached template delete button of the search box. It stays null until a text change finds it,
    /// and it is reset to null on unload so a later text change searches again.
    /// </summary>
    private Button             _deleteButton;

    /// <summary>Initializes a new instance of the <see cref="AccountSelectorControl"/> class.</summary>
    public AccountSelectorControl()
    {
        InitializeComponent();
        // A property-changed callback on Text gives a repeated chance to locate the delete button,
        // which exists only once the box's template has been applied.
        txtAccountSearch.RegisterPropertyChangedCallback(TextBox.TextProperty, OnTextAccountSearchChanged);
    }

    private void AccountSelectorControl_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        if (DataContext is IAccountSelectorVM vm)
        {
            RootGrid.DataContext = vm;
            // The focus events are subscribed each time DataContext changes to an
            // IAccountSelectorVM.
            vm.FocusFirstAccount += OnFocusFirstAccount;
            vm.FocusSearchBar += OnFocusSearchBar;
        }

        // A SendPresentationVM is swapped for its nested selector view model. Assigning
        // DataContext raises this handler again, so the first branch then runs for that nested
        // object if it implements IAccountSelectorVM.
        if (DataContext is SendPresentationVM viewModel)
        {
            DataContext = viewModel.AccountSelectorControlVM;
        }
    }

    private void OnFocusFirstAccount(object sender, EventArgs e)
    {
        // Guards the empty list, where there is no row to select or focus.
        if (listAccounts.Items.Count > 0)
        {
            listAccounts.SelectedIndex = 0;
            listAccounts.Focus(FocusState.Programmatic);
        }
    }

    private void OnFocusSearchBar(object sender, EventArgs e) => txtAccountSearch.Focus(FocusState.Programmatic);

    private void txtAccountSearch_EnterPressed(KeyboardAccelerator                    sender, KeyboardAcceleratorInvokedEventArgs args) {}

    private void KeyboardAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (DataContext is IAccountSelectorVM vm)
        {
            // The search text is read straight from the box and passed as the command parameter.
            vm.SearchAccountsCommand.Execute(txtAccountSearch.Text);
        }
    }

    private void OnTextAccountSearchChanged(DependencyObject sender, DependencyProperty dp)
    {
        // The visual tree is searched by name only while the box is visible and no button is
        // cached yet.
        if (txtAccountSearch.Visibility == Visibility.Visible && _deleteButton == null)
        {
            var foundButton = txtAccountSearch.FindDescendant<Button>(x => x.Name == "DeleteButton");
            if (foundButton != null)
            {
                _deleteButton       = foundButton;
                _deleteButton.Click += DeleteButton_Click;
            }
        }
    }

    private void txtAccountSearch_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_deleteButton == null)
        {
            return;
        }

        // Detaching before dropping the reference stops the template button from calling back into
        // this control.
        _deleteButton.Click -= DeleteButton_Click;
        _deleteButton       =  null;
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is IAccountSelectorVM vm)
        {
            vm.ClearSearchCommand.Execute(null);
        }
    }
}
