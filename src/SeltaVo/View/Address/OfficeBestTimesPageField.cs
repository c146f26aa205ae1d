/*
 * Places the custom OfficeBestTimes control on a page, spanning all columns and with no label. The
 * control receives a view model taken from the parent's data context, or from the parent page's
 * when the parent has none. That view model is a VMChildAccount when its SObjectName is
 * child_account__v, and a VMAddress otherwise.
 */
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Address
{
    /// <summary>
    /// 自定义字段信息
    /// 当前类用于自定义Officebesttimes__v的控件
    /// </summary>
    class OfficeBestTimesPageField : TortenexComponentPageField
    {
        /// <summary>
        /// 获取Model对象，外部不需要再进行包装或者传值
        /// </summary>
        internal VMBase VMData
        {
            get
            {
                if (Parent.DataContext != null)
                {
                    // The as casts return null when the context is not of the chosen type, and
                    // OfficeBestTimes then receives null.
                    if (Parent.DataContext.SObjectName == "child_account__v")
                    {
                        return Parent.DataContext as VMChildAccount;
                    }
                    else
                    {
                        return Parent.DataContext as VMAddress;
                    }
                }
                else
                {
                    if (Parent.ParentPage.DataContext.SObjectName == "child_account__v")
                    {
                        return Parent.ParentPage.DataContext as VMChildAccount;
                    }
                    else
                    {
                        return Parent.ParentPage.DataContext as VMAddress;
                    }
                }
            }
        }


        public OfficeBestTimesPageField(DescribeComponentConfig ctrl) : base(ctrl)
        {
            // Marks the config that was passed to the base constructor to span all columns.
            ctrl.SpanAllColumns = true;
        }

        /// <summary>
        /// 当前字段不显示label
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement CreateLabel()
        {
            return null;
        }

        /// <summary>
        /// 重写创建控件的方法，目的是显示自定义的控件
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement CreateControl()
        {
            return new OfficeBestTimes(VMData);
        }
    }
}
