/*
 * Defines alerts for the email page and the actions that can resolve them. An EmailPageAlert holds
 * an account id, a message, a level and a type, and may hold an IEmaiPageAlertResolveAction;
 * IsActionToSolveValid tells the view whether to offer that action. Each resolver exposes Wording
 * and IsValid and does its work in Resolve. Depending on the resolver, Resolve invokes a callback,
 * opens a popup, navigates to a page, opens consent capture, or opens the opt-in signature page
 * after a permission check.
 */
using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View;

namespace SeltaVo.View.Controls.Email
{
    /// <summary>
    /// None is the value used when a constructor is given no alert type.
    /// </summary>
    public enum EmailAlertType
    {
        None,
        IncorrectEmailLaunch,
        NoEmailAddress,
        MutliEmailAddress,
        HTMLBlocked,
        BlockedEmailSend,
        OptInSignatureRequired,
        OptInSignatureInvite,
        ConsentCaptureRequired,
        MemberEmailBlocked,
        AccountProductRestriction,
        AccountSegmentRestriction
    };

    /// <summary>
    /// View Level alert
    /// </summary>
    public class EmailPageAlert
    {   
        public EmailPageAlert(string alertAccountId, string message, EmailAlertLevel level, EmailAlertType emailAlertType = EmailAlertType.None)
        {
            // A null message becomes an empty string, so AlertMessage is never null.
            this.AlertMessage = message ?? string.Empty;
            this.AlertAcctId = alertAccountId;
            this.Level = level;
            this.ActionToSolve = null;
            this.EmailAlertType = emailAlertType;
        }

        public EmailPageAlert(string alertAccountId, string message, EmailAlertLevel level, IEmaiPageAlertResolveAction action, EmailAlertType emailAlertType = EmailAlertType.None) :
              this(alertAccountId, message, level, emailAlertType)
        {
            // The chained constructor runs first and sets ActionToSolve to null; this body then
            // stores the given action.
            this.ActionToSolve = action;
        }

        public String WhereFromId { get; set; }

        public EmailAlertLevel Level { get; private set; }

        public string AlertAcctId { get; private set; }

        public string AlertMessage { get; private set; }

        /// <summary>
        /// True only when an action exists and that action reports itself valid.
        /// </summary>
        public bool IsActionToSolveValid { get { return this.ActionToSolve != null && this.ActionToSolve.IsValid; } }

        public IEmaiPageAlertResolveAction ActionToSolve { get; private set; }

        public EmailAlertType EmailAlertType { get; }


        /// <summary>
        /// Two alerts are equal when their level, account id, message and WhereFromId all match.
        /// EmailAlertType and ActionToSolve are not compared. For any other kind of object, the
        /// base comparison is used.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // Check for null values and compare run-time types.
            if (!(obj is EmailPageAlert a))
                return base.Equals(obj);
            else
                return (a.Level == this.Level)
                    && (a.AlertAcctId == this.AlertAcctId)
                    && (a.AlertMessage == this.AlertMessage)
                    && (a.WhereFromId == this.WhereFromId);
        }
    }

     public class EmaiPageAlertResolve : IEmaiPageAlertResolveAction
    {
        Action _action;
        string _wording;
        bool _isValid;


        public EmaiPageAlertResolve(Action action, string wording)
        { 
            this._wording = wording ?? string.Empty;
            this._action = action;
            // Valid only when there is a callback and the wording is not empty; otherwise Resolve
            // does nothing. For example, a null wording becomes an empty string and leaves the
            // resolver invalid.
            this._isValid = action != null && !string.IsNullOrEmpty(this._wording);
        }

        public void Resolve()
        {
            if(_isValid)
            {
                _action();
            }
        }

        public bool IsValid
        {
            get
            {
                return this._isValid;
            }
        }

        public string Wording
        {
            get
            {
                return this._wording;
            }
        }
    }

    public class EmaiPageAlertResolveWithPopup : IEmaiPageAlertResolveAction
    {
        string _wording;
        Popup _popupAction;

        /// <summary>
        /// Called through DoAction when the popup closes, but only if the constructor hooked it up.
        /// </summary>
        ActionWithParameters _closepopupAction;
        
        bool _isSafeToQueue;

        public EmaiPageAlertResolveWithPopup(string wording, Popup popupAction, ActionWithParameters closepopupAction, bool IsSafeToQueue = true )
        {
            this._popupAction = popupAction;
            this._wording = wording ?? string.Empty;
            this._closepopupAction = closepopupAction;
            this._isSafeToQueue = IsSafeToQueue;

            // The close callback is attached only when both the popup and the callback are
            // supplied.
            if (closepopupAction != null && this._popupAction != null)
            {
                this._popupAction.Closed += this.PopupClosed;
            }
        }

        public void Resolve()
        {
            // Resolve only opens the popup. Any work after the user finishes with it happens in
            // PopupClosed.
            if (IsValid)
            {
                _popupAction.IsOpen = true;
            }
        }

        public bool IsValid
        {
            get
            {
                return this._popupAction != null;
            }
        }

        public string Wording
        {
            get
            {
                return this._wording;
            }
        }

        private void PopupClosed(object sender, object e)
        {
            // The handler unsubscribes itself before running the callback, so the callback runs
            // only for the first close.
            this._popupAction.Closed -= this.PopupClosed;
            this._closepopupAction.DoAction();
        }
    }

    public class EmaiPageAlertNavigationResolve : IEmaiPageAlertResolveAction
    {
        string _wording;
        string _pageName;
        object _navParam;

        bool _isValid;

        public EmaiPageAlertNavigationResolve(string pageName, object parameter, string wording)
        {
            this._wording = wording ?? string.Empty;
            this._pageName = pageName;
            this._navParam = parameter;

            // A page name and wording are both required. A null navigation parameter is allowed
            // and is passed on as it is.
            this._isValid = !String.IsNullOrEmpty(this._pageName) && !String.IsNullOrEmpty(this._wording);
        }

        public void Resolve()
        {
            if (_isValid)
            {
                // Navigate to the page with the parameter
                CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(_pageName, _navParam);
            }
        }

        public bool IsValid
        {
            get
            {
                return this._isValid;
            }
        }

        public string Wording
        {
            get
            {
                return this._wording;
            }
        }
    }

    public class EmailPageAlertConsentCapture : IEmaiPageAlertResolveAction
    {
        string _wording;
        string _accountId;

        ActionWithParameters _closepopupAction;

        bool _isSafeToQueue;
        public EmailPageAlertConsentCapture( string Wording,string AccountId, ActionWithParameters closepopupAction, bool IsSafeToQueue = true)
        {
            this._wording = Wording ?? string.Empty;
            this._accountId = AccountId;
            this._isSafeToQueue = IsSafeToQueue;
            this._closepopupAction = closepopupAction;
        }

        public bool IsValid 
        {
            get
            {
                // Validity depends only on having an account id; the wording may be empty.
                return !String.IsNullOrEmpty(_accountId);
            }
        
        }
        public string Wording
        {
            get
            {
                return this._wording;
            }
        }

        public void Resolve()
        {
            // Passes the account id and the queue flag to ApprovedEmailUtils.ToConsentCapturePage.
            ApprovedEmailUtils.ToConsentCapturePage(_accountId, this._isSafeToQueue);
        }
    }

    public class EmailPageOptInSignature : IEmaiPageAlertResolveAction
    {
        string _wording;
        MAccount _account;
        ActionWithParameters _closeAction;
        public EmailPageOptInSignature(string Wording, MAccount account, bool IsSafeToQueue = true, ActionWithParameters closeAction = null)
        {
            this._wording = Wording ?? string.Empty;
            this._account = account;
            this._closeAction = closeAction;
        }

        public bool IsValid
        {
            // Valid whenever an account was supplied.
            get { return this._account != null; }
        }
        public string Wording
        {
            get
            {
                return this._wording;
            }
        }
        public void Resolve()
        {
            // If CheckFLSForEmailOptinSignature fails, an insufficient-privileges dialog is shown,
            // using catalog text with built-in defaults, and no navigation happens.
            if(!ApprovedEmailUtils.CheckFLSForEmailOptinSignature())
            {
                string alertTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_INSUFFICIENT_PRIVILEGES_TITLE,
                MessageCatalogConstants.MSG_CAT_COMMON, "Insufficient Privileges");
                string alertMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_INSUFFICIENT_PRIVILEGES,
                MessageCatalogConstants.MSG_CAT_COMMON,
                "Insufficient Privileges: You do not have the level of access necessary to perform the operation you requested. Please contact the owner of the record or your administrator if access is necessary.");
            
                TortenexMessageOK insufficientPrivilegeDialog = new TortenexMessageOK(alertTitle, alertMessage);
                insufficientPrivilegeDialog.Show();
                return;
            }
            // The close action from the constructor goes into the view model. The view built here
            // is passed as the navigation parameter for EmailOptinSignaturePage.
            var vm = new SeltaVo.ViewModel.Email.VMOptInSignature(this._account, false, null, true, this._closeAction);
            OptInSignature view = new OptInSignature(vm, null);
            IServiceLocator serviceLocator;
            serviceLocator = CommonServiceLocator.ServiceLocator.Current;
            INavigationService navigationService = serviceLocator.GetInstance<INavigationService>();
            navigationService.Navigate("EmailOptinSignaturePage", view);
        }

       

    }
}
