/*
 * Declares a page field whose only code passes its DescribeFieldConfig to the TortenexPageField
 * base constructor, so construction and behavior follow that base class.
 */
using CommonServiceLocator;
using SeltaVo.ViewModel.Core;
using SeltaVo.View.Metadata;
using SeltaVo.View.Converter;
using Microsoft.UI.Xaml;
using PInvoke;
using SeltaVo.ViewModel;

namespace SeltaVo.View.OverviewAccountDetail
{
    public class OverviewProductRestrictions : TortenexPageField
    {
        /// <summary>
        /// All behavior comes from TortenexPageField.
        /// </summary>
        public OverviewProductRestrictions(DescribeFieldConfig descr) : base(descr)
        {
        }
    }
}
