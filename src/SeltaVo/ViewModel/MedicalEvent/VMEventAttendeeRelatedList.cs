/*
 * Related-list view model for event attendees that adds two row commands and can swap in a custom
 * list layout. Commandsign__v builds an edit-state VMEventAttendee for the selected row and opens
 * a signature popup bound to a VMEventAttendeeSignIn. CommandClear clears the row's signature,
 * saves the signature fields, triggers auto-send and reloads the current screen.
 * PrepareDescribeRelatedListControl keeps the base layout config and asks
 * AttendeeRelatedListFieldsProvider for a custom one. It records which config it chose in
 * IsCustomDescRelatedListCtrl, so GetCustomDescRelatedListCtrl later returns the same config.
 */
using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.ConnectedMode;
using SeltaVo.Metadata.Views;
using SeltaVo.Sync.AutoSyncMerge;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Controls;
using SeltaVo.Sync;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Metadata.AppObject.ConnectedMode;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.MedicalEvent
{
    internal class VMEventAttendeeRelatedList : VMRelatedList
    {
        /// <summary>
        /// Base config from the latest PrepareDescribeRelatedListControl call, returned whenever no
        /// custom config is active.
        /// </summary>
        private DescribeRelatedListConfig _original = null;
        private DescribeRelatedListConfig _custom = null;
        /// <summary>
        /// Created lazily from the first config it sees and reused afterwards.
        /// </summary>
        private AttendeeRelatedListFieldsProvider _provider = null;

        public VMEventAttendeeRelatedList()
        {
            
        }

        public RelayCommand<SObject> Commandsign__v
        {
            get
            {
                // Each read of this property creates a new command instance.
                return new RelayCommand<SObject>((selected) =>
                {
                    
                    VMEventAttendee vmEventAttendee = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.id, selected.SObjName, selected.object_type__v, eObjectState.EDIT, null) as VMEventAttendee;
                    // Called explicitly because the sign-in view model reads the attendee model in
                    // its constructor.
                    vmEventAttendee.PostInitInstance();

                    VMEventAttendeeSignIn signDataCtx = new VMEventAttendeeSignIn(vmEventAttendee);
                    Popup popup = new Popup
                    {
                        XamlRoot = App.XamlRoot,
                        VerticalOffset = 0,
                        HorizontalOffset = 0,
                        IsLightDismissEnabled = false
                    };
                    popup.Child = EventAttendeeSignIn.GetSignatureControl(popup, signDataCtx);
                    popup.IsOpen = true;
                });
            }
        }

        public RelayCommand<SObject> CommandClear
        {
            get
            {
                return new RelayCommand<SObject>((selected) =>
                {
                    MEventAttendee ea = selected as MEventAttendee;

                    ea.ClearSignature();
                    IAutoSyncMergeManager autoSyncMergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
                    autoSyncMergeManager.SetMergeStatus(false);

                    IDataService svc = DataServiceFactory.GetInstance();
                    // A fresh data service, separate from any view model's, limited to the three
                    // signature-related fields.
                    svc.ObjectName = "event_attendee__v";
                    svc.SelectFields = new HashSet<string>() { "signature__v", "signature_datetime__v", "event_attendee_status__v" };
                    svc.Save(ea);

                    RealTimeSyncUtils.TriggerAutoSend();

                    INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                    navigationService.NavigateToCurrent();
                });
            }
        }

        private bool IsDisconnectedEMAttendeeMode => false;

        #region metadata config related
        public bool IsCustomDescRelatedListCtrl { get; set; }
        public DescribeRelatedListConfig GetCustomDescRelatedListCtrl()
        {
            return IsCustomDescRelatedListCtrl ? _custom : _original;
        }

        private AttendeeRelatedListFieldsProvider GetDescFieldCtrlFromProvider(
            DescribeRelatedListConfig desc)
        {
            // The provider is built once from the first config passed in. Later calls return that
            // instance and ignore desc.
            return _provider ?? (_provider = new AttendeeRelatedListFieldsProvider(desc));
        }

        public override DescribeRelatedListConfig PrepareDescribeRelatedListControl(string relatedObjName)
        {
            var desc = base.PrepareDescribeRelatedListControl(relatedObjName);
            // Stored before the custom check, so the fallback paths always have the base config.
            _original = desc;

            if (GetDescFieldCtrlFromProvider(_original).IsCustom())
            {
                _custom = _provider.GetDescribeRelatedListControl(_original);

                // If the provider reports custom but yields no config, the base config is returned
                // and the flag is cleared.
                if (_custom != null)
                {
                    IsCustomDescRelatedListCtrl = true;
                    return _custom;
                }
               
            }
            IsCustomDescRelatedListCtrl = false;
            return _original;
        }
        #endregion
    }
}
