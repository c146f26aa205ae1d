/*
 * Observable item with a main line of text, a list of extra lines and an untyped value. MainText
 * and Value notify only on change, while the extra lines notify through their own collection.
 */
using System.Collections.ObjectModel;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class SplitPickDescription : TortenexObservableObject
    {
        private string _main;
        /// <summary>
        /// Created once and never replaced, so callers edit the lines in place and the collection
        /// raises its own notifications.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> _AdditionalText = new System.Collections.ObjectModel.ObservableCollection<string>();
        private object _value;

        public string MainText
        {
            get => _main;
            set
            {
                if (_main != value)
                {
                    _main = value;
                    base.RaisePropertyChanged(nameof(MainText));
                }
            }
        }

        public ObservableCollection<string> AdditionalText => _AdditionalText;

        public object Value
        {
            get => _value;
            set
            {
                // Operator != on object compares references, so assigning boxed 5 after an earlier
                // boxed 5 still raises a change because the two boxes differ.
                if (_value != value)
                {
                    _value = value;
                    base.RaisePropertyChanged(nameof(Value));
                }
            }
        }
    }
}
