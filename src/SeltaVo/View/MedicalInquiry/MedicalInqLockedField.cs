/*
 * Provides a page field that becomes read-only once the medical inquiry it belongs to has a
 * signature date. The inquiry view model comes from the parent section's DataContext, or from the
 * parent page's DataContext when the section has none.
 */
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Common;
using CommonServiceLocator;

namespace SeltaVo.View.MedicalInquiry;

public class MedicalInqLockedField : TortenexPageField
{
    internal VMMedicalInquiry MedicalInquiryData
    {
		get
		{
			// The as cast gives null when the context holds a view model of another type.
			if (Parent.DataContext != null)
				return Parent.DataContext as VMMedicalInquiry; 
			else if (Parent != null && Parent.ParentPage != null)
				return Parent.ParentPage.DataContext as VMMedicalInquiry; 
			else
				return null;
		} 
	}

    public MedicalInqLockedField(DescribeFieldConfig describeControl) : base(describeControl)
    {  }

    internal override void InitPageField(TortenexSection section)
	{
		base.InitPageField(section);
		// The lock is applied after base initialization has run.
		if (MedicalInquiryData.HasSignatureDate)
			VMField.ReadOnly = true;
	}

   
}
