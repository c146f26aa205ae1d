/*
 * A bindable picklist option with a label and a value. Setting IsSelected raises a change
 * notification every time, even when the value does not change. A shared static entry holds the
 * localized NONE message text, with ---None--- passed as the default, and has no Value.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;

namespace SeltaVo.Service
{
    public class MPicklistEntry : NotifyBase
    {
        private bool _IsSelected;

        public string Label { get; set; }
        
        public string Value { get; set; }

        public static MPicklistEntry PicklistEntryNone = new MPicklistEntry() { Label = ServiceLocator.Current.GetInstance<IMessageService>().GetMessageText("NONE", MessageCatalogConstants.MSG_CAT_COMMON, "---None---") };

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public MPicklistEntry() { }
    }
}
