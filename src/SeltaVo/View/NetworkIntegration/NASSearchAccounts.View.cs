/*
 * Declares an empty base that closes the generic ViewBase over VMNASResults, giving the search
 * accounts view a non-generic type to derive from.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.Network;
using Tortenex.CrmDesktop.Views.Features;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.Model.Network;
using WinUIEx;
using SeltaVo.View.Controls;

namespace SeltaVo.View.NetworkIntegration
{
    public class SearchAccountsViewBase : Tortenex.CrmDesktop.Views.Controls.ViewBase<VMNASResults>
    {
    }
}
