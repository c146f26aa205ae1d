/*
 * Holds one message and its `LineInfoType` for an order line. Each setter raises its change
 * notification only when the value actually differs, so bound views skip redundant updates.
 */
namespace SeltaVo.ViewModel.OrderManagement.OrderLine
{
    public class LineInfo : TortenexObservableObject
    {
        private LineInfoType _type;
        private string _msg;

        public LineInfoType LineInfoType
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged("LineInfoType");
                }
            }
        }
        public string Message
        {
            get => _msg;
            set
            {
                if (_msg != value)
                {
                    _msg = value;
                    RaisePropertyChanged("Message");
                }
            }
        }
    }
}
