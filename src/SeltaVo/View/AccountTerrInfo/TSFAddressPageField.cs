/*
 * Supplies the address field control for a VMTSF record, taking the view model from the parent's
 * data context, or from the parent page's when the parent has none. No control is built while the
 * record's account__v is empty. Otherwise the address choices are loaded first. View mode or a
 * read-only field then falls back to the base control. Editing gets a combo box that lists
 * Addresses, with its selected value bound to Model.address__v.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.AccountTerrInfo
{
    /// <summary>
    /// 2022/09/07 地址页面控件
    /// </summary>
    class TSFAddressPageField : TortenexLinkLabel
    {
        //需要带参数的new
        public TSFAddressPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// get Model data
        /// </summary>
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

        /// <summary>
        /// 编辑状态下显示地址列表
        /// </summary>
        internal override FrameworkElement CreateControlInstance()
        {
            // An empty or null account__v returns null before InitAddress runs, so no address list
            // is loaded for a record without an account.
            if (string.IsNullOrEmpty((TSFData.Model as MTSF).account__v))
            {
                return null;
            }
            // Runs before the combo box binds, because the OneTime ItemsSource binding reads
            // Addresses only once.
            TSFData.InitAddress();

            if (TSFData.VMState == SeltaVo.Metadata.eObjectState.View || VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            ComboBox cmBox = new ComboBox();
            cmBox.Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;
            // Repoints the shared PageFieldBinding at address__v before it is attached as the
            // SelectedValue binding.
            PageFieldBinding.Path = new Microsoft.UI.Xaml.PropertyPath("Model.address__v");
            Binding aswNsbBinding = new Binding();
            aswNsbBinding.Mode = BindingMode.OneTime;
            aswNsbBinding.Path = new Microsoft.UI.Xaml.PropertyPath("Addresses");
            cmBox.SetBinding(ItemsControl.ItemsSourceProperty, aswNsbBinding);
            cmBox.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            // A stored address__v longer than 20 characters is matched against each item's
            // mobile_id__v, and shorter ones against id. For example, a 36-character value uses
            // mobile_id__v and an 18-character one uses id.
            if ((TSFData.Model as MTSF) != null && !string.IsNullOrEmpty((TSFData.Model as MTSF).address__v) && (TSFData.Model as MTSF).address__v.Length > 20)
            {
                cmBox.SelectedValuePath = "mobile_id__v";
            }
            else
            {
                cmBox.SelectedValuePath = "id";
            }
            cmBox.ItemTemplate = Application.Current.Resources["CallDiscussionPTTemplate"] as Microsoft.UI.Xaml.DataTemplate;
            return cmBox;
        }
    }
}
