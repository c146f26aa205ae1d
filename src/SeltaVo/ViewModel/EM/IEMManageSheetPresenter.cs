/*
 * Presentation contract for a manage sheet: create and edit views placed at an anchor, opening a
 * record, error messages, cell editors returned as XElement markup, cancel confirmation and bulk
 * save errors. The factory makes one presenter per object name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM;

public interface IEMManageSheetPresenter
{
    void ShowCreate(object createContext, object anchor);

    void ShowEdit(object editContext, object anchor);

    void Open(SObject model);

    Task ShowError(string message);

    XElement CreateCellEditor(global::Metadata.SeltaVo.Metadata.VaultObject.Field field, int cellIndex, bool isPrimaryColumn);

    Task<bool> ConfirmCancelEditAsync();

    void ShowBulkSaveErrors(IReadOnlyList<string> errors);
}

public interface IEMManageSheetPresenterFactory
{
    IEMManageSheetPresenter Create(string objectName);
}
