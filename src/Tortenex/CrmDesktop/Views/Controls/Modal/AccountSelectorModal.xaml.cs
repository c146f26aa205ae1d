/*
 * Code-behind for the account selector modal, bound to AccountSelectorModalVM through an empty
 * non-generic base that the XAML partial class can derive from.
 */
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.Views.Controls;

namespace Tortenex.CrmDesktop.Views.Controls.Modal;

public class AccountSelectorModalViewBase : ViewBase<AccountSelectorModalVM>
{
}

public sealed partial class AccountSelectorModal : AccountSelectorModalViewBase
{
  public AccountSelectorModal()
  {
    this.InitializeComponent();
  }
}
