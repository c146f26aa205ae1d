/*
 * Closes ViewBase over VMAddOtherCallObjectives as a non-generic class views derive from.
 */
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public class AddOtherCallObjectivesViewBase : ViewBase<VMAddOtherCallObjectives>
    {
    }
}
