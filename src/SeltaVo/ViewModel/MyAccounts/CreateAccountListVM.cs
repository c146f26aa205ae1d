/*
 * Holds the state of a create-list dialog: a list name, a list icon value and three localized
 * labels. The labels start empty and are filled from the message catalog, with English fallbacks,
 * each time the modal is activated. ListName starts empty and ListIcon starts as "0".
 */
using System.Reactive.Disposables;
using SeltaVo.Settings;
using SeltaVo.ViewModel.UI;

namespace SeltaVo.ViewModel.MyAccounts;

/// <summary> CreateAccountListVM - viewModel for CreateAccountList (CreateAccountListDialog) view. </summary>
public class CreateAccountListVM : Tortenex.CrmDesktop.ViewModels.Core.ModalVM, ICreateAccountListVM
{
    private readonly ITortenexMessageManager _tortenexMessageManager;
    
    #region public properties
    [ReactiveUI.Fody.Helpers.Reactive] public string CreateNewListLabel { get; private set; }
    [ReactiveUI.Fody.Helpers.Reactive] public string NameLabel { get; private set; }
    [ReactiveUI.Fody.Helpers.Reactive] public string ColorLabel { get; private set; }
    
    [ReactiveUI.Fody.Helpers.Reactive] public string ListName { get; set; }
    [ReactiveUI.Fody.Helpers.Reactive] public string ListIcon { get; set; }    
    #endregion
    
    public CreateAccountListVM(Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider, ITortenexMessageManager MessageManager)
    {
        _tortenexMessageManager = MessageManager;
        
        CreateNewListLabel = string.Empty;
        NameLabel = string.Empty;
        ColorLabel = string.Empty;
        
        ListName = string.Empty;
        ListIcon = "0";
        
    }

    protected override bool Activated(CompositeDisposable disposable)
    {
        // Runs the base activation first and returns its result unchanged, so the base's
        // disposables and activation outcome are kept.
        var disposeable = base.Activated(disposable);
        
        CreateNewListLabel = _tortenexMessageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE_NEW_LIST, MessageCatalogConstants.MSG_CAT_COMMON, "Create New List");
        NameLabel = _tortenexMessageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
        // Unlike the other two labels, the color label comes from the tablet category under the
        // "MENU_COLOR" key.
        ColorLabel = _tortenexMessageManager.GetMessageCatalogWithDefault("MENU_COLOR", MessageCatalogConstants.MSG_CAT_TABLET, "Color");
        
        return disposeable;
    }
}
