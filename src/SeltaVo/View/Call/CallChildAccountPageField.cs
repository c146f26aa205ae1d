/*
 * Displays the child account that a call references under child_account__vr. In edit mode the
 * account name is shown in a text box; otherwise it becomes a hyperlink inside a themed border,
 * whose command parameter identifies the child account by id, object name and object type, with
 * taps handled by the inherited ctrl_Tapped.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// This is a subclass of TortenexPageField that supports viewing a Call's Child Account and navigating 
    /// to the account.
    /// </summary>
    internal class CallChildAccountPageField : TortenexLinkLabel
    {
        /// <summary>
        /// Call report of the parent page, or null for any other data context.
        /// </summary>
        internal VMCallReport CallData
        {
            get { return this.Parent.ParentPage.DataContext as VMCallReport; }
        }

        public CallChildAccountPageField(DescribeFieldConfig descr) 
            : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // A call with no child account reference renders no control.
            if (!this.CallData.Call.References.ContainsKey("child_account__vr"))
            {
                return null;
            }

            var childAccount = this.CallData.Call.References["child_account__vr"] as MChildAccount;

            if (this.CallData.IsEditMode())
            {
                var ctrl = new TextBox();
                ctrl.Style = Microsoft.UI.Xaml.Application.Current.Resources["TortenexValueTextBoxStyle"] as Style;

                // A null name leaves the text box empty.
                if (childAccount.parent_child_name__v != null)
                {
                    ctrl.Text = childAccount.parent_child_name__v;
                }

                return ctrl;
            }

            var border = new Border();
            border.Background = Microsoft.UI.Xaml.Application.Current.Resources["ColorC"] as Microsoft.UI.Xaml.Media.SolidColorBrush;

            var button = new HyperlinkButton();
            button.Style = Microsoft.UI.Xaml.Application.Current.Resources["HyperlinkButtonStyle3"] as Style;

            if (childAccount.parent_child_name__v != null)
            {
                button.Content = childAccount.parent_child_name__v;
            }

            button.Tapped += this.ctrl_Tapped;
            // Carries the id, object name and object type that the tap handler receives to open
            // the child account record.
            button.CommandParameter = new TortenexOpenObjectCmdParam(childAccount.id, childAccount.SObjName, childAccount.object_type__v);

            // The link is wrapped in a border that takes its padding and background from
            // application resources.
            border.Padding = (Thickness)Microsoft.UI.Xaml.Application.Current.Resources["TextControlThemePadding"];
            border.Child = button;

            return border;
        }
    }
}
