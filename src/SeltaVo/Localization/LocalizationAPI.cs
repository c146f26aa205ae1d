namespace SeltaVo.Localization
{
    /// <summary>
    /// The client's own English texts, read as LocalizationAPI.loc.&lt;name&gt; where the message
    /// catalog is given a text of the client's to show with its message.
    /// </summary>
    public static class LocalizationAPI
    {
        public static readonly LocalizedTexts loc = new LocalizedTexts();

        public sealed class LocalizedTexts
        {
            public string YouMustSelectAUserOrQueuetoReassignTheMedicalInquiryFulfillment =>
                "You must select a user or queue to reassign the medical inquiry fulfillment.";
        }
    }
}
