/*
 * Fills a page-info control with a view model's title, record id and record type, plus its mobile
 * id where the object defines one. Field labels come from the metadata provider.
 */
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View
{
    public class PageInfoUtils
    {
        /// <summary>
        /// Resolved from the service locator on every access, so the method reads it once into a
        /// local.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        ///  Creates a PageInfoCtrl using data from the VMBase
        /// </summary>
        /// <param name="vm"></param>
        /// <returns></returns>
        public static PageInfoCtrl CreatePageInfoCtrl(VMBase vm)
        {
            if (vm == null)
                return null;

            IMetadataProvider mdP = MetadataProvider;
            PageInfoCtrl pageInfoCtrl = new PageInfoCtrl() { PageInfoTitle = vm.GetTitle() };

            pageInfoCtrl.IDLabel = mdP.GetObjectFieldLabel("id", vm.SObjectName);
            pageInfoCtrl.RecordTypeLabel = mdP.GetObjectFieldLabel("object_type__v", vm.SObjectName);
            pageInfoCtrl.IDText = vm.Model?.id;
            // With no model, both texts stay null while the labels are still filled. The record
            // type text is the label looked up from the stored type id.
            pageInfoCtrl.RecordTypeText = vm.Model == null ? null : mdP.GetObjectTypeLabelById(vm.Model.object_type__v, vm.SObjectName);

            // Objects without the mobile_id__v field leave the mobile id label and text unset.
            if (mdP.DoesFieldExist(vm.SObjectName, "mobile_id__v"))
            {
                pageInfoCtrl.MobileIdLabel = mdP.GetObjectFieldLabel("mobile_id__v", vm.SObjectName);
                pageInfoCtrl.MobileIdText = vm.Model?.mobile_id__v;
            }

            return pageInfoCtrl;
        }
    }
}
