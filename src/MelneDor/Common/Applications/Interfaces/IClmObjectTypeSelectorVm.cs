/*
 * A modal view model offering ObjectTypes with one selected. InitVm takes an account id, its
 * object type id and a default call object type id.
 */
using System.Collections.ObjectModel;
using MVM = Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.Common.Applications.Interfaces;

public interface IClmObjectTypeSelectorVm : Tortenex.CrmDesktop.Common.Interfaces.IModalVM
{
    ObservableCollection<MVM.ObjectType> ObjectTypes { get; }
    MVM.ObjectType SelectedObjectType { get; set; }
    void InitVm(string accountId, string accountObjectTypeId, string defaultCallObjectTypeId);
}
