using SeltaVo.Settings;

namespace SeltaVo.Localization
{
	/// <summary>
	/// SampleOptInMessageManager
	/// </summary>
	public static class SampleOptInMessageManager
	{
		/// <summary>
		/// If the subtype's message is found in the MessageCatalog, populate the fields with the MessageCatalog entries. Else use the defaults provided.
		/// </summary>
		public static string GetMessageCatalogWithDefault(SampleOptInMessageName sampleOptInMessageName, string defaultMessage, params string[] bindVals)
		{
			// The enum member's name is the catalog key within the Sample_Opt_In category, so
			// renaming a SampleOptInMessageName value detaches it from its catalog entry.
			return MessageManager.GetMessageCatalogWithDefault(sampleOptInMessageName.ToString(), MessageCategory.Sample_Opt_In, defaultMessage, bindVals);
		}

		/// <summary>
		/// Sample Opt In
		/// </summary>
		public static string GetSampleOptInMessage()
		{
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN, "Sample Opt In");
		}

		/// <summary>
		/// I hereby consent to receive samples in accordance with the following.
		/// </summary>
		public static string GetSampleOptInConsentMessage()
		{
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_CONSENT, "I hereby consent to receive samples in accordance with the following.");
		}

		/// <summary>
		/// Please indicate that you have read and understood the Sample Opt-In Disclaimer.
		/// </summary>
		public static string GetSampleOptInConsentRequiredMessage()
		{
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_CONSENT_REQUIRED, "Please indicate that you have read and understood the Sample Opt-In Disclaimer.");
		}

		/// <summary>
		/// I agree to receive free sample product and acknowledge that I am responsible for the storage and disbursement of the product according to legislation.
		/// </summary>
		public static string GetSampleOptInDisclaimerMessage()
		{
			// This default is legal consent wording shown to the contact, so changing it changes
			// what is agreed to when no catalog entry exists.
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_DISCLAIMER, "I agree to receive free sample product and acknowledge that I am responsible for the storage and disbursement of the product according to legislation.");
		}

		/// <summary>
		/// Expiration Date is {0}
		/// </summary>
		public static string GetSampleOptInExpirationMessage(string expirationDate)
		{
			// The expiration date is passed as the single bind value, filling {0} in either the
			// catalog entry or the default; it is passed as given, so the caller formats the date.
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_EXPIRATION, "Expiration Date is {0}", expirationDate);
		}

		/// <summary>
		/// Sample Opt In Consent is Required.
		/// </summary>
		public static string GetSampleOptInRequiredMessage()
		{
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_REQUIRED, "Sample Opt In Consent is Required.");
		}

		/// <summary>
		/// A Signature or Paper Consent number is required to Opt-In to receive Samples.
		/// </summary>
		public static string GetSampleOptInSignatureRequiredMessage()
		{
			// The default names both accepted forms of consent, a signature or a paper consent
			// number.
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_SIGNATURE_REQUIRED, "A Signature or Paper Consent number is required to Opt-In to receive Samples.");
		}

		/// <summary>
		/// Sample Opt In Consent is Valid.
		/// </summary>
		public static string GetSampleOptInValidMessage()
		{
			return GetMessageCatalogWithDefault(SampleOptInMessageName.SAMPLE_OPT_IN_VALID, "Sample Opt In Consent is Valid.");
		}
	}
}
