/*
 * A plain holder for a dialog's title, message and two button labels, consumed by one
 * TortenexWarning constructor.
 */
namespace SeltaVo.View.Controls { 
    public class TortenexWarningContentHolder
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string PrimaryButtonLabel { get; set; }
        public string SecondaryButtonLabel { get; set; }
    }

}
