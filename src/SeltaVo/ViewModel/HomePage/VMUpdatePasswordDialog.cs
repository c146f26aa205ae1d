/*
 * Backs a content dialog that asks again for the current user's password. The OK command runs only
 * when the password box holds text. The password is turned into a secure string, stored in the
 * current credentials, and then the online session is refreshed. On success the error text is
 * cleared and the dialog hides; on failure the login-failed message is set and the dialog stays
 * open.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using System.IO.IsolatedStorage;
using SeltaVo.Settings;
using SeltaVo.Util;
using SeltaVo.Auth;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.HomePage
{
	/// <summary>
	/// ViewModel for Update Password dialog.
	/// </summary>
	public class VMUpdatePasswordDialog : TortenexObservableObject
	{
		/// <summary>
		/// May be null; hiding uses ?. so that case is allowed.
		/// </summary>
		readonly ContentDialog _dialog;
		string _sessionErrorDescription;
		RelayCommand<PasswordBox> _okAuthCommand;

		public string CancelButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault("CANCEL", "Common", "Cancel"); }
		}

		public string OKButtonLabel
		{
			get { return MessageManager.getMessageCatalogWithDefault("OK", "Common", "OK"); }
		}
		
		public string DialogText
		{
			get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LOGIN_FAILED, MessageCatalogConstants.MSG_CAT_TABLET,
				"Login Failed.\r\nPlease ensure your password is correct and try again."); }
		}
		
		public string Username
		{
			// Empty when no credentials are loaded.
			get { return AuthenticationManager.Instance.CurrentCredentials != null ? AuthenticationManager.Instance.CurrentCredentials.Username : string.Empty; }
		}
		/// <summary>
		/// Gets or sets the SessionErrorDescription property.
		/// </summary>
		public string SessionErrorDescription
		{
			get { return _sessionErrorDescription; }
			set { SetProperty(ref _sessionErrorDescription, value); }
		}
		
		public VMUpdatePasswordDialog(ContentDialog dialog)
		{
			_dialog = dialog;
		}

		public RelayCommand<PasswordBox> OKAuthCommand
		{
			get
			{
				// Built on first access and cached, so every binding shares one command and its
				// CanExecute check.
				return _okAuthCommand ?? (_okAuthCommand = new RelayCommand<PasswordBox>(
					(passwordBox) => {
						OKAuth(passwordBox);
					},
					CanExecuteOkAuthCommand));
			}
		}
		
		private bool CanExecuteOkAuthCommand(PasswordBox passwordBox)
		{
			return passwordBox != null && !string.IsNullOrEmpty(passwordBox.Password);
		}

		private void OKAuth(PasswordBox passwordBox)
		{
			// A null box or null password passes null on, and the overload below then does
			// nothing.
			OKAuth(passwordBox?.Password?.ConvertToTortenexSecureString(false));
		}

		/// <summary>
		/// async void, so the command does not await it. The new password is stored before the
		/// refresh, so it stays in the credentials even when the refresh fails. Without current
		/// credentials nothing happens and no error text is set.
		/// </summary>
		private async void OKAuth(ISecureString password)
		{
			if (password != null && !password.IsEmptyContent)
			{
				if (AuthenticationManager.Instance.CurrentCredentials != null)
				{
					AuthenticationManager.Instance.CurrentCredentials.UpdatePassword(password);
					var fl = await SeltaVo.Sync.CommFunc.RefreshSessionForOnline();
					if (fl)
					{
						SessionErrorDescription = string.Empty;
						_dialog?.Hide();
					}
					else
					{
						SessionErrorDescription = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LOGIN_FAILED, MessageCatalogConstants.MSG_CAT_TABLET,
							"Login Failed.\r\nPlease ensure your password is correct and try again.");
					}
				}
			}
		}
	}
}
