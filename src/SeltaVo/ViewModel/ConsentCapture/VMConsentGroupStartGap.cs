/*
 * Visibility marker tied to a parent consent source: it shows only while that source is valid and
 * not collapsed, and bindings update only when RaisePropertiesChanged is called.
 */
namespace SeltaVo.ViewModel.ConsentCapture
{
    public class VMConsentGroupStartGap : TortenexObservableObject
    {
        private VMConsentSource _parent;

        public bool IsVisible
        {
            get
            {
                if (!_parent.CollapseSection && _parent.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        public VMConsentGroupStartGap(VMConsentSource parent)
        {
            _parent = parent;
        }

        public void RaisePropertiesChanged()
        {
            RaisePropertyChanged("IsVisible");
        }
    }
}
