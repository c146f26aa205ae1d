/*
 * Models one vcountry__v record holding a country name value and its two-letter code, exposed
 * through IVCountry as FullName and CountryCode. FullName turns the stored country_name__v value
 * into its picklist label through MetadataProvider, and that label also serves as the preferred
 * display name for SObject.
 */
using System;
using SeltaVo.Repository;

namespace SeltaVo.Model
{
    // Store each vCountry as an MVCountry instance.
    // Convert to persist using common save logic
    public class MVCountry : SObject, IVCountry
    {
        public MVCountry()
        {
            SObjName = "vcountry__v";
        }

        protected override string PreferredDisplayName => FullName;

        private string _country_name__v;
        public string country_name__v
        {
            get { return _country_name__v; }
            set { SetProperty(ref _country_name__v, value); }
        }

        private string _alpha_2_code__v;
        public string alpha_2_code__v
        {
            get { return _alpha_2_code__v; }
            set { SetProperty(ref _alpha_2_code__v, value); }
        }

        /// <summary>
        /// The label is looked up anew on every read; nothing here caches it.
        /// </summary>
        public string FullName => MetadataProvider.GetPicklistLabel(country_name__v, "vcountry__v", "country_name__v");
        public string CountryCode => alpha_2_code__v;

    }
}
