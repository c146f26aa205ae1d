/*
 * View model for a modal that lets the user pick a record type for a call on a given account.
 * InitVm fills ObjectTypes from the metadata provider's allowed call types for the account's type,
 * drops some of them for certain accounts, and may preselect a default. The confirm state follows
 * SelectedObjectType through a ReactiveUI observable. The title and button labels come from the
 * message catalog, with English fallbacks.
 */
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.Common.Features;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Localization;
using SeltaVo.Repository;

namespace Tortenex.CrmDesktop.ViewModels.Modals;

public class ClmObjectTypeSelectorVm : ModalVM, IClmObjectTypeSelectorVm
{
    public ObservableCollection<Metadata.SeltaVo.Metadata.VaultObject.ObjectType> ObjectTypes { get; } = new ObservableCollection<Metadata.SeltaVo.Metadata.VaultObject.ObjectType>();

    private readonly ObservableAsPropertyHelper<bool> _isConfirmEnabled;

    public ClmObjectTypeSelectorVm()
    {
        // IsConfirmEnabled becomes true as soon as a type is selected and false again when the
        // selection is cleared, and it is updated on the main-thread scheduler.
        _isConfirmEnabled = this
            .WhenAny(x => x.SelectedObjectType, y => y.Value is not null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .ToProperty(this, x => x.IsConfirmEnabled);
    }

    public void InitVm(string accountId, string accountObjectTypeId, string defaultCallObjectTypeId)
    {
        var types = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetAllowedCallObjectTypes(accountObjectTypeId);

        // The flag is true only when the record loaded for accountId is an MAccount whose
        // ispersonaccount__v is false; any other result, including null, leaves it false.
        var isPersonAccount = DataServiceUtils.GetObjectFromId("account__v", accountId, null) is SeltaVo.Model.MAccount { ispersonaccount__v: false };

        // Types are sorted by label and appended to ObjectTypes. When the flag above is set, a
        // type is skipped if its call2__v layout contains zvod_unique_group_activities__v.
        foreach (var type in types.OrderBy(x => x.Label))
        {
            if (isPersonAccount && ServiceLocator.Current.GetInstance<IMetadataProvider>().IsFieldOnLayout("call2__v", type.id, "zvod_unique_group_activities__v"))
            {
                continue;
            }
            ObjectTypes.Add(type);
        }

        // The default is looked up among the types already filtered above, so a default that was
        // skipped is not selected, and the selection stays null.
        if (StringExtensions.IsSomething(defaultCallObjectTypeId))
        {
            var defaultObjectType = ObjectTypes.FirstOrDefault(x => x.id == defaultCallObjectTypeId);
            if (defaultObjectType is not null)
            {
                SelectedObjectType = defaultObjectType;
            }
        }
    }
    [Reactive]
    public Metadata.SeltaVo.Metadata.VaultObject.ObjectType SelectedObjectType { get; set; }

    private bool IsConfirmEnabled => _isConfirmEnabled.Value;

    public string Title
    {
        get
        {
            // Example: the fallback "Select {0} Record Type" with a call object labelled "Visit"
            // gives "Select Visit Record Type". If the describe result is null, the text reads
            // "Select Call Record Type".
            var title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT_OBJ_RECORD_TYPE, MessageCatalogConstants.MSG_CAT_TABLET, "Select {0} Record Type");

            var callObjectType = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult("call2__v", null);

            return string.Format(title, callObjectType != null ? callObjectType.Label : "Call");
        }
    }

    public string ConfirmLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CONFIRM, MessageCatalogConstants.MSG_CAT_COMMON, "Confirm");
    public string CancelLabel => CommonMessageManager.CancelMessage;

    #region ViewModelBase Override Methods

    /// <summary>
    /// Called when view model is being activated.
    /// </summary>
    /// <param name="disposable">The disposable.</param>
    protected override bool Activated(CompositeDisposable disposable)
    {
        base.Activated(disposable);
        return true;
    }

    #endregion
}
