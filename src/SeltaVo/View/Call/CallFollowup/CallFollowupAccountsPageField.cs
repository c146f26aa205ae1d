/*
 * Supplies the link label for the call followup accounts field, always backed by a view model on
 * account__v. An existing view model is reused only when its table matches the requested reference
 * table.
 */
using DataModelsShared;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Call.CallFollowup;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Call.CallFollowup
{
    public class CallFollowupAccountsPageField : TortenexLinkLabel
    {
        private Lookup _lookup;
        public CallFollowupAccountsPageField(DescribeFieldConfig descr) : base(descr) { }

        protected override VMLinkLabel GetLookupVM(string referenceTable, string fieldName)
        {
            if (_vmLinkLabel != null && _vmLinkLabel.Table == referenceTable)
            {
                ((VMCallFollowupAccountsLinkLabel)_vmLinkLabel).RefreshDataContext();
                return _vmLinkLabel;
            }
            // The table name is fixed here; the referenceTable argument is used only for the reuse
            // check above.
            _vmLinkLabel = new VMCallFollowupAccountsLinkLabel("account__v", GetDataContext(), fieldName);
            return _vmLinkLabel;
        }
    }
}
