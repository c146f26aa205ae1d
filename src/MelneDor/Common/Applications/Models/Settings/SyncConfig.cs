/*
 * Group of sync option flags; RaiseLoggingLevel is nullable, so it can stay unset rather than
 * false.
 */
namespace MelneDor.Common.Applications.Models.Settings
{
    public class SyncConfig
	{
		public bool ForceFullSync { get; set; }
		public bool UploadVtrans { get; set; }
		public bool? RaiseLoggingLevel { get; set; }
		public bool SendDetailedLog { get; set; }
		public bool ClearClientSyncErrors { get; set; }
		public bool ClientSyncTimeout { get; set; }
	}
}
