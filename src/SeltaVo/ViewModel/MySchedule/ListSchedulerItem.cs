/*
 * A scheduler list row that reuses the sidebar item and overrides its flags for the non-sidebar
 * list layout. With the business professional option on, it also rebuilds the account name and
 * hides the preferred location.
 */
using SeltaVo.Model;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.MySchedule
{
    /*
     * specific additional logic for Japanese scheduler
     */ 
    public class ListSchedulerItem : SchedulerSidebarItem
    { 

        public ListSchedulerItem(LookupData data, bool isChildAccount):base(data, isChildAccount)
        {
            // This applies only to non-child accounts. A name that has '(' after its first
            // character is rebuilt from the account's first and last name fields.
            if (!isChildAccount && IsBusinessProfessionalActive) {
                if (AccountNameContent.IndexOf('(')>0) {
                    AccountNameContent = AccountUtils.getProperFormattedName(data.MAcct.first_name_cda__v, data.MAcct.last_name_cda__v, false, null);
                }
                ShowPreferredLocation = false;
            }
        }

        public override bool IsSidebarMode
        {
            get { return false; }
        }

        public override bool IsJapaneseSchedulerItem
        {
            get { return true; }
        }

        public override bool IsHospitalVisible { 
            get {
                // The hospital is visible only when this is a Japanese scheduler item and the
                // business professional option is active.
                return IsJapaneseSchedulerItem && IsBusinessProfessionalActive;
            }
        }
    }
}
