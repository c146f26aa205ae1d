using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.View.Controls.MyAccounts;

/// <summary>
/// Base file for <see cref="CreateAccountListView"/> created to resolve MSB4006 warning
/// </summary>
public class CreateAccountListViewBase : ViewBase<CreateAccountListVM> { }
