/*
 * Checkbox that marks pointer presses as handled while it is checked, before the base handler
 * runs.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.Call;

public class StickyCheckbox : CheckBox
{
  protected override void OnPointerPressed(PointerRoutedEventArgs e)
  {
    if (this.IsChecked.GetValueOrDefault())
      e.Handled = true;
    base.OnPointerPressed(e);
  }
}
