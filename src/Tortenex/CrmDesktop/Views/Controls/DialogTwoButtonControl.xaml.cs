/*
 * Code-behind for a dialog footer with a positive and a negative button, exposing commands,
 * visibility flags and captions for XAML binding. The command and visibility setters raise
 * PropertyChanged so bindings refresh when a caller swaps a command or hides a button. The
 * captions are plain auto-properties with no notification, so they should be set before bindings
 * read them. Their defaults are catalog texts fetched through the service locator, with "Save" and
 * "Cancel" passed alongside the catalog keys.
 */
using System.ComponentModel;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.Views.Controls
{
    public sealed partial class DialogTwoButtonControl : INotifyPropertyChanged
    {
        private RelayCommand _negativeCmd;
		private RelayCommand _positiveCmd;
		/// <summary>
		/// Both flags start true, so both buttons show unless a caller turns one off.
		/// </summary>
		private bool _isPositiveButtonVisible = true;
		private bool _isNegativeButtonVisible = true;
		public RelayCommand NegativeCmd
        {
            get => _negativeCmd;
            set
            {
                _negativeCmd = value;
                OnPropertyChanged();
            }
        }
        public RelayCommand PositiveCmd
        {
            get => _positiveCmd;
            set
            {
                _positiveCmd = value;
                OnPropertyChanged();
            }
        }
		public bool IsPositiveButtonVisible
		{
			get => _isPositiveButtonVisible;
			set
			{
				_isPositiveButtonVisible = value;
				OnPropertyChanged();
			}
		}
		public bool IsNegativeButtonVisible
		{
			get => _isNegativeButtonVisible;
			set
			{
				_isNegativeButtonVisible = value;
				OnPropertyChanged();
			}
		}
        /// <summary>
        /// This initializer runs for every instance before the constructor body, so
        /// ServiceLocator.Current must already be configured with an IMessageService when the
        /// control is created.
        /// </summary>
        public string PositiveButtonText { get; set; } = ServiceLocator.Current.GetInstance<IMessageService>().GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
        public string NegativeButtonText { get; set; } = ServiceLocator.Current.GetInstance<IMessageService>().GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        public event PropertyChangedEventHandler PropertyChanged;

        public DialogTwoButtonControl()
        {
	        InitializeComponent();
        }
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, such as "PositiveCmd", so the
        /// setters pass no argument.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
    }
}
