/*
 * Base view model for an overlay drawn over a browser element, with open, showing and
 * secondary-overlay flags that raise change notification explicitly. OpenOverlay stores the uri,
 * starts the virtual initAsync, hides the browser and calls show, which publishes
 * OverlayOpenedEvent and sets IsOverlayOpen. Close reverses this by clearing the flag and making
 * the browser visible again. In the base, IsOverlayEnabled is false, GetBrowserPid returns 0 and
 * _browser is never set, so subclasses supply the browser and content.
 */
using System.Diagnostics.CodeAnalysis;
using ClmPlayer.Metadata;
using ClmPlayer.Utils;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using Microsoft.UI.Xaml;

namespace ClmPlayer.ViewModel
{
    public class VmOverlay : VMBase, IVmOverlay
    {
        /// <summary>
        /// Overlay kinds a subclass can use.
        /// </summary>
        public enum OverlayType
        {
            pdfJs,
            html
        };

        #region Fields
        protected FrameworkElement _browser;
        private bool _isOverlayOpen;
        private FrameworkElement _overlayContent;
        private FrameworkElement _secondaryOverlay;
        private bool _isShowingSecondaryOverlay;
        protected string _uri;
        /// <summary>
        /// Starts true, unlike the other flags, which start false.
        /// </summary>
        private bool _isShowingOverlay = true;
        
        #endregion Fields

        #region Constructors
        
        public VmOverlay()
        {
        }

        #endregion Constructors


        #region Property

        [SuppressMessage("ReSharper", "ConvertToAutoProperty", Justification = "Needed to force observable notification")]
        public RelayCommand CloseCmd
        {
            // Each read returns a new RelayCommand wrapping OnCloseCmd.
            get { return new RelayCommand(OnCloseCmd); }
        }

        public string CloseLabel
        {
            get
            {
                return MessageManager.GetMessageWithDefault(ConstantsClm.MSG_CLOSE, "Close");
            }
        }

        public virtual bool IsOverlayEnabled
        {
            get { return false; }
        }

        [SuppressMessage("ReSharper", "ConvertToAutoProperty", Justification = "Needed to force observable notification")]
        public bool IsOverlayOpen
        {
            get { return _isOverlayOpen; }

            set
            {
                _isOverlayOpen = value;
                OnPropertyChanged("IsOverlayOpen");
            }
        }

        [SuppressMessage("ReSharper", "ConvertToAutoProperty", Justification = "Needed to force observable notification")]
        public bool IsShowingOverlay
        {
            get { return _isShowingOverlay; }

            set
            {
                _isShowingOverlay = value;
                OnPropertyChanged("IsShowingOverlay");
            }
        }

        public bool IsShowingSecondaryOverlay
        {
            get
            {
                return _isShowingSecondaryOverlay;
            }
            set
            {
                _isShowingSecondaryOverlay = value;
                OnPropertyChanged("IsShowingSecondaryOverlay");
            }
        }

        [SuppressMessage("ReSharper", "ConvertToAutoProperty", Justification = "Needed to force observable notification")]
        public FrameworkElement OverlayContent
        {
            get { return _overlayContent; }
            // Only subclasses can set the content, and each assignment raises notification for the
            // view.
            protected set
            {
                _overlayContent = value;
                OnPropertyChanged("OverlayContent");
            }
        }

        public FrameworkElement SecondaryOverlay
        {
            get
            {
                return _secondaryOverlay;
            }
            protected set
            {
                _secondaryOverlay = value;
                OnPropertyChanged("SecondaryOverlay");
            }
        }

        #endregion  Property

        #region Methods, protected

        /// <summary>
        /// Because this is async void, OpenOverlay cannot await it. Work after its first await runs
        /// after OpenOverlay returns, and exceptions from that part do not reach OpenOverlay's
        /// catch.
        /// </summary>
        protected virtual async void initAsync() { }
        #endregion Methods, protected

        #region Methods, public
        public virtual bool OpenOverlay(string uri)
        {
            try
            {
                // _uri is stored before initAsync starts, so overrides can read it.
                _uri = uri;

                initAsync();
                hideBrowser();
                show();                
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
                // A failure in any step returns false, but steps already done stay done; for
                // example, the browser may already be hidden.
                return false;
            }

            return true;
        }

        protected void hideBrowser()
        {
            try
            {
                // With no browser assigned, hiding and showing do nothing.
                if (_browser != null)
                {
                    _browser.Visibility = Visibility.Collapsed;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        protected void showBrowser()
        {
            try
            {
                if (_browser != null)
                {
                    _browser.Visibility = Visibility.Visible;
                }
            }
            catch (System.Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        protected virtual void show()
        {
            // Notifies other listeners through the event aggregator before the open flag changes.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>().GetEvent<OverlayOpenedEvent>().Publish();
            IsOverlayOpen = true;
        }

        public virtual void DeActivate()
        {
            // Closes only an open overlay, so deactivating a closed one leaves the browser's
            // visibility as it is.
            if (IsOverlayOpen) Close();
        }

        public virtual void Close()
        {
            // Clearing the flag first and then showing the browser undoes OpenOverlay's
            // hideBrowser.
            IsOverlayOpen = false;
            showBrowser();
        }
        #endregion  Methods

        #region Methods, private

        private void OnCloseCmd()
        {
            // Ignores the command when the overlay is already closed.
            if (!IsOverlayOpen) return;
            Close();
        }

        #endregion Methods, private

        #region Methods, public

        public virtual uint GetBrowserPid()
        {
            return 0;
        }

        public void CleanUp()
        {
            // Only disposes the Rx subscriptions; the open flag and browser visibility are left as
            // they are.
            CleanupRxDisposables();
        }

        #endregion
    }
}
