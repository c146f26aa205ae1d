/*
 * Holds the header items of a horizontal bar and lets callers find an item by Name to select it or
 * update its badge. The bar style comes from the application's legacy type. ParentVM holds the
 * owning view model and raises a change notification when it is set.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.ViewModel
{
    public class VMSunrisebar : TortenexObservableObject
    {
        private ObservableCollection<VMSunrisebarItem> _sunrisebarHeaders = new ObservableCollection<VMSunrisebarItem>();
        private INotifyPropertyChanged _parentVM;

        public INotifyPropertyChanged ParentVM
        {
            get { return _parentVM; }
            set
            {
                _parentVM = value;
                this.RaisePropertyChanged("ParentVM");
            }
        }

        public ObservableCollection<VMSunrisebarItem> SunrisebarHeaders { get {  return _sunrisebarHeaders; } }

        public SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType SunriseBarType
        {
            get
            {
                // Medical legacy applications get the Medical bar style; every other type gets
                // Standard.
                if(LegacySupport.LegacyApplicationType == Tortenex.CrmDesktop.Common.Features.LegacyApplicationType.Medical)
                    return SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType.Medical;

                return SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType.Standard;
            }
        }
        public void SelectHeaderByName(String name)
        {
            if (SunrisebarHeaders != null && SunrisebarHeaders.Count > 0)
            {
                // Only the first item whose Name matches is changed, and an unknown name changes
                // nothing.
                VMSunrisebarItem foundItem = SunrisebarHeaders.FirstOrDefault(x => x.Name == name);
                // This only sets selection: other items' IsSelected flags are left as they are. An
                // item that is already selected is not assigned again, so no extra notification is
                // raised.
                if (foundItem != null && foundItem.IsSelected == false)
                {
                    foundItem.IsSelected = true;
                }
            }
        }

        public void SetHeaderErrorsCountByName(String name, bool showInfoBadge, int errorsCount)
        {
            if (SunrisebarHeaders != null && SunrisebarHeaders.Count > 0)
            {
                VMSunrisebarItem foundItem = SunrisebarHeaders.FirstOrDefault(x => x.Name == name);
                if (foundItem != null)
                {
                    // The item turns zero or negative counts into an unset value. So errorsCount 0
                    // shows no number even when showInfoBadge is true, and the flag is stored
                    // after the value.
                    foundItem.InfoBadgeValue = errorsCount;
                    foundItem.ShowInfoBadge = showInfoBadge;
                }
            }
        }
    }
}
