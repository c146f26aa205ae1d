/*
 * Lists the call page control fields by their metadata names; Unknown comes first, so it is the
 * zero default, and None follows it.
 */
using Newtonsoft.Json;

namespace Metadata;

public enum CallControlFieldType
{
    Unknown,
    None,
    account_sample_status__v,
    address_cds_status__v,
    address_dea_status__v,
    address_sample_send_status__v,
    address_state_distr_status__v,
    business_account__v,
    call_conflict_status__v,
    sample_opt_in__v,
    state_distributor_address__v
}
