/*
 * Drives a popup that asks the user to pick a record type before an object is created from a
 * MyInsights request. The constructor stores the account, object name, original request and two
 * callbacks, and Open shows the popup. Choosing a type closes it and passes the account, object,
 * type id, request and callback to RecordTypeSelectedHandler. Tapping the border reports failure
 * to the callback and closes it. Title and the size limits come from metadata and the app window.
 */
using System;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.Model;
using SeltaVo.ViewModel.RecordType;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MyInsights
{
    public class VMMyInsightsRecordTypeSelector : VMRecordType
    {
        /// <summary>
        /// The handler receives the smart-link callback along with the selection; the popup itself
        /// invokes that callback only on cancel.
        /// </summary>
        public delegate void RecordTypeSelectedDelegate(string acctId, string objectName, string recordTypeId, string request, Action<SmartLinkCallbackResult> smartLinkCallback);
        public RecordTypeSelectedDelegate RecordTypeSelectedHandler;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private Action<SmartLinkCallbackResult> _smartLinkCallback;

        public MObjectType SelectedRecordType { get; set; }
        public string AccountId { get; set; }
        public string ObjectName {
            get { return _objectName; }
            set
            {
                _objectName = value;
                RaisePropertyChanged(nameof(ObjectName));
                // Title depends on ObjectName, so both change notifications are raised.
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string Title
        {
            get
            {
                // An object with no describe result gives an empty label, e.g. "Select a record
                // type for this " when the default text is used.
                var describe = _metadataProvider.GetDescribeObjectResult(ObjectName);
                string objectLabel = describe != null ? describe.Label : string.Empty;
                return string.Format(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SELECT_RECORD_TYPE, MessageCatalogConstants.MSG_CAT_TABLET, "Select a record type for this {0}"), objectLabel);
            }
        }
        private string _request;
        private string _objectName;

        public VMMyInsightsRecordTypeSelector(string acctId, string objectName, string request, RecordTypeSelectedDelegate recordTypeSelectedHandler, Action<SmartLinkCallbackResult> smartLinkCallback)
        {
            AccountId = acctId;
            ObjectName = objectName;
            RecordTypeSelectedHandler = recordTypeSelectedHandler;
            _request = request;
            _smartLinkCallback = smartLinkCallback;
        }

        private double? _maxWidth;
        public double MaxWidth
        {
            get
            {
                // Read from the window bounds on first access and then cached; later window
                // resizes leave it unchanged unless the setter is called, which also raises the
                // notification.
                if (!_maxWidth.HasValue)
                {
                    MaxWidth = SeltaVo.App.Window.Bounds.Width;
                }
                return _maxWidth.Value;
            }
            set
            {
                _maxWidth = value;
                RaisePropertyChanged(nameof(MaxWidth));
            }
        }

        private double? _maxHeight;
        public double MaxHeight
        {
            get
            {
                if (!_maxHeight.HasValue)
                {
                    // Ninety percent of the window height, e.g. 900 for a window 1000 high.
                    MaxHeight = SeltaVo.App.Window.Bounds.Height * 0.9;
                }
                return _maxHeight.Value;
            }
            set
            {
                _maxHeight = value;
                RaisePropertyChanged(nameof(MaxHeight));
            }
        }

        private double? _screenHeight;
        public double ScreenHeight
        {
            get
            {
                if (!_screenHeight.HasValue)
                {
                    ScreenHeight = SeltaVo.App.Window.Bounds.Height;
                }
                return _screenHeight.Value;
            }
            set
            {
                _screenHeight = value;
                RaisePropertyChanged(nameof(ScreenHeight));
            }
        }

        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged(nameof(IsOpen));
            }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand BorderTappedCommand
        {
            // Tapping the border counts as cancelling the selection.
            get { return new CommunityToolkit.Mvvm.Input.RelayCommand(Cancel); }
        }

        public CommunityToolkit.Mvvm.Input.RelayCommand SelectionChangedCommand
        {
            get { return new CommunityToolkit.Mvvm.Input.RelayCommand(recordTypeSelected); }
        }

        private void Cancel()
        {
            // The caller is told the smart link failed before the popup closes.
            _smartLinkCallback?.Invoke(new SmartLinkCallbackResult { IsSuccess = false });
            close();
        }

        private void close()
        {
            IsOpen = false;
        }

        public void Open()
        {
            IsOpen = true;
        }

        private void recordTypeSelected()
        {
            // A selection change that leaves no type selected does nothing and keeps the popup
            // open.
            if (SelectedRecordType != null)
            {
                // Closing comes first, so IsOpen is already false when the handler runs.
                close();
                RecordTypeSelectedHandler?.Invoke(AccountId, ObjectName, SelectedRecordType.id, _request, _smartLinkCallback);
            }
        }
    }
}
