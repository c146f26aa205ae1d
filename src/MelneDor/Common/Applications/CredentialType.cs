namespace MelneDor.Common.Applications
{
	#region NAMESPACES
	#endregion

	public enum CredentialType
	{
		AccessToken,
		RefreshToken,
		SessionRenewalToken,
		DeviceId,
		// DeviceRegistrationService stores the registered device id under this name; the token
		// service keeps and reads it as DeviceId, so both name one credential.
		VaultDeviceId = DeviceId
	}

}
