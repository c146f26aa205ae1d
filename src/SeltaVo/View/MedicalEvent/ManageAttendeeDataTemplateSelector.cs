/*
 * Picks the main page attendee template from a feature switch alone: the child-account template
 * when event child accounts are enabled, otherwise the default, whatever the item or container.
 */
using SeltaVo.ConnectedMode;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.MedicalEvent
{
  public class ManageAttendeeDataTemplateSelector : DataTemplateSelector
  {
    public DataTemplate MainPageDefaultDataTemplate { get; set; }
    public DataTemplate MainPageChildAccountDataTemplate { get; set; }

    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
    {
      if (EMSwitches.IsEventChildAccountEnabled())
      {
        return this.MainPageChildAccountDataTemplate;
      }
      return this.MainPageDefaultDataTemplate;
    }
  }
}
