/*
 * Holds a `person__sys` record with first and last names and a primary and a secondary postal
 * address. Each is stored as separate country, city, state/province, street and zip-code strings.
 */
namespace SeltaVo.Model
{
    public class MPerson : SObject
    {
        /// <summary>
        /// This matches the `SObjName` that the constructor assigns.
        /// </summary>
        public const string SObjectTypeName = "person__sys";

        /// <summary>
        /// Every name and address field starts as an empty string, so a new person reads as blank
        /// rather than null unless null is assigned.
        /// </summary>
        public string first_name__sys { get; set; } = string.Empty;
        public string last_name__sys { get; set; } = string.Empty;
        public string primary_country__v { get; set; } = string.Empty;
        public string primary_city__v { get; set; } = string.Empty;
        public string primary_state_province__v { get; set; } = string.Empty;
        public string primary_street__v { get; set; } = string.Empty;
        public string primary_zip_code__v { get; set; } = string.Empty;
        public string secondary_country__v { get; set; } = string.Empty;
        public string secondary_city__v { get; set; } = string.Empty;
        public string secondary_state_province__v { get; set; } = string.Empty;
        public string secondary_street__v { get; set; } = string.Empty;
        public string secondary_zip_code__v { get; set; } = string.Empty;

        public MPerson()
        {
            SObjName = "person__sys";
        }
    }
}
