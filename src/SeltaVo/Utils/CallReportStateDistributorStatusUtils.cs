/*
 * Computes a call's state-distributor status as a tri-state value. It is null when the feature is
 * off or the call address's state needs no license; otherwise it says whether a usable license is
 * present. IsEnabled reads layout and field metadata through the IMetadataProvider taken from the
 * service locator at construction. For a personal call, an exempt call address or a valid
 * state-distributor address gives true; for other calls only the call address is judged.
 * IsAddressValid accepts an exempt address, or one with status valid__v and a non-blank
 * distributor value.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Utils;

public class CallReportStateDistributorStatusUtils : ICallReportStateDistributorStatusUtils
{
    private readonly IMetadataProvider _metadataProvider;

    public CallReportStateDistributorStatusUtils()
    {
        _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    }

    public bool? GetStateDistributorStatus(string recordType, bool isPersonalCall, MAddress callAddress, MAddress stateDistributorAddress)
    {
        if (!IsEnabled(recordType, isPersonalCall))
        {
            return null;
        }

        if (!IsStateDistributorLicenseRequired(callAddress.state_province__v))
        {
            return null;
        }

        if (isPersonalCall)
        {
            if (callAddress.state_distributor_license_exempt__v)
            {
                return true;
            }

            if (IsAddressValid(stateDistributorAddress))
            {
                return true;
            }

            return false;
        }

        return IsAddressValid(callAddress);
    }

    public bool IsEnabled(string recordType, bool isPersonalCall)
    {
        if (!_metadataProvider.IsControlOnLayout("call2__v", recordType, "address_state_distr_status__v"))
        {
            return false;
        }

        // The state_distributor_address__v layout check applies only to non-personal calls;
        // personal calls need just the status control on the layout.
        if (!isPersonalCall && !_metadataProvider.IsControlOnLayout("call2__v", recordType, "state_distributor_address__v"))
        {
            return false;
        }

        if (_metadataProvider.GetObjectControl("state_distributor_address__v", "call2__v") == null)
        {
            return false;
        }

        global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField("state_distributor_address_id__v", "call2__v", true);
        // The id field must exist and be editable or creatable; a field that is neither disables
        // the feature.
        if (field == null || (!field.Editable && !field.Creatable))
        {
            return false;
        }

        return true;
    }

    public virtual bool IsStateDistributorLicenseRequired(string state)
    {
        return VMCallUtils.GetStateDistributorRequiredSetting(state);
    }

    public bool IsAddressValid(MAddress address)
    {
        if (address.state_distributor_license_exempt__v)
        {
            return true;
        }

        if (address.state_distributor_status__v == "valid__v" && !string.IsNullOrWhiteSpace(address.state_distributor__v))
        {
            return true;
        }

        return false;
    }
}
