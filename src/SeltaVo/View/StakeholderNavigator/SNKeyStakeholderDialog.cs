using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.StakeholderNavigator;

namespace SeltaVo.View.StakeholderNavigator
{
    /// <summary>
    /// Modal dialogs for creating, editing and removing the key stakeholders of an account plan. The create and edit forms are built
    /// from the VMKeyStakeholder page layout in a single column; every dialog is shown in a popup on the given host panel.
    /// </summary>
    public sealed class SNKeyStakeholderDialog
    {
        private readonly VMStakeholderNavigator _snVm;
        private readonly Panel _host;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private readonly ISNKeyStakeholderService _service;

        // Page content width for the single-column dialog.
        private const double FieldContentWidth = 400;
        private const double SelectorContentWidth = 400;

        private string PlanId => _snVm.AccountPlan?.Model.id;

        public SNKeyStakeholderDialog(VMStakeholderNavigator snVm, Panel host)
        {
            _snVm = snVm;
            _host = host;
            _service = ServiceLocator.Current.GetInstance<ISNKeyStakeholderService>();
        }

        /// <returns>The create result, or null when cancelled.</returns>
        public async Task<KeyStakeholderResult> ShowCreateAsync(string accountId)
        {
            // Create and delete return null on missing input, matching cancel, whereas edit
            // returns a failed result.
            if (string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(PlanId))
            {
                return null;
            }

            var objectType = await SelectObjectTypeAsync();
            if (objectType == null)
            {
                // Cancelled: no form shown, nothing saved.
                return null;
            }

            var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(null, "key_stakeholder__v", objectType.id, eObjectState.NEW, null) as VMKeyStakeholder;
            if (vm?.Model == null)
            {
                return null;
            }

            // An empty string is passed when the navigator has no account loaded.
            vm.InitializeForAdd(PlanId, accountId, _snVm.Account?.id ?? string.Empty,
                VaultCrmCommonMessageManager.FormatObjectTypeSelectorCreateMessage(objectType.Label));
            vm.UseSingleColumnLayout = true;
            var result = await RunFormModalAsync(vm); // build → modal → save/cancel → cleanup
            return result; // the service result; the caller refreshes the side board
        }

        public async Task<KeyStakeholderResult> ShowEditAsync(string accountId)
        {
            if (string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(PlanId))
            {
                return KeyStakeholderResult.Fail(accountId, SNKeyStakeholderService.GenericError);
            }

            // Edit opens the most recently modified record for this account.
            var model = _service.ResolveMostRecent(PlanId, accountId);
            if (model == null)
            {
                return KeyStakeholderResult.Fail(accountId, SNKeyStakeholderService.GenericError);
            }

            var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(model.id, "key_stakeholder__v", model.object_type__v, eObjectState.EDITING, null) as VMKeyStakeholder;
            if (vm?.Model is not MKeyStakeholder)
            {
                return KeyStakeholderResult.Fail(accountId, SNKeyStakeholderService.GenericError);
            }

            // The API name itself is the title fallback when the object has no describe result.
            string objectLabel = _metadataProvider.GetDescribeObjectResult("key_stakeholder__v")?.Label ?? "key_stakeholder__v";
            vm.InitializeForEdit(PlanId, accountId, VaultCrmCommonMessageManager.FormatEditObjectMessage(objectLabel));
            vm.UseSingleColumnLayout = true;
            var result = await RunFormModalAsync(vm); // build → modal → save/cancel → cleanup
            return result; // the service result; the caller refreshes the side board
        }

        // Delete confirmation - a plain confirmation modal, not part of the form flow.
        /// <returns>The delete result, or null when cancelled.</returns>
        public async Task<KeyStakeholderResult> ShowDeleteAsync(string accountId)
        {
            if (string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(PlanId))
            {
                return null;
            }

            // An unknown account leaves the name empty in the prompt rather than failing.
            string accountName = (DataServiceUtils.GetObjectFromId("account__v", accountId) as MAccount)?.formatted_name__v ?? string.Empty;
            var content = new StackPanel { Spacing = 8, Width = FieldContentWidth };
            // Shared confirmation message with the account name inlined.
            string message = MessageManager.getMessageCatalogWithDefault("remove_key_stakeholder_name__v", MessageCatalogConstants.MSG_CAT_CORE,
                "Are you sure you want to remove ${key_stakeholder_name} as a key stakeholder?");
            var prompt = new TextBlock
            {
                Text = MessageManager.ReplaceVaultTokensInMessage(message, new Dictionary<string, string> { { "key_stakeholder_name", accountName } }),
                TextWrapping = TextWrapping.WrapWholeWords,
                Width = FieldContentWidth
            };
            content.Children.Add(prompt);

            var modal = new SNKeyStakeholderModal(_host, GetTortenexMessage("remove_key_stakeholder__v", "Remove Key Stakeholder"), content,
                GetTortenexMessage("remove__v", "Remove"), GetTortenexMessage("cancel__v", "Cancel"));
            return await RunModalAsync(modal, () => _service.DeleteAll(PlanId, accountId), accountId);
        }

        /// <summary>
        /// Select-object-type modal: lists the key stakeholder object types sorted by label, preselects the default type (else the
        /// first), and skips the dialog when only one type is available.
        /// </summary>
        /// <returns>The chosen object type, or null when cancelled.</returns>
        private async Task<ObjectType> SelectObjectTypeAsync()
        {
            var types = _metadataProvider.GetObjectTypes("key_stakeholder__v", ObjectTypeFilter.Create)
                .OrderBy(objectType => objectType.Label, StringComparer.Ordinal).ToList();
            // No creatable types yields null, which the caller treats as a cancel.
            if (types.Count == 0)
            {
                return null;
            }

            if (types.Count == 1)
            {
                return types[0]; // a single type needs no dialog
            }

            string selectMessage = VaultCrmCommonMessageManager.FormatObjectTypeSelectorSelectMessage(_metadataProvider.GetObjectFieldLabel("object_type__v", "key_stakeholder__v", "Key Stakeholder Type"));
            int defaultIndex = types.FindIndex(objectType => objectType.Default);
            // FindIndex returns -1 when no type is the default, so Math.Max falls back to the
            // first item; e.g. types [A, B(default), C] select index 1, types with no default
            // select index 0.
            var combo = new ComboBox { ItemsSource = types, DisplayMemberPath = nameof(ObjectType.Label), Width = SelectorContentWidth, SelectedIndex = Math.Max(0, defaultIndex) };
            var content = new StackPanel { Spacing = 8, Width = SelectorContentWidth, Margin = new Thickness(0, 0, 0, 16) };
            content.Children.Add(new TextBlock { Text = selectMessage });
            content.Children.Add(combo);

            string saveLabel = VaultCrmCommonMessageManager.FormatObjectTypeSelectorCreateMessage(_metadataProvider.GetDescribeObjectResult("key_stakeholder__v")?.Label ?? "key_stakeholder__v");
            var modal = new SNKeyStakeholderModal(_host, saveLabel, content,
                GetTortenexMessage("continue__v", "Continue"), GetTortenexMessage("cancel__v", "Cancel"));
            ObjectType chosen = null;
            var closed = new TaskCompletionSource<bool>();
            var popup = CreatePopup(modal);
            // The popup removes itself from the host on close and releases the awaiting caller;
            // TrySetResult tolerates Closed firing more than once.
            popup.Closed += (_, _) => { _host.Children.Remove(popup); closed.TrySetResult(true); };
            modal.CancelClicked += (_, _) => popup.IsOpen = false;
            modal.SaveClicked += (_, _) =>
            {
                // With no selection, Continue does nothing and the dialog stays open.
                if (combo.SelectedItem is not ObjectType objectType)
                {
                    return;
                }

                chosen = objectType;
                popup.IsOpen = false;
            };
            popup.IsOpen = true;
            await closed.Task;
            return chosen;
        }

        /// <summary>
        /// Shared create/edit form lifecycle: build the VM page layout, hand the fields to the VM, show the bound modal,
        /// clean up, and hand back <see cref="VMKeyStakeholder.Result"/>.
        /// </summary>
        private async Task<KeyStakeholderResult> RunFormModalAsync(VMKeyStakeholder vm)
        {
            var tortenexPage = TortenexPageBuilder.CreateTortenexPage(vm);
            if (tortenexPage == null)
            {
                // The VM is cleaned up on every exit path, including when no page can be built;
                // the result is then null, the same as a cancel.
                vm.Cleanup();
                return null;
            }

            // ForceReadOnly must run before RemoveReadOnlyFields: the forced fields are then
            // read-only but survive removal because they are listed in ReadOnlyFieldNames, while
            // other read-only fields are dropped.
            ForceReadOnly(tortenexPage);
            RemoveReadOnlyFields(tortenexPage);
            tortenexPage.PageWidth = FieldContentWidth; // single-column form at the modal width
            var layout = new StackPanel { Spacing = 8, Width = FieldContentWidth };
            // Each section is built into the layout and its fields are collected by field name for the VM.
            var fieldsByName = new Dictionary<string, VMField>();
            foreach (var section in tortenexPage.VSections)
            {
                var element = section.BuildSection(new Thickness(0), vm, false);
                if (element != null)
                {
                    layout.Children.Add(element);
                }

                foreach (var vmField in section.VMFields)
                {
                    // Fields are keyed by definition field name; a name repeated across sections
                    // or in AddedVMFields keeps the last one seen.
                    fieldsByName[vmField.DescribeControl.DefnField.Name] = vmField;
                }

                foreach (var vmField in section.AddedVMFields)
                {
                    fieldsByName[vmField.DescribeControl.DefnField.Name] = vmField;
                }
            }

            vm.SetVMFields(fieldsByName);
            // Change tracking starts after SetVMFields so that populating the fields is not
            // counted as an edit; reversing these two would enable Save immediately.
            vm.StartChangeTracking(); // compare changes only after the fields are set

            var modal = new SNKeyStakeholderModal(_host, vm.Title, layout,
                GetTortenexMessage("save__v", "Save"), GetTortenexMessage("cancel__v", "Cancel"));
            await ShowBoundModalAsync(modal, vm);
            vm.Cleanup();
            return vm.Result;
        }

        /// <summary>
        /// Removes from the single-column layout:
        ///  - read-only fields, except the required read-only ones;
        ///  - the object_type__v field (the type is chosen in the Select Object Type dialog before the form).
        /// </summary>
        private static void RemoveReadOnlyFields(TortenexPage page)
        {
            foreach (var section in page.VSections)
            {
                section.PageFields.RemoveAll(pageField =>
                {
                    var vmField = pageField.GetVMField();
                    // Page fields without a VM field or describe control are kept, since their
                    // name cannot be checked.
                    if (vmField?.DescribeControl == null)
                    {
                        return false;
                    }

                    string fieldName = vmField.DescribeControl.GetFieldName();
                    // && binds tighter than ||, so object_type__v is removed regardless of its
                    // read-only state, and other fields only when read-only and not in
                    // ReadOnlyFieldNames.
                    return vmField.ReadOnly && !VMKeyStakeholder.ReadOnlyFieldNames.Contains(fieldName) || fieldName == "object_type__v";
                });
            }
        }

        /// <summary>
        /// Shows the modal bound to the VM in a host popup: save and cancel run the VM commands, the VM's busy, error and change
        /// state drive the modal, a close request from the VM closes the popup, and the call completes when the popup closes.
        /// </summary>
        private async Task ShowBoundModalAsync(SNKeyStakeholderModal modal, VMKeyStakeholder vm)
        {
            var popup = CreatePopup(modal);
            var closed = new TaskCompletionSource<bool>();
            popup.Closed += (_, _) =>
            {
                // Unhooking here keeps the VM from holding the popup and modal alive after the
                // dialog finishes; the local functions are named so the same delegates can be
                // removed.
                vm.PropertyChanged -= OnVmPropertyChanged;
                vm.CloseRequested -= OnVmCloseRequested;
                _host.Children.Remove(popup);
                closed.TrySetResult(true);
            };
            modal.SaveClicked += (_, _) => vm.SaveCommand.Execute(null);
            modal.CancelClicked += (_, _) => vm.CancelCommand.Execute(null);
            // The initial save state is set before any PropertyChanged arrives; a form with no
            // edits starts with Save disabled.
            modal.SetSaveEnabled(vm.HasChanges);
            vm.CloseRequested += OnVmCloseRequested;

            popup.Opened += (_, _) =>
            {
                // PropertyChanged is subscribed on open and removed on close; the handler captures
                // this modal, so it must not outlive the popup or a reused VM would drive a
                // discarded modal.
                vm.PropertyChanged += OnVmPropertyChanged;
                // The text field hooks are attached on a later dispatcher cycle, once the popup content is in the visual tree.
                popup.DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
                    () => SubscribeToFieldChangeEvents(modal));
            };
            popup.IsOpen = true;
            await closed.Task;

            // Busy state drives the modal spinner, the save error is shown in the modal, and the save button follows HasChanges.
            void OnVmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(VMKeyStakeholder.IsBusy))
                {
                    modal.SetBusy(vm.IsBusy);
                }
                else if (e.PropertyName == nameof(VMKeyStakeholder.SaveErrorMessage))
                {
                    modal.ShowError(vm.SaveErrorMessage);
                }
                else if (e.PropertyName == nameof(VMKeyStakeholder.HasChanges))
                {
                    modal.SetSaveEnabled(vm.HasChanges);
                }
            }

            void OnVmCloseRequested(object sender, EventArgs e) => popup.IsOpen = false;
        }

        private async Task<KeyStakeholderResult> RunModalAsync(SNKeyStakeholderModal modal,
            Func<KeyStakeholderResult> action, string accountId)
        {
            KeyStakeholderResult result = null;
            var popup = CreatePopup(modal);
            var closed = new TaskCompletionSource<bool>();
            popup.Closed += (_, _) => { _host.Children.Remove(popup); closed.TrySetResult(true); };
            modal.CancelClicked += (_, _) => popup.IsOpen = false; // cancel does nothing
            modal.SaveClicked += (_, _) =>
            {
                // The action runs synchronously on the UI thread; busy is set first and the
                // previous error cleared so a retry starts clean.
                modal.SetBusy(true);
                modal.ShowError(string.Empty);
                try
                {
                    // The popup closes only on success; a thrown action leaves result null, so a
                    // later cancel still returns null.
                    var actionResult = action();
                    result = actionResult;
                    popup.IsOpen = false;
                }
                catch (Exception ex)
                {
                    // The failure is logged, shown in the modal, and the modal stays open.
                    Logger.Error("SNKeyStakeholderDialog: action failed", ex.Message);
                    // This message wording refers to deleting, the only action currently routed
                    // through RunModalAsync.
                    modal.ShowError(GetTortenexMessage("KEY_STAKEHOLDER_ERROR", "An error occurred while deleting the record."));
                    modal.SetBusy(false);
                }
            };
            popup.IsOpen = true;
            await closed.Task;
            return result;
        }

        /// <summary>
        /// Forces the fields listed in <see cref="VMKeyStakeholder.ReadOnlyFieldNames"/> read-only in the generated page.
        /// </summary>
        private static void ForceReadOnly(TortenexPage page)
        {
            foreach (var vmField in page.VSections.SelectMany(section => section.PageFields)
                .Select(pageField => pageField.GetVMField()))
            {
                if (vmField?.DescribeControl != null && VMKeyStakeholder.ReadOnlyFieldNames.Contains(vmField.DescribeControl.GetFieldName()))
                {
                    vmField.ReadOnly = true;
                }
            }
        }

        private Popup CreatePopup(UIElement child)
        {
            // Light dismiss is off so the modal closes only through its buttons or the VM,
            // ensuring Closed reflects an explicit choice.
            var popup = new Popup { IsLightDismissEnabled = false, Child = child };
            _host.Children.Add(popup);
            return popup;
        }

        /// <summary>
        /// Walks the visual tree under <paramref name="root"/> and makes every text box push its text to its bound source on each change.
        /// </summary>
        private static void SubscribeToFieldChangeEvents(DependencyObject root)
        {
            int childCount = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(root);
            for (int childIndex = 0; childIndex < childCount; childIndex++)
            {
                var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(root, childIndex);
                if (child is TextBox tb)
                {
                    // UpdateSource on every keystroke lets HasChanges update while typing instead
                    // of only when focus leaves the box.
                    tb.TextChanged += (_, _) =>
                        tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource(); // push the text to the bound source on every change
                }
                // The walk recurses depth-first through every descendant, so nested text boxes in
                // any section are found.
                SubscribeToFieldChangeEvents(child);
            }
        }

        /// <summary>Localized message from the VaultCRM Common catalog, with an English fallback.</summary>
        private static string GetTortenexMessage(string key, string fallback) =>
            MessageManager.getMessageCatalogWithDefault(key, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, fallback);
    }
}
