using System;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Result of a network license lookup. A new instance counts as successful until marked
    /// otherwise.
    /// </summary>
    public class NetworkUpdateLicenseState
    {
        public NetworkUpdateLicenseState()
        {
            //default if no errors are encountered
            Success = true;
        }

        public bool IsCancelled { get; set; }
        public bool Success { get; set; }
        public bool dea_address__v { get; set; }
        /// <summary>
        /// MAddress license field
        /// </summary>
        public string license__v { get; set; }
        /// <summary>
        /// MAddress corresponding Network License ID field
        /// </summary>
        public string network_license_entity_id__v { get; set; }
        /// <summary>
        /// "MASTER_PLUS", "NETWORK" or "NONE" value
        /// </summary>
        public string network_sample_eligibility__v { get; set; }
        public string license_expiration_date__v { get; set; }
        /// <summary>
        ///  for network eligibility check or network state lookup, e.g. "Active", "Not Active" or "Unregistered"
        /// </summary>
        public string license_status__v { get; set; }
        public string sample_status__v { get; set; }
        /// <summary>
        /// returned value. MAddress corresponding License field
        /// </summary>
        public string dea__v { get; set; }
        /// <summary>
        /// MAddress corresponding Network License ID field or DEA Entity ID value
        /// </summary>
        public string network_dea_entity_id__v { get; set; }
        public string dea_expiration_date__v { get; set; }
        public string dea_status__v { get; set; }
        public string dea_schedule__v { get; set; }
        public string license_valid_to_sample__v { get; set; }
        /// <summary>
        /// for network eligibility. Null if result was cancelled. MAddress corresponding RecordID.
        /// </summary>
        public string CurrentAddressId { get; set; }

        /// <summary>
        /// Valid only for a successful, uncancelled result. DEA addresses need status "valid__v",
        /// an expiration date and a DEA entity id. Other addresses need sample status "Valid", a
        /// license expiration date and a license entity id.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (Success && !IsCancelled)
                {
                    if (dea_address__v)
                    {
                        // Both string comparisons are ordinal and case-sensitive.
                        if (dea_status__v == "valid__v" && !String.IsNullOrEmpty(dea_expiration_date__v) 
                            && !String.IsNullOrEmpty(network_dea_entity_id__v))
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        if (sample_status__v == "Valid" && !String.IsNullOrEmpty(license_expiration_date__v) 
                            && !String.IsNullOrEmpty(network_license_entity_id__v))
                            return true;
                        return false;
                    }
                }

                return false;
            }
        }

        public static NetworkUpdateLicenseState CreateErrorState()
        {
            return new NetworkUpdateLicenseState()
            {
                Success = false
            };
        }

        /// <summary>
        /// A cancellation is also reported as unsuccessful, so checking Success alone cannot tell
        /// it apart from an error.
        /// </summary>
        public static NetworkUpdateLicenseState CreateCancelState()
        {
            return new NetworkUpdateLicenseState()
            {
                Success = false,
                IsCancelled = true
            };
        }
    }
}
