/*
 * Passes StatusRow objects through the default WeakReferenceMessenger on one fixed token, so
 * senders reach registered recipients without holding references to them.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using SeltaVo.ViewModel.MCCP;


namespace SeltaVo.Utils
{
	public static class MCCPStatusToTargetsMessage
	{
		/// <summary>
		/// Only recipients registered under this same token receive these rows.
		/// </summary>
		private const uint SendStatusRowToTargetsToken = 6;

		public static void Send(StatusRow info)
		{
			WeakReferenceMessenger.Default.Send(info, SendStatusRowToTargetsToken);
		}

		public static void Register(object recipient, Action<StatusRow> action)
		{
			WeakReferenceMessenger.Default.Register<object, StatusRow, uint>(recipient, SendStatusRowToTargetsToken, (r, m) => action.Invoke(m));
		}

		public static void UnRegister(object recipient, Action<StatusRow> action)
		{
			WeakReferenceMessenger.Default.Unregister<StatusRow, uint>(recipient, SendStatusRowToTargetsToken);
		}
    }
}
