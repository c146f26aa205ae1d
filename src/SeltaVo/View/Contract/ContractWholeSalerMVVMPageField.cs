/*
 * Supplies the wholesaler field's lookup: each call replaces the previous VMLookup with one for
 * the data context's model, filled only with accounts of the active wholesaler__v object type on
 * account__v.
 */
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Model;
using SeltaVo.View.Controls.GenericView.Lookup.Account;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.View.Contract
{
    public class ContractWholeSalerMVVMPageField : AccountLinkLabelMVVM
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public ContractWholeSalerMVVMPageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
        {
            // The previous lookup is cleaned up before being replaced, since each call builds a
            // fresh one.
            if (_lookupVM != null)
            {
                _lookupVM.Cleanup();
            }

            var vm = GetDataContext();
            _lookupVM = new VMLookup(sobjName, vm.Model, VMField.DescribeControl.GetFieldName(),
                             GetControllingFieldPredicate(sobjName));

            // Search text uses formatted_name__v.
            _lookupVM.SearchTextField = "formatted_name__v";
            _lookupVM.ImageLookup = AccountImageLookup;

            var wholeSalerRT = _metadataProvider.GetObjectTypeByApiName("wholesaler__v", "account__v", ObjectTypeFilter.ActiveOnly);

            // Keeps an account summary only when its object_type__v equals the wholesaler type's
            // Id; an account with any other object type is left out.
            var accs = DataFetcher.GetAccountsSummaries().Where(x => x.MAcct.object_type__v == wholeSalerRT.Id).Select(x => x.MAcct).ToList();
            _lookupVM.Initialize(GetLookupItems(), accs, initialFilter);
            return _lookupVM;
        }

    }
}
