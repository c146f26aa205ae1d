/*
 * Fixes ReactiveUserControl to GridHeaderVM, giving XAML views a non-generic base class.
 */
using Microsoft.UI.Xaml;
using ReactiveUI;
using Tortenex.CrmDesktop.ViewModels.Controls;

namespace Tortenex.CrmDesktop.Views.Controls;

public class GridHeaderBase : ReactiveUserControl<GridHeaderVM>
{
}
