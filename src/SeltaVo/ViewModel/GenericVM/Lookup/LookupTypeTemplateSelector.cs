/*
 * Chooses the XAML template for each cell of a lookup list from the ILookupField presentation type
 * of its item, using templates that markup assigns as properties. Items that are not lookup fields
 * fall back to TextTemplate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  public class LookupTypeTemplateSelector : DataTemplateSelector {
    public DataTemplate ImageTemplate { get; set; }
    public DataTemplate HyperLinkTemplate { get; set; }
    public DataTemplate TextTemplate { get; set; }
    public DataTemplate CheckBoxTemplate { get; set; }
    public DataTemplate YesNoCheckBoxTemplate { get; set; }
    public DataTemplate EmptyTemplate { get; set; } = new();
    public bool AllowHide { get; set; } = false;
    protected override DataTemplate SelectTemplateCore(object item, DependencyObject container) {
      ILookupField? lf = item as ILookupField;
      if (lf == null) { return TextTemplate; }
      // With AllowHide on, the first field of a row renders with EmptyTemplate, which is a blank
      // DataTemplate unless markup replaces it. This check runs before the type switch.
      if (lf.IsFirstItem && AllowHide) { return EmptyTemplate; }
      switch (lf.LookupPresentationType) {
        case LookupPresentationType.Hyperlink: return HyperLinkTemplate;
        case LookupPresentationType.Image: return ImageTemplate;
        case LookupPresentationType.CheckBox: return CheckBoxTemplate;
        case LookupPresentationType.YesNoCheckBox: return YesNoCheckBoxTemplate;
        default: return TextTemplate;
      }
    }
  }
}
