/*
 * Wraps one cycle plan target for display and takes its related account and child account from the
 * model's reference dictionary at construction. It also holds the target's channel and product
 * list, a selection flag that tells the owning targets collection to update whenever it changes,
 * and a command that opens an account or child account screen for a tapped id. Which screen opens
 * depends on the collection's child account support flag and on the model's IsChildAccount value.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model.MCCP;
using SeltaVo.Metadata;

namespace SeltaVo.ViewModel.MCCP
{
    public class VMMCCPTarget : TortenexObservableObject
    {
        /// <summary>
        /// Leaves the model, accounts and navigation service unset; only the product list starts
        /// non-null.
        /// </summary>
        public VMMCCPTarget()
        {
        }

        public VMMCCPTarget(MMCCyclePlanTarget model)
        {
            // The navigation service is resolved once here and reused by every later name click.
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            Model = model;
            if (model != null && model.References != null && model.References.Count > 0)
            {
                // A missing key leaves the property null, and the as cast also gives null when the
                // stored object is of another type.
                if (model.References.ContainsKey("target__vr"))
                {
                    Account = model.References["target__vr"] as MAccount;
                }
                if (model.References.ContainsKey("child_account__vr"))
                {
                    ChildAccount = model.References["child_account__vr"] as MChildAccount;
                }
            }
        }

        private readonly INavigationService _navigationService;
        MMCCyclePlanTarget _model;
        public MMCCyclePlanTarget Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        MAccount _account;
        public MAccount Account
        {
            get { return _account; }
            set
            {
                _account = value;
                RaisePropertyChanged(nameof(Account));
            }
        }

        MChildAccount _childAccount;
        public MChildAccount ChildAccount
        {
            get { return _childAccount; }
            set
            {
                _childAccount = value;
                RaisePropertyChanged(nameof(ChildAccount));
            }
        }

        MMCCyclePlanChannel _mccpChannel;
        public MMCCyclePlanChannel MCCPChannel
        {
            get { return _mccpChannel; }
            set
            {
                _mccpChannel = value;
                RaisePropertyChanged(nameof(MCCPChannel));
            }
        }

        /// <summary>
        /// Starts empty so callers can add products without a null check; adding to the list raises
        /// no change notification, and only replacing the whole list does.
        /// </summary>
        List<MMCCyclePlanProduct> _mccpProducts = new List<MMCCyclePlanProduct>();
        public List<MMCCyclePlanProduct> MCCPProducts
        {
            get { return _mccpProducts; }
            set
            {
                _mccpProducts = value;
                RaisePropertyChanged(nameof(MCCPProducts));
            }
        }

        RelayCommand<string> _nameClickedCommand;
        public RelayCommand<string> NameClickedCommand
        {
            get
            {
                _nameClickedCommand ??= new RelayCommand<string>(OnNameClicked);
                return _nameClickedCommand;
            }
        }
        /// <summary>
        /// A null or empty id does nothing. Without child account support, the id always opens the
        /// account screen. Otherwise the model decides: with IsChildAccount true, an id of "A1"
        /// builds a child account view model for "A1" and navigates to it. With no model, nothing
        /// happens.
        /// </summary>
        private void OnNameClicked(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                if(!VMMCCPTargets.IsChildAccountSupported)
                {
                    IViewModelBuilder vmBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                    object vm = vmBuilder.CreateInstance(id, "account__v", null, default(eObjectState), null);
                    _navigationService.Navigate("account__v", vm);
                    return;
                }
                if (Model != null)
                {
                    if (Model.IsChildAccount == false)
                    {
                        IViewModelBuilder vmBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                        object vm = vmBuilder.CreateInstance(id, "account__v", null, default(eObjectState), null);
                        _navigationService.Navigate("account__v", vm);
                    }
                    else
                    {
                        IViewModelBuilder vmBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                        object vm = vmBuilder.CreateInstance(id, "child_account__v", null, default(eObjectState), null);
                        _navigationService.Navigate("child_account__v", vm);
                    }
                }
            }
        }
        
        private bool _isSelected = false;
        public bool IsSelected
        {
            get
            { 
                return _isSelected; 
            }
            set
            { 
                // SetProperty returns true only when the value actually changes, so assigning the
                // same value does not notify the collection, and a null owner skips the update.
                if (SetProperty(ref _isSelected, value))
                {
                    VMMCCPTargets?.UpdateTargetsSelected();
                }
            }
        }

        /// <summary>
        /// The owning collection, assigned after construction; it is used for selection updates and
        /// the child account support check.
        /// </summary>
        public VMMCCPTargets VMMCCPTargets { get; set; }
    }
}
