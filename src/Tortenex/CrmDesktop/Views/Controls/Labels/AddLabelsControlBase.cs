/*
 * Gives the label-adding XAML view a non-generic base class typed to AddLabelVM.
 */
using ReactiveUI;
using Tortenex.CrmDesktop.ViewModels.Controls.Labels;

namespace Tortenex.CrmDesktop.Views.Controls.Labels
{
    public abstract class AddLabelsControlBase : ReactiveUserControl<AddLabelVM>;
}
