/*
 * Observable pair of a display key and an address. Notifications are raised only when a property
 * changes, and ToString yields Key.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class SplitPickAddress : TortenexObservableObject
    {
        private string _key;
        private MAddress _value;

        public string Key
        {
            get => _key;
            set
            {
                // Strings are compared by content, so reassigning identical text is silent.
                if (_key != value)
                {
                    _key = value;
                    base.RaisePropertyChanged(nameof(Key));
                }
            }
        }

        public MAddress Value
        {
            get => _value;
            set
            {
                // A new MAddress object always counts as a change, even when its data matches the
                // old one.
                if (!ReferenceEquals(_value, value))
                {
                    _value = value;
                    base.RaisePropertyChanged(nameof(Value));
                }
            }
        }

        public override string ToString()
        {
            return Key;
        }
    }
}
