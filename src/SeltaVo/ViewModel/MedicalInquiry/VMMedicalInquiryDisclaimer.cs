/*
 * Carries a disclaimer's title and text, both set by the constructor; these auto-properties raise
 * no change notification when reassigned.
 */
namespace SeltaVo.ViewModel.MedicalInquiry
{
    public class VMMedicalInquiryDisclaimer : TortenexObservableObject
    {
        public string DisclaimerTitle { get; set; }
        public string DisclaimerText { get; set; }

        public VMMedicalInquiryDisclaimer(string title, string text)
        {
            DisclaimerText = text;
            DisclaimerTitle = title;
        }
    }
}
