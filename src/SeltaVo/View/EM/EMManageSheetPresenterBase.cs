/*
 * Supplies the default presenter behind a manage sheet: a record-type selector flyout for creating
 * records, error and unsaved-changes dialogs, cell editors built by EMManageSheetCellEditors, and
 * a modal list of bulk-save errors. Every member except ShowError is virtual, and ShowEdit and
 * Open do nothing here.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    public class EMManageSheetPresenterBase : IEMManageSheetPresenter
    {
        public virtual void ShowCreate(Object createContext, Object anchor)
        {
            // Wrong-typed context or anchor ends the call silently, with no flyout built.
            if (!(createContext is Dictionary<string, Object> data)) return;
            if (!(anchor is FrameworkElement tortenexObjectWindow)) return;
            // The flyout starts closed and is anchored below the given element.
            var flyout = new TortenexFlyout
            {
                IsOpen = false,
                Placement = PlacementMode.Bottom,
                PlacementTarget = tortenexObjectWindow
            };
            // The selector receives the flyout itself along with the context data, filtered to
            // manual object types.
            flyout.Content = new RecordTypeSelector(flyout, data, ObjectTypeFilter.Manual);
        }

        public virtual void ShowEdit(Object editContext, Object anchor)
        {
        }

        public virtual void Open(SObject model)
        {
        }

        public Task ShowError(String message)
        {
            return new TortenexMessageOK(CommonMessageManager.ErrorMessage, message).Show();
        }

        public virtual XElement CreateCellEditor(global::Metadata.SeltaVo.Metadata.VaultObject.Field field, Int32 cellIndex, Boolean isPrimaryColumn) =>
            EMManageSheetCellEditors.CreateEditorCell(field, cellIndex, isPrimaryColumn);

        /// <summary>
        /// Returns true only when the callback given to the warning has run, because the flag is
        /// read after the awaited Show completes.
        /// </summary>
        public virtual async Task<Boolean> ConfirmCancelEditAsync()
        {
            var discardChanges = false;
            // Both body messages are joined with a newline into one dialog body.
            string[] dialogBodyLines =
            {
                VaultCrmCommonMessageManager.BlockingDialogBodyDiscardChangesMessage, VaultCrmCommonMessageManager.BlockingDialogBodyConfirmContinueMessage
            };
            await new TortenexWarning(
                VaultCrmCommonMessageManager.UnsavedChangesMessage,
                string.Join('\n', dialogBodyLines),
                VaultCrmCommonMessageManager.ContinueMessage,
                VaultCrmCommonMessageManager.CancelMessage,
                (_, _) => discardChanges = true).Show();
            return discardChanges;
        }

        public virtual void ShowBulkSaveErrors(IReadOnlyList<string> errors)
        {
            // The error view is resolved from the service locator and filled with the errors
            // before it is shown.
            var errorView = ServiceLocator.Current.GetInstance<VMViewRecordErrors>();
            errorView.UpdateRecordErrors(errors);
            // The explicit cast throws InvalidCastException if the resolved root object does not
            // implement IModalHost.
            var mediaLibrary = (IModalHost)ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            mediaLibrary.ShowModal(errorView);
        }
    }
}
