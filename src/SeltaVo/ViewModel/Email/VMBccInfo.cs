/*
 * Bindable state for a BCC token: display text and token text, each raising a change notification
 * only when the incoming value differs.
 */
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// ViewModel for a "BCC" token
    /// </summary>
    public class VMBccInfo : TortenexObservableObject
    {
        private string _DisplayInfo;
        private string _TokenText;

        public string DisplayInfo
        {
            get => _DisplayInfo;
            set
            {
                if (_DisplayInfo != value)
                {
                    // Values that are not valid emails are stored as empty. Setting "abc" twice
                    // raises the notification both times, because the stored "" never equals
                    // "abc".
                    _DisplayInfo = (StringUtils.IsValidEmail(value)) ? value : string.Empty;
                    RaisePropertyChanged("DisplayInfo");
                }
            }
        }

        public string TokenText
        {
            get => _TokenText;
            set
            {
                if (_TokenText != value)
                {
                    _TokenText = value;
                    RaisePropertyChanged("TokenText");
                }
            }
        }
    }
}
