/*
 * View model for the key-stakeholder add/edit page. A caller runs InitializeForAdd or
 * InitializeForEdit to set the plan, account and title, then StartChangeTracking to decide
 * HasChanges. The Save and Cancel commands end by raising CloseRequested, and Result is set
 * whenever a save ends that way. Saving validates the model, gathers field values into a
 * dictionary and passes it to the key-stakeholder service as a create or an update, depending on
 * VMState. ResolveLayout can supply a collapsed single-column version of the object's layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ReactiveUI.Fody.Helpers;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.StakeholderNavigator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultLayout;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public class VMKeyStakeholder : VMBase, ILayoutResolver
    {
        private readonly ISNKeyStakeholderService _service;

        private DescribeLayout _singleColumnLayout;

        /// <summary>
        /// Returns null when single-column mode is off. Otherwise it builds the collapsed layout
        /// once and returns the cached copy on later calls.
        /// </summary>
        public DescribeLayout ResolveLayout()
        {
            if (!UseSingleColumnLayout)
            {
                return null;
            }

            if (_singleColumnLayout != null)
            {
                return _singleColumnLayout;
            }

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var objectTypeId = RecordTypeId;
            // A null record type uses the object's default. An empty one skips that lookup and,
            // like an empty default, falls back to the fixed id below.
            if (objectTypeId == null)
            {
                objectTypeId = metadataProvider.GetDefaultObjectTypeId(SObjectName);
            }

            if (string.IsNullOrEmpty(objectTypeId))
            {
                objectTypeId = "012000000000000AAA";
            }

            var layout = metadataProvider.GetDescribeLayout(SObjectName, objectTypeId);
            _singleColumnLayout = SeltaVo.ViewModel.StakeholderNavigator.StakeholderNavigatorUtils.CollapseLayoutToSingleColumn(layout);
            return _singleColumnLayout;
        }

        public string Title { get; private set; } = string.Empty;

        public KeyStakeholderResult? Result { get; private set; }

        private bool _hasChanges;
        /// <summary>
        /// Raises the change notification only when the value actually changes.
        /// </summary>
        public bool HasChanges
        {
            get => _hasChanges;
            private set
            {
                if (_hasChanges == value) return;
                _hasChanges = value;
                RaisePropertyChanged("HasChanges");
            }
        }

        public event EventHandler? CloseRequested;

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// The same two parent reference fields that InitializeForAdd pre-fills.
        /// </summary>
        public static IReadOnlyList<string> ReadOnlyFieldNames { get; } =
            new[] { "account_plan__v", "key_stakeholder__v" };

        /// <summary>
        /// Fields that BuildFieldData always sends, read from the model when VMFields lacks them.
        /// </summary>
        private static readonly IReadOnlyList<string> MandatoryFieldData = new List<string>
        {
            "object_type__v",
            "account_plan__v",
            "key_stakeholder__v",
            "role__v"
        };

        /// <summary>
        /// Ids supplied by the Initialize methods. _rootAccountId is set only on the add path and
        /// feeds the role default.
        /// </summary>
        private string _planId = string.Empty;
        private string _accountId = string.Empty;
        private string _rootAccountId = string.Empty;

        /// <summary>
        /// Snapshot of field values taken from the model at the point StartChangeTracking is called.
        /// </summary>
        private readonly Dictionary<string, object> _snapShot = new();

        /// <summary>
        /// Fixes the object name and resolves the service before any Initialize call uses it.
        /// </summary>
        public VMKeyStakeholder()
        {
            SObjectName = "key_stakeholder__v";
            _service = ServiceLocator.Current.GetInstance<ISNKeyStakeholderService>();
            SaveCommand = new RelayCommand(ExecuteSave);
            CancelCommand = new RelayCommand(ExecuteCancel);
        }

        // ── initialization ────────────────────────────────────────────────

        /// <summary>Called by the bridge before the page is shown for a brand-new record.</summary>
        public void InitializeForAdd(string planId, string accountId, string rootAccountId, string title)
        {
            // The ids must be stored before ApplyRoleDefault runs, because it reads _rootAccountId
            // and _accountId.
            _planId = planId;
            _accountId = accountId;
            _rootAccountId = rootAccountId;
            Title = title;

            // Pre-populate parent refs on the model.
            Model.SetValue("account_plan__v", planId);
            Model.SetValue("key_stakeholder__v", accountId);

            // Pre-fill role from the default role for this account.
            ApplyRoleDefault();
        }

        /// <summary>Called by the bridge before the page is shown for an existing record.</summary>
        public void InitializeForEdit(string planId, string accountId, string title)
        {
            // Unlike the add path, this leaves _rootAccountId as it is and pre-fills no fields.
            _planId = planId;
            _accountId = accountId;
            Title = title;
        }

        // ── change tracking ──────────────────────────────────────────────

        /// <summary>
        /// Marks records that are not being edited as changed; for edited records takes a
        /// snapshot of the current field values and subscribes to change events.
        /// </summary>
        public void StartChangeTracking()
        {
            if (VMState != eObjectState.Edited)
            {
                // Records that are not being edited always count as changed.
                HasChanges = true;
                return;
            }

            // Edit path: snapshot every field so we can diff on each PropertyChanged.
            foreach (var field in VMFields.Values)
            {
                // Keys are model field names, the same names CheckChanges later reads back through
                // Model.GetValue.
                var modelFieldName = GetModelFieldName(field);
                _snapShot[modelFieldName] = Model.GetValue(modelFieldName);
            }

            Model.PropertyChanged += OnModelPropertyChanged;
            Model.CustomFields.PropertyChanged += OnCustomFieldsPropertyChanged;
        }

        internal void CheckChanges()
        {
            // With no snapshot (not on the edit path, or no fields to track), HasChanges is left
            // unchanged.
            if (_snapShot.Count == 0) return;
            // Any field that differs from its snapshot sets HasChanges; editing every value back
            // to its original clears it again.
            HasChanges = _snapShot.Any(kv => !FieldValuesEqual(kv.Value, Model.GetValue(kv.Key)));
        }

        public override void Cleanup()
        {
            // Removing handlers that were never added does nothing, so this also works on the add
            // path.
            Model.PropertyChanged -= OnModelPropertyChanged;
            Model.CustomFields.PropertyChanged -= OnCustomFieldsPropertyChanged;
            base.Cleanup();
        }

        private void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs e) => CheckChanges();
        private void OnCustomFieldsPropertyChanged(object? sender, PropertyChangedEventArgs e) => CheckChanges();

        /// <summary>
        /// A null and an empty string count as equal, so clearing a field that started as null is
        /// not a change.
        /// </summary>
        private static bool FieldValuesEqual(object? a, object? b) =>
            Equals(a, b) || (string.IsNullOrEmpty(a as string) && string.IsNullOrEmpty(b as string));

        // ── commands ──────────────────────────────────────────────────────

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private string _saveErrorMessage = string.Empty;
        public string SaveErrorMessage
        {
            get => _saveErrorMessage;
            private set
            {
                _saveErrorMessage = value;
                RaisePropertyChanged("SaveErrorMessage");
            }
        }

        public bool UseSingleColumnLayout { get; set; }

        private void ExecuteSave()
        {
            IsBusy = true;
            SaveErrorMessage = string.Empty;
            try
            {
                var result = SaveInternal();
                if (result.Success)
                {
                    Result = result;
                    // On success the service result is stored and the page closes.
                    CloseRequested?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    // On failure the first error is shown. A non-blank error with no record errors
                    // is treated as a service failure, and the page closes with a generic failure
                    // result. Otherwise the page stays open so the user can correct the input.
                    SaveErrorMessage = result.Errors.FirstOrDefault() ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(SaveErrorMessage) && RecordErrors.Count == 0)
                    {
                        Result = KeyStakeholderResult.Fail(
                            _accountId,
                            SNKeyStakeholderService.GenericError);
                        CloseRequested?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported through a generic failure result; finally
                // still clears IsBusy.
                SeltaVo.Service.Logger.Error(
                    "VMKeyStakeholder: save failed",
                    ex.Message);
                Result = KeyStakeholderResult.Fail(
                    _accountId,
                    SNKeyStakeholderService.GenericError);
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ExecuteCancel() =>
            CloseRequested?.Invoke(this, EventArgs.Empty);

        // ── private helpers ───────────────────────────────────────────────

        private KeyStakeholderResult SaveInternal()
        {
            // A wrong model type or failed validation returns a failure carrying the first record
            // error, or the generic error when there is none.
            if (Model is not MKeyStakeholder || !Validate(true, true))
            {
                return KeyStakeholderResult.Fail(_accountId, FirstError() ?? SNKeyStakeholderService.GenericError);
            }

            var fieldData = BuildFieldData();
            // Edited updates the existing model and New creates under the stored plan and account;
            // any other state fails.
            return VMState switch
            {
                eObjectState.Edited => _service.Update((MKeyStakeholder)Model, fieldData),
                eObjectState.New => _service.Create(_planId, _accountId, fieldData),
                _ => KeyStakeholderResult.Fail(_accountId, SNKeyStakeholderService.GenericError)
            };
        }

        private void ApplyRoleDefault()
        {
            // The role comes from the service for the root account, the account and the model's
            // object type; an empty result leaves role__v untouched.
            var roleDefault = _service.ResolveDefaultRole(_rootAccountId, _accountId, Model.object_type__v);
            if (!string.IsNullOrEmpty(roleDefault))
                Model.SetValue("role__v", roleDefault);
        }

        /// <summary>
        /// Builds the field dictionary for the service from VMFields and Model.GetValue,
        /// skipping fields whose model name cannot be resolved.
        /// </summary>
        private Dictionary<string, object> BuildFieldData()
        {
            var data = new Dictionary<string, object>();

            foreach (var field in VMFields.Values)
            {
                string fieldName;
                try
                {
                    // A field whose model name lookup throws or returns empty is left out.
                    fieldName = GetModelFieldName(field);
                }
                catch
                {
                    continue;
                }

                if (string.IsNullOrEmpty(fieldName)) continue;
                // Null values are sent as empty strings, so an unset role__v becomes "".
                data[fieldName] = Model.GetValue(fieldName) ?? string.Empty;
            }

            // Ensure mandatory parent refs are always present even if the view
            // model's VMFields collection doesn't contain them yet.
            foreach (var parentField in MandatoryFieldData)
            {
                if (!data.ContainsKey(parentField))
                    data[parentField] = Model.GetValue(parentField) ?? string.Empty;
            }

            return data;
        }

        private string? FirstError() =>
            RecordErrors.Count > 0 ? RecordErrors[0] : null;
    }
}
