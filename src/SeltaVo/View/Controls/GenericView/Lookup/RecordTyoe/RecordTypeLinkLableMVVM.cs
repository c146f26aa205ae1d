/*
 * Lookup control for a record-type field. It keeps the search-layout columns of its base, but
 * instead of a where clause it gives the lookup the active object types that the metadata provider
 * returns for the current record's object and profile.
 */
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Controls.GenericView.Lookup.RecordTyoe;

public class RecordTypeLinkLableMVVM : TortenexLinkLabelSearchLayout
{
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public RecordTypeLinkLableMVVM(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
    {
        if (_lookupVM != null)
        {
            _lookupVM.Cleanup();
        }

        var dataContext = GetDataContext();
        _lookupVM = new VMLookup(sobjName, dataContext.Model, VMField.DescribeControl.GetFieldName(), GetControllingFieldPredicate(sobjName));

        var account = dataContext.Model as MAccount;
        // The person-account flag is true only when the bound model is an MAccount whose
        // ispersonaccount__v is true. Any other model, or a null result from the cast, passes
        // false.
        var types = _metadataProvider.GetObjectTypesByProfile(dataContext.SObjectName, account?.ispersonaccount__v == true, ObjectTypeFilter.Active).Select(objectType => (MObjectType)objectType);
        _lookupVM.Initialize(GetLookupItems(), types, initialFilter);
        return _lookupVM;
    }
}
