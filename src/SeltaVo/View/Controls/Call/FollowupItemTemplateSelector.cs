/*
 * Chooses each follow-up row's template: items whose CanEdit is true get EditableTemplate, others
 * get ReadonlyTemplate. Every item must be a VMFollowup, because the item is cast directly.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public class FollowupItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EditableTemplate { get; set; }

        public DataTemplate ReadonlyTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (((VMFollowup)item).CanEdit)
            {
                return EditableTemplate;
            }

            return ReadonlyTemplate;
        }
    }
}
