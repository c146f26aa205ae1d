/*
 * Holds the fields of a customer address: street, city, state, postal code, coordinates, license,
 * DEA, CDS and state distributor data, and usage flags, plus read-only display text built from
 * them. StateProvinceLabel and CountryLabel turn the stored codes into labels through extension
 * methods each time they are read. AddrLine and AddrStateCity build display strings. When
 * entity_reference_id__v is set, both first run a parameterized query against the local database
 * for the matching entity reference row, and AddrLine then takes its street lines from that row
 * instead of from this address.
 */
namespace SeltaVo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using CommunityToolkit.WinUI.Collections;

    public partial class MAddress : SObject, IPicklistItem
    {
        public string customer_master_status__v { get; set; }
        /// <summary>
        /// Computed on every read from state_province__v, so it follows later changes to the code
        /// with no caching or change notice.
        /// </summary>
        public string StateProvinceLabel => this.state_province__v.GetStateProvince();
        public string state_province__v { get; set; }

        public string street_address_1_cda__v { get; set; }

        public string street_address_2_cda__v { get; set; }

        public bool sample_shipping_cda__v { get; set; }

        public string status_cda__v { get; set; }

        public string city_cda__v { get; set; }

        public string postal_code_cda__v { get; set; }
        public decimal? latitude_cda__v { get; set; }

        public decimal? longitude_cda__v { get; set; }

        public string zip_4__v { get; set; }

        public string country__v { get; set; }

        /// <summary>
        /// Computed on every read from country__v through GetCountryLabel; nothing is stored.
        /// </summary>
        public string CountryLabel => this.country__v.GetCountryLabel();

        public bool primary_cda__v { get; set; }

        public string fax_cda__v { get; set; }

        public string phone_cda__v { get; set; }

        public string account__v { get; set; }
        /// <summary>
        /// Declared with 'new', so it hides the inherited external_id__v: code holding this object
        /// as an SObject reads the base member, not this one.
        /// </summary>
        public new string external_id__v { get; set; }
        public string controlling_address__v { get; set; }

        public string dea_status__v { get; set; }

        public DateTime? dea_expiration_date__v { get; set; }

        public string dea_schedule__v { get; set; }

        public string assmca__v { get; set; }

        public bool controlled_address__v { get; set; }

        public string license__v { get; set; }

        public DateTime? license_expiration_date__v { get; set; }

        public string license_status__v { get; set; }

        public bool inactive__v { get; set; } = false;

        public string license_valid_to_sample__v { get; set; }

        public string sample_status__v { get; set; }

        public string sample_send_status__v { get; set; }

        public string dea__v { get; set; }

        public bool dea_address__v { get; set; } = false;

        public string network_license_entity_id__v { get; set; }

        public string network_sample_eligibility__v { get; set; }

        public string network_dea_entity_id__v { get; set; }
        public bool ShowSampleSendStatus { get; set; }
        public string cds__v { get; set; }

        public string cds_status__v { get; set; }

        public DateTime? cds_expiration_date__v { get; set; }

        public string best_times__v { get; set; }

        public bool lock__v { get; set; }

        public bool _DisplayAsPreferredAddress { get; set; }

        public bool shipping_cda__v { get; set; }

        public bool billing_cda__v { get; set; }

        public bool home_cda__v { get; set; }

        public bool business_cda__v { get; set; }

        public bool mailing__v { get; set; }

        public bool TSFPreferred { get; set; }

        public bool include_in_territory_assignment__v { get; set; }

        public string state_distributor__v { get; set; }

        public DateTime? state_distributor_expiration_date__v { get; set; }

        public string state_distributor_status__v { get; set; }

        public string state_distributor_category__v { get; set; }

        public bool state_distributor_license_exempt__v { get; set; }

        public string cds_schedule__v { get; set; }

        public string AddrLine
        { 
            get {
                MAddress row = this;
                var AddrLine2 = new StringBuilder(32);
                if (!string.IsNullOrWhiteSpace(this.entity_reference_id__v))
                {
                    var entityReference = this.MetadataRepository.Get("Entity_Reference_vod__c").CreateModel() as MEntityReference;
                    // The SQL ends in '=' and the '?' appended below completes it, so the id is
                    // bound as a query parameter rather than spliced into the text.
                    const string baseQuery = @"SELECT street_address_1_cda__v, street_address_2_cda__v, display_location_name_cda__v, account_name_cda__v, lab_study_name_cda__v FROM  $Entity_Reference_vod__c WHERE $Entity_Reference_vod__c.id="; 
                    var reader = entityReference.DB.LocalDatabase.ExecuteQuery($"{baseQuery}?", this.entity_reference_id__v);
                    List<MEntityReference> results = new();
                    // A null reader or no rows leaves results empty, so row stays this address.
                    while (reader != null && reader.Read())
                    {
                        var model = reader.ReadIntoModel<MEntityReference>(entityReference.MetadataRepository, true);
                        results.Add(model);
                    }
                    if(results.Any())
                    {
                        row = results.First();
                    }
                }                
                AddrLine2.Append(row.street_address_1_cda__v);
                if (!String.IsNullOrEmpty(row.street_address_2_cda__v))
                {
                    AddrLine2.Append("\n").Append(row.street_address_2_cda__v);
                }
                return AddrLine2.ToString();

            }
        }
        /// <summary>
        /// Joins this address's own city and state code with ', '. Example: 'Austin' and 'TX' give
        /// 'Austin, TX', and with both null the result is ', '.
        /// </summary>
        public string AddrStateCity { get
            {
                MAddress row = this;
                StringBuilder AddrLine3 = new StringBuilder(15);

                if (!string.IsNullOrWhiteSpace(this.entity_reference_id__v))
                {
                    var entityReference = this.MetadataRepository.Get("Entity_Reference_vod__c").CreateModel() as MEntityReference;
                    const string baseQuery = @"SELECT street_address_1_cda__v, street_address_2_cda__v, display_location_name_cda__v, account_name_cda__v, lab_study_name_cda__v FROM  $Entity_Reference_vod__c WHERE $Entity_Reference_vod__c.id="; 
                    var reader = entityReference.DB.LocalDatabase.ExecuteQuery($"{baseQuery}?", this.entity_reference_id__v);
                    List<MEntityReference> results = new();
                    while (reader != null && reader.Read())
                    {
                        var model = reader.ReadIntoModel<MEntityReference>(entityReference.MetadataRepository, false);
                        results.Add(model);
                    }
                    if (results.Any())
                    {
                        row = results.First();
                    }
                }
                AddrLine3.Append(this.city_cda__v).Append(", ").Append(this.state_province__v);
                return AddrLine3.ToString();
            }
        }
        /// <summary>
        /// Id of an entity reference record; when it is set, AddrLine reads its street lines from
        /// that record instead of from this address.
        /// </summary>
        public string entity_reference_id__v { get; set; } = null;
    }
}
