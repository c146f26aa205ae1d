/*
 * Provides the wholesaler link label's view-model, built on account__v and kept between calls.
 */
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.Model;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Contract
{
    class ContractWholeSalerPageField : TortenexLinkLabel
    {
        private Lookup _lookup;

        public ContractWholeSalerPageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        protected override VMLinkLabel GetLookupVM(string referenceTable, string fieldName)
        {
            // The cached VMLinkLabel is reused only when its Table equals the requested
            // referenceTable; otherwise it is cleaned up and rebuilt.
            if (_vmLinkLabel != null)
            {
                if (_vmLinkLabel.Table == referenceTable)
                {
                    return _vmLinkLabel;
                }
                else
                {
                    _vmLinkLabel.Cleanup();
                    _vmLinkLabel = null;
                }
            }
            // Always built on account__v whatever referenceTable was passed, then given the
            // current data context.
            _vmLinkLabel = new VMLinkLabel("account__v", IsPersonOnly, IsBusinessOnly, fieldName, true);
            _vmLinkLabel.VM = GetDataContext();
            return _vmLinkLabel;
        }

    }
}
