/*
 * Shows a popup editor for the email fields of an account and its related records, then validates
 * and saves what the user changed. On load, VMManageEmailAddresses builds one view model per
 * distinct source record and wraps each on-layout email field in a ManageableEmailSourceEx. It
 * then groups these by record into GroupEmailSource items, which the control binds and keeps as
 * its working list. Save takes that same list and moves through four steps: required and format
 * checks, pushing edited values into each record's view model, view model validation, and an
 * optional notes popup for fields under data change requests (DCR). It ends by calling back to
 * close the host popup. The control also limits the scroll viewer's height and scrolls the focused
 * field into view while the on-screen keyboard is shown.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Network;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.View.Metadata;
using Windows.Foundation;
using Windows.UI.ViewManagement;

namespace SeltaVo.View.Controls.Email
{
    
    public sealed partial class ManageEmailAddresses : UserControl
    {
        /// <summary>
        /// Host popup; both a finished save and cancel end the dialog by closing it.
        /// </summary>
        Popup _popup;
        MAccount _acct;
        /// <summary>
        /// Built in OnLoaded and reused for validation, saving and rebinding, so user edits made
        /// through bindings live on these same objects.
        /// </summary>
        List<GroupEmailSource> _dataSource;
        VMManageEmailAddresses _vm;
        /// <summary>
        /// Constructor of ManageEmailAddresses.
        /// </summary>
        /// <param name="account">The account.</param>
        /// <param name="popup">The popup window.</param>
        /// <param name="consentEmails">A HashSet, formatted for now as accountV2.Email1__c, used because of edge cases.</param>
        public ManageEmailAddresses(MAccount account, Popup popup, string AttendeeId = null, HashSet<string> consentEmails = null, bool loadFullAccount = true)
        {
            _acct = account;
            _popup = popup;
            _vm = new VMManageEmailAddresses(account, AttendeeId, consentEmails, loadFullAccount);
            DataContext = _vm;
            this.InitializeComponent();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // register for events
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing += ManageEmailAddresses_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding += ManageEmailAddresses_Hiding;
            // Rebuilt on every load, so reloading the control re-reads the account and drops
            // unsaved edits; IsChanged resets because nothing has been saved yet.
            _dataSource = _vm.PopulateEmailItemsSource();
            ManageEmailItemsControl.ItemsSource = _dataSource;
            IsChanged = false;
        }
        
        /// <summary>
        /// When the keyboard hides, the height cap is removed so the list can grow again.
        /// </summary>
        private void ManageEmailAddresses_Hiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            args.EnsuredFocusedElementInView = true;
            ManageEmailScrollViewer.MaxHeight = double.PositiveInfinity;
        }

        /// <summary>
        /// Set when the keyboard appears, so that the next size change of the scroll viewer scrolls
        /// the focused field into view, once.
        /// </summary>
        bool _checkResize;

        /// <summary>
        /// The cap is the window height minus 60, the title's height and margins, and the keyboard.
        /// For example, 800 - 60 - 40 - (10 + 10) - 300 gives 380; a result below zero falls back
        /// to 200.
        /// </summary>
        private void ManageEmailAddresses_Showing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            args.EnsuredFocusedElementInView = true;
            _checkResize = true;
            double maxHeight = App.Window.Bounds.Height - 60 - TitleTextbox.ActualHeight - 
                TitleTextbox.Margin.Top - TitleTextbox.Margin.Bottom - args.OccludedRect.Height;
            // if keyboard is longer than whole screen, make a minimum
            if (maxHeight < 0)
            {
                maxHeight = 200;
            }
            ManageEmailScrollViewer.MaxHeight = maxHeight;
        }

        /// <summary>
        /// Removes the handlers added in OnLoaded, so the window's input pane stops calling into a
        /// control that has left the tree.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            InputPaneInterop.GetForWindow(App.WindowHandle).Showing -= ManageEmailAddresses_Showing;
            InputPaneInterop.GetForWindow(App.WindowHandle).Hiding -= ManageEmailAddresses_Hiding;
        }

        /// <summary>
        /// Set only by SaveButton_Tapped when changed data was passed to Save.
        /// </summary>
        public bool IsChanged { get; set; }

        private void SaveButton_Tapped(object sender, RoutedEventArgs e)
        {
            // Despite its name, hasRequirementsIssue is true when every field passes the checks.
            // An empty data source yields false, so the tap only rebinds and the popup stays open.
            bool hasRequirementsIssue = _vm.CheckRequirements(_dataSource);
            bool IsEmailChanged = _vm.IsChanged(_dataSource);

            if (hasRequirementsIssue) // check requirements first
            {
                if (IsEmailChanged)
                {
                    // Save may finish later through its callback, for example after the DCR notes
                    // popup. The host popup closes only when the callback receives true.
                    _vm.Save(_dataSource, ActionAfterSaved);
                    IsChanged = true;
                    RealTimeSyncUtils.TriggerAutoSend();
                }
                else
                {
                    // Valid but unchanged data needs no save, so the dialog just closes.
                    ActionAfterSaved(true);
                }
            }
            else
            {
                // to refresh bindings
                ManageEmailItemsControl.ItemsSource = null;
                ManageEmailItemsControl.ItemsSource = _dataSource;
            }
        }

        /// <summary>
        /// A false result, from validation errors or a cancelled notes popup, keeps the editor open
        /// so the warnings stay visible.
        /// </summary>
        private void ActionAfterSaved(bool closePopup)
        {
            if (closePopup)
            {
                _popup.IsOpen = false;
            }
        }

        private void CancelButton_Tapped(object sender, RoutedEventArgs e)
        {
            _popup.IsOpen = false;
        }

        private void ManageEmailUnitTemplate_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ManageEmailScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_checkResize)
            {
                // With no focused element there is nothing to scroll to, so the pending request is
                // dropped.
                FrameworkElement focusedElement = FocusManager.GetFocusedElement() as FrameworkElement;
                if (focusedElement == null)
                {
                    _checkResize = false;
                    return;
                }

                Point relativePosition = focusedElement.TransformToVisual(ManageEmailItemsControl.ItemsPanelRoot).TransformPoint(new Point());
                Rect moveRect = new Rect(relativePosition, new Size(focusedElement.ActualWidth, focusedElement.ActualHeight));
                double viewPortHeight = ManageEmailScrollViewer.ViewportHeight;

                // The offset scrolls the field's bottom plus a 10 pixel gap into the viewport. For
                // example, bottom 450 and viewport 300 give 160; a field that already fits gives
                // 0.
                double extra = moveRect.Bottom + 10 - viewPortHeight;
                if (extra < 0)
                {
                    extra = 0;
                }
                // Only the vertical offset changes, with animation disabled; the horizontal offset
                // and zoom are left as they are.
                ManageEmailScrollViewer.ChangeView(null, extra, null, true);
                _checkResize = false;
            }
        }

    }

    /// <summary>
    /// Holds the account and options given by the control and builds the grouped email sources from
    /// them. It runs the checks, value updates, validation and saving for those sources, and
    /// reports the outcome through an Action&lt;bool&gt; callback.
    /// </summary>
    public class VMManageEmailAddresses
    {
        MAccount _account;
        /// <summary>
        /// Changed groups picked by Save; DoSave reads it later, possibly from the notes popup's
        /// Submitted handler.
        /// </summary>
        List<GroupEmailSource> _toSave;
        string _attendeeId;
        HashSet<string> _consentEmails;
        bool _loadFullAccount;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMManageEmailAddresses(MAccount account, string AttendeeId, HashSet<string> consentEmails, bool loadFullAccount)
        {
            _account = account;
            _attendeeId = AttendeeId;
            _consentEmails = consentEmails;
            _loadFullAccount = loadFullAccount;
        }

        public string SaveButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON,
                "Save");
            }
        }

        public string CancelButtonLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON,
                "Cancel");
            }
        }

        public string ManageEmailAddressTitle
        {
            get
            {
                return ApprovedEmailUtils.ManageEmailAddressesText;
            }
        }

        /// <summary>
        /// Uses |= so every group is visited; true if any field in any group differs from its
        /// loaded value.
        /// </summary>
        public bool IsChanged(List<GroupEmailSource> dataList)
        {
            if (dataList == null || dataList.Count == 0) return false;

            bool anyChange = false;
            foreach (var data in dataList)
            {
                anyChange |= IsChanged(data);
            }
            return anyChange;
        }

        /// <summary>
        /// An empty or null list counts as not valid.
        /// </summary>
        public bool CheckRequirements(List<GroupEmailSource> dataList)
        {
            if (dataList == null || dataList.Count == 0) return false;
            bool isValid = true;
            foreach (var data in dataList)
            {
                // The non-short-circuit &= keeps checking after a failure, so every field's
                // warning is refreshed in one pass.
                isValid &= CheckRequirements(data);
            }
            return isValid;
        }

        /// <summary>
        /// The callback gets true when nothing changed or the save ran, and false on validation
        /// failure or a cancelled notes popup.
        /// </summary>
        public void Save(List<GroupEmailSource> dataList, Action<bool> afterSaved)
        {
            // no data changed
            if (dataList == null || dataList.Count == 0) { CallActionAfterSaved(afterSaved, true); return; }
            _toSave = dataList.Where(x => IsChanged(x)).ToList();
            // no data changed
            if (_toSave.Count == 0) { CallActionAfterSaved(afterSaved, true); return; }


            List<Tuple<VMBase, string>> DCRVMs = new List<Tuple<VMBase, string>>();
            bool VMvalidate = true;
            foreach (var data in _toSave)
            {
                // Values are pushed into the view model before Validate, so validation sees the
                // user's edits.
                UpdateEmailData(data);
                VMvalidate &= data.VMObj.Validate(false, true);
                Tuple<VMBase, string> dcrVM = GetVMbaseDCR(data);
                if (dcrVM != null) DCRVMs.Add(dcrVM);
            }

            //VM validate failed, showing error
            if (!VMvalidate)
            {
                // Copies each view model's field error onto the matching email entry, so the error
                // shows next to that field.
                foreach (var data in _toSave)
                {
                    foreach (var emailSource in data.ManagedEmailSources)
                    {
                        if (data.VMObj.HasFieldError(emailSource.AssociatedField.Name))
                        {
                            emailSource.Warning = data.VMObj.GetFieldErrorMessage(emailSource.AssociatedField.Name);
                        }
                    }
                }
                // Values already written by UpdateEmailData stay on the view models and records;
                // nothing is saved.
                CallActionAfterSaved(afterSaved, false);
                return;
            }

            // no validation issue, clear all warning msg;

            foreach (var data in _toSave)
            {
                foreach (var emailSource in data.ManagedEmailSources)
                {
                     emailSource.Warning = string.Empty;
                }
            }

            // if we have DCR Fields, show DCR Notes popup.
            if (DCRVMs.Count > 0)
            {
                // Saving is deferred until the user submits notes in the popup.
                DCRNotesPopup(DCRVMs, afterSaved);
            }
            else
            {
                DoSave(afterSaved);
            }
        }

        private void CallActionAfterSaved(Action<bool> afterSaved, bool result)
        {
            if (afterSaved != null)
            {
                afterSaved(result);
            }
        }

        /// <summary>
        /// Saves every changed group's view model, then reports success.
        /// </summary>
        private void DoSave(Action<bool> afterSaved)
        {
            // do save.
            foreach (var data in _toSave)
            {
                data.VMObj.DoSave(false);
            }
            CallActionAfterSaved(afterSaved, true);
        }

        /// <summary>
        /// Pops up a window containing ManageEmailDCRNote, allowing users to add DCR notes.
        /// </summary>
        private void DCRNotesPopup(List<Tuple<VMBase, string>> cynotec, Action<bool> afterSaved)
        {
            // Keeps only entries whose view model exposes DCR submit notes, pairing each with its
            // display label. With none left, the save proceeds at once.
            var DCRNotes = new List<Tuple<VMDCRNotes, string>>();
            foreach (Tuple<VMBase, string> vm in cynotec)
            {
                if (vm.Item1 != null)
                {
                    IVMBaseDCR dcrVM = vm.Item1 as IVMBaseDCR;
                    if (dcrVM != null && dcrVM.DCRSubmitNotes != null)
                    {
                        DCRNotes.Add(new Tuple<VMDCRNotes, string>(dcrVM.DCRSubmitNotes, vm.Item2));
                    }
                }
            }
            if (DCRNotes.Count == 0)
            {
                DoSave(afterSaved);
                return;
            }
            
            // The notes control and popup fill the whole window. With light dismiss off, the popup
            // closes only through Submitted or Cancelled.
            ManageEmailDCRNote emailDCRNote = new ManageEmailDCRNote(DCRNotes)
            {
                Height = App.Window.Bounds.Height,
                Width = App.Window.Bounds.Width
            };

            Popup popup = new Popup()
            {
                XamlRoot = App.XamlRoot,
                IsLightDismissEnabled = false,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalOffset = 0,
                HorizontalOffset = 0
            };
            popup.Child = emailDCRNote;

            // hooking up ManageEmailDCRNote events
            emailDCRNote.Submitted += (object btn, EventArgs arg) => { popup.IsOpen = false; DoSave(afterSaved); };
            // Cancelling closes the notes popup and reports false, so the email editor stays open.
            emailDCRNote.Cancelled += (object btn, EventArgs arg) => { popup.IsOpen = false; CallActionAfterSaved(afterSaved, false); };
            popup.IsOpen = true;
        }

        /// <summary>
        /// Only fields whose data changed are written; the rest of the record is left untouched.
        /// </summary>
        private void UpdateEmailData(GroupEmailSource data)
        {
            if (!IsChanged(data)) return;
            foreach (var emailSource in data.ManagedEmailSources)
            {
                if (!emailSource.IsEmailDataChanged) continue;
                // add field to select set to bypass ViewModel
                data.VMObj.DataSvc.SelectFields.Add(emailSource.AssociatedField.Name);
                // The value is written to both the view model and the underlying record, and the
                // view model field is flagged changed so its save includes it.
                data.VMObj.SetValue(emailSource.AssociatedField.Name, emailSource.EmailData);
                emailSource.SObj.SetValue(emailSource.AssociatedField.Name, emailSource.EmailData);
                if (data.VMObj.VMFields.ContainsKey(emailSource.AssociatedField.Name))
                {
                    data.VMObj.VMFields[emailSource.AssociatedField.Name].IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Returns the view model with a label made of the source title and the object's describe
        /// label. For example, "Primary" and "Address" give "Primary (Address)". It returns null
        /// when no field is under DCR or the view model has no DCR notes.
        /// </summary>
        private Tuple<VMBase, string> GetVMbaseDCR(GroupEmailSource data)
        {
            if (data.ManagedEmailSources.Any(x => x.IsDCR))
            {
                IVMBaseDCR DCRvm = data.VMObj as IVMBaseDCR;
                if (DCRvm != null && DCRvm.DCRSubmitNotes != null)
                {
                    string label = string.Empty;
                    DescribeObjectResult dObj = _metadataProvider.GetDescribeObjectResult(data.EmailSObject.SObjName);
                    if (dObj != null) label = string.Format(" ({0})", dObj.Label);
                    return new Tuple<VMBase, string>(data.VMObj, data.SourceTitle + label);
                }
            }
            return null;
        }

        /// <summary>
        /// Clears each warning first, so fixed fields lose old messages.
        /// </summary>
        private bool CheckRequirements(GroupEmailSource source)
        {
            bool isValid = true;
            foreach (var SourceEX in source.ManagedEmailSources)
            {
                SourceEX.Warning = string.Empty;
                // Blank optional fields are skipped. A blank required field gets the required
                // message, and a non-blank value failing the email check gets the invalid email
                // message.
                if (SourceEX.IsRequired || !string.IsNullOrWhiteSpace(SourceEX.EmailData))
                {
                    if (SourceEX.IsRequired && string.IsNullOrWhiteSpace(SourceEX.EmailData))
                    {
                        SourceEX.Warning = MessageManager.getMessageCatalog(
                            MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                        isValid = false;
                        continue;
                    }
                    else if (!StringUtils.IsValidEmail(SourceEX.EmailData))
                    {
                        SourceEX.Warning = MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_TABLET_INVALID_EMAIL, MessageCatalogConstants.MSG_CAT_TABLET, "Invalid Email address.");
                        isValid = false;
                        continue;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// A group counts as changed if any of its fields does.
        /// </summary>
        private bool IsChanged(GroupEmailSource source)
        {
            return source.ManagedEmailSources.Any(x => x.IsEmailDataChanged);
        }

        public AccountEmailInfo Info
        {
            get;
            set;
        }

        /// <summary>
        /// Returns an empty list when there is no account. Otherwise one group is returned per
        /// source record that has at least one email field on the layout.
        /// </summary>
        public List<GroupEmailSource> PopulateEmailItemsSource()
        {
            List<GroupEmailSource> result = new List<GroupEmailSource>();
            if (_account == null) return result;
            List<ManageableEmailSourceEx> exList = new List<ManageableEmailSourceEx>();
            Dictionary<string, VMBase> vmList = new Dictionary<string, VMBase>();

            Info = new AccountEmailInfo(_account, _loadFullAccount, _attendeeId);
            // Distinct on the anonymous id, object name and record type tuple yields one view
            // model per record, created with full fields and post-initialized.
            foreach (var modelIdentifier in Info.GetManageableEmailSources().Select(x => new
            {
                Id = x.SObj.id,
                SObjName = x.SObj.SObjName,
                RecordTypeId = x.SObj.object_type__v
            }).Distinct())
            {

                VMBase vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                    modelIdentifier.Id, modelIdentifier.SObjName, modelIdentifier.RecordTypeId, eObjectState.READ_WITH_FULL_FIELDS);
                vm.PostInitInstance();
                vmList.Add(modelIdentifier.Id, vm);
            }

            foreach (var source in Info.GetManageableEmailSources())
            {
                if (vmList.ContainsKey(source.SObj.id))
                {
                    // A field is consent-locked when the consent set holds the key
                    // "recordId.fieldName".
                    ManageableEmailSourceEx SourceEx = new ManageableEmailSourceEx(source, vmList[source.SObj.id],
                        _consentEmails != null && _consentEmails.Contains(source.SObj.id + "." + source.AssociatedField.Name));
                    // Fields without page layout info are dropped and never shown or saved.
                    if (SourceEx.IsOnLayout) exList.Add(SourceEx);
                }
            }

            // Grouping by record id ties every entry in a group to the same view model, which
            // GroupEmailSource relies on.
            foreach (var group in exList.GroupBy(x => x.SObj.id))
            {
                List<ManageableEmailSourceEx> sourceList = group.ToList();
                if (sourceList.Count > 0) result.Add(new GroupEmailSource(sourceList));
            }
            return result;
        }
    }

    /// <summary>
    /// One record's email fields; title, record and view model all come from the first entry.
    /// </summary>
    public class GroupEmailSource
    {
        public GroupEmailSource(List<ManageableEmailSourceEx> src)
        {
            if (src == null || src.Count == 0)
            {
                ManagedEmailSources = new List<ManageableEmailSourceEx>();
                return;
            }

            ManagedEmailSources = src;
            // The first entry's view model is the reference; if any entry has a different one, the
            // group is emptied, so it shows nothing and saves nothing.
            VMBase debugPurpose = src[0].VMObj;
            // should not happen, but just in case.
            if (src.Any(x => x.VMObj != debugPurpose))
                ManagedEmailSources = new List<ManageableEmailSourceEx>();
        }

        public List<ManageableEmailSourceEx> ManagedEmailSources { get; private set; }

        /// <summary>
        /// An empty group gives an empty title, a null record and a null view model.
        /// </summary>
        public string SourceTitle
        {
            get
            {
                if (ManagedEmailSources == null || ManagedEmailSources.Count == 0)
                    return string.Empty;
                return ManagedEmailSources[0].SourceTitle;
            }
        }

        public SObject EmailSObject
        {
            get
            {
                if (ManagedEmailSources == null || ManagedEmailSources.Count == 0)
                    return null;
                return ManagedEmailSources[0].SObj;
            }
        }

        public VMBase VMObj
        {
            get
            {
                if (ManagedEmailSources == null || ManagedEmailSources.Count == 0)
                    return null;
                return ManagedEmailSources[0].VMObj;
            }
        }
    }

    /// <summary>
    /// Adds layout, DCR, consent, warning and length data from the view model's page field to one
    /// manageable email field.
    /// </summary>
    public class ManageableEmailSourceEx : ManageableEmailSource
    {
        DescribeFieldConfig _ctrl;
        VMBase _vmObj;
        TortenexPageField _pageField;
        bool _isConsentCapture;

        public ManageableEmailSourceEx(ManageableEmailSource source, VMBase vmObj, bool IsConsentCapture)
            : base(source.SObj, source.AssociatedField, source.EmailData, source.Parent)
        {
            Warning = string.Empty;
            IsDCR = false;
            _vmObj = vmObj;
            _isConsentCapture = IsConsentCapture;
            // With no page field found, the entry is off the layout, not required, not read-only
            // and has no length limit.
            _pageField = ApprovedEmailUtils.GetPageFieldInfoWithDCR(_vmObj, AssociatedField);
            if (_pageField != null && _vmObj != null)
            {
                _vmObj.AddVMFields(new List<VMField> { _pageField.VMField });
                _ctrl = _pageField.VMField.DescribeControl;
                // A DCR field starts from the original email value as its before-change value, so
                // the request compares against what was loaded.
                if (_pageField.VMField.DCRFieldTypeDefn != null)
                {
                    IsDCR = true;
                    _pageField.VMField.BeforeChangeValue = source.OriginalEmailData;
                }
            }
        }

        /// <summary>
        /// Consent capture blocks editing even when the field is otherwise updateable.
        /// </summary>
        public override bool IsUpdateable
        {
            get
            {
                // can't update when consent capture
                if (_isConsentCapture) return false;
                return base.IsUpdateable && !IsReadOnly;
            }
        }

        public bool IsOnLayout
        {
            get
            {
                return _pageField != null;
            }
        }

        public bool IsConsentLocked
        {
            get
            {
                return _isConsentCapture;
            }
        }

        public bool IsRequired
        {
            get
            {
                if (_pageField == null) return false;
                return _pageField.VMField.IsRequired;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                if (_pageField == null) return false;
                return _pageField.VMField.ReadOnly;
            }
        }

        public string AssociatedFieldLabel
        {
            get
            {
                if (_ctrl == null) return AssociatedField.Label;
                return _ctrl.Label;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, so the bound warning text updates in
        /// place.
        /// </summary>
        string _warning;
        public string Warning
        {
            get
            {
                return _warning;
            }
            set
            {
                if (_warning != value)
                {
                    _warning = value;
                    RaisePropertyChanged("Warning");
                }
            }
        }

        /// <summary>
        /// A positive maximum length turns on the counter. With no page field, MaxLength is
        /// int.MaxValue and no counter shows.
        /// </summary>
        public bool ShowCounter
        {
            get
            {
                if (_pageField == null) return false;
                return _pageField.VMField.DescribeControl.DescribeField.DefnField.MaxLength > 0;
            }
        }

        public int MaxLength
        {
            get
            {
                if (_pageField == null) return int.MaxValue;
                return _pageField.VMField.DescribeControl.DescribeField.DefnField.MaxLength;
            }
        }

        /// <summary>
        /// Built on first read and cached; it stays null for non-DCR fields or when the view model
        /// does not implement IVMBaseDCR.
        /// </summary>
        DCRInfo _dcrInfo;
        public DCRInfo DCRInfo
        {
            get
            {
                if (!IsDCR || _vmObj == null) return null;
                if (_dcrInfo == null)
                {
                    IVMBaseDCR vmBaseDCR = _vmObj as IVMBaseDCR;
                    if (vmBaseDCR != null)
                    {
                        _dcrInfo = new DCRInfo(vmBaseDCR.HasPendingDRC(AssociatedField.Name), _pageField.VMField.GetDCRFieldType(), false);
                        // workaround for automatically generate profile email address issue.
                        if (_dcrInfo == null && vmBaseDCR.HasPendingDRC(AssociatedField.Name))
                        {
                            _dcrInfo = new DCRInfo(vmBaseDCR.HasPendingDRC(AssociatedField.Name), _pageField.VMField.GetDCRFieldType(), true);
                        }
                    }
                }
                return _dcrInfo;
            }
        }

        /// <summary>
        /// The consent message takes precedence over the field's help text; blank help text yields
        /// null.
        /// </summary>
        public string HelpText
        {
            get
            {
                if (_isConsentCapture)
                    return MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CONSENTCAPTURE_EDIT_CHANNEL_SOURCE_RESTRICTED,
                    MessageCatalogConstants.MSG_CAT_CONSENTCAPTURE,
                    "Consent is being captured for this email address, to update it please navigate to the previous page.");
                if (_pageField == null) return null;
                if (string.IsNullOrWhiteSpace(_pageField.VMField.DescribeControl.DescribeField.HelpText)) return null;
                return _pageField.VMField.DescribeControl.DescribeField.HelpText;
            }
        }

        public bool IsDCR { get; private set; }

        public VMBase VMObj { get { return _vmObj; } }
    }
}
