/*
 * Supplies the preferred-location field control for a VMTSF record, taking the view model from the
 * parent's or parent page's data context. It builds no control without an account and calls
 * InitLocation to load the choices. View mode or a read-only field uses the base control.
 * Otherwise it builds a combo box over PrefLocations, with the selected id bound to
 * Model.preferred_account__v.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.AccountTerrInfo
{
    class TSFPrefLocationPageField : TortenexLinkLabel
    {
        //需要带参数的new
        public TSFPrefLocationPageField(DescribeFieldConfig descr) : base(descr)
        {
        }
        internal VMTSF TSFData
        {
            get
            {
                if (Parent.DataContext != null)
                {
                    return Parent.DataContext as VMTSF;
                }
                else
                {
                    return Parent.ParentPage.DataContext as VMTSF;
                }
            }
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // A null or empty account__v yields no control and skips InitLocation.
            if (string.IsNullOrEmpty((TSFData.Model as Model.MTSF).account__v))
            {
                return null;
            }
            // Must come before the binding, because the OneTime ItemsSource binding reads
            // PrefLocations only once.
            TSFData.InitLocation();

            if (TSFData.VMState == SeltaVo.Metadata.eObjectState.View || VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            ComboBox cmBox = new ComboBox();
            cmBox.Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;
            PageFieldBinding.Path = new Microsoft.UI.Xaml.PropertyPath("Model.preferred_account__v");
            Binding aswNsbBinding = new Binding();
            aswNsbBinding.Mode = BindingMode.OneTime;
            aswNsbBinding.Path = new Microsoft.UI.Xaml.PropertyPath("PrefLocations");
            cmBox.SetBinding(ItemsControl.ItemsSourceProperty, aswNsbBinding);
            cmBox.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            // Unlike the address field, selection always matches on id, whatever the length of the
            // stored value.
            cmBox.SelectedValuePath = "id";
            cmBox.ItemTemplate = Application.Current.Resources["CallDiscussionPTTemplate"] as Microsoft.UI.Xaml.DataTemplate;
            return cmBox;
        }
    }
}
