namespace SeltaVo.ViewModel.ConsentCapture
{
    /// <summary>
    /// Spacer between groups of a source; shown whenever the source has a channel value, even when
    /// collapsed.
    /// </summary>
    public class VMConsentGroupGap : TortenexObservableObject
    {
        private VMConsentSource _parent;

        public bool IsVisible
        {
            get
            {
                // Show the gap if the source is not blank
                if(!_parent.IsBlankSource)
                    return true;

                // or if the source has any visible lines
                if (!_parent.CollapseSection && _parent.IsValid)
                {
                    return true;
                }

                return false;
            }
        }

        public VMConsentGroupGap(VMConsentSource parent)
        {
            _parent = parent;
        }

        public void RaisePropertiesChanged()
        {
            RaisePropertyChanged("IsVisible");
        }
    }
}
