/*
 * A delivery-method page field that renders nothing, since its label and control factories both
 * return null; the medical-inquiry view model is reached through the parent page's DataContext.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.MedicalInquiry
{
    internal class MIZvodDeliveryMethodPageField : TortenexPageField
    {
        public MIZvodDeliveryMethodPageField(DescribeFieldConfig descr) : base(descr) { }

        internal VMMedicalInquiry MedicalInquiryData
        {
            get
            {
                // This is null when the page's DataContext is not a VMMedicalInquiry, because the
                // as cast does not throw.
                return Parent.ParentPage.DataContext as VMMedicalInquiry;
            }
        }

        public override FrameworkElement CreateLabel()
        {
            return null;
        }

        public override FrameworkElement CreateControl()
        {
            return null;
        }
    }
}
