/*
 * Observable pair of a display key and an account. Each setter raises a change notification only
 * on a real change, and ToString returns Key.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class SplitPickAccount : TortenexObservableObject
    {
        private string _key;
        private MAccount _value;

        public string Key
        {
            get => _key;
            set
            {
                // String inequality compares contents, so setting the same text again raises
                // nothing.
                if (_key != value)
                {
                    _key = value;
                    base.RaisePropertyChanged(nameof(Key));
                }
            }
        }

        public MAccount Value
        {
            get => _value;
            set
            {
                // Reference comparison means a different MAccount instance with equal contents
                // still raises a change.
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
