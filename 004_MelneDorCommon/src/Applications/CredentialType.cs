namespace MelneDor.Common.Applications
{
	#region NAMESPACES
	#endregion

	public enum CredentialType
	{
		AccessToken,
		RefreshToken,
		SessionRenewalToken,
		DeviceId
	}

}
