/*
 * Holds a disclaimer's title and text, set through the constructor as plain auto-properties that
 * raise no change notifications.
 */
using SeltaVo.DesktopViewModel;

namespace SeltaVo.ViewModel.Call
{
    public class VMSamplesOptInDisclaimer : TortenexObservableObject
    {
        public string DisclaimerTitle
        {
            get;
            set;
        }
        public string DisclaimerText
        {
            get;
            set;
        }
        public VMSamplesOptInDisclaimer(string title, string text)
        {
            DisclaimerText = text;
            DisclaimerTitle = title;
        }
    }
}
