/*
 * Represents a profiling template record as an SObject and exposes its child sheets and
 * attributes, its parent product names, and a visibility check for the logged-in user. Child lists
 * are loaded from their relationships on first access and cached. IsVisibleToUser recomputes its
 * answer on every read from the template's own fields, the user's setup products and the login
 * user. Field properties raise change notifications through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Repository;
using SeltaVo.ViewModel;

namespace SeltaVo.Model.AccountProfiling
{
    public class MProfilingTemplate : SObject
    {
        #region Constants
        /// <summary>
        /// The state__v value a template must have before IsVisibleToUser can return true.
        /// </summary>
        private const string PublishedState = "published_state__v";
        #endregion Constants

        #region Private Variables
        private List<MProfilingSheet> _sheets;
        private List<MProfilingAttribute> _attributes;
        private string _account_types__v;
        private string _country__v;
        private string _description__v;
        private string _instructions__v;
        private string _detail_group__v;
        private string _product__v;
        private string _stage__sys;
        private DateTime _due_date__v;
        private string _state__v;
        private string _user_type__v;
        #endregion Private Variables

        #region Constructor
        public MProfilingTemplate()
        {
            // Sets the object API name that the SObject base uses for this record type.
            this.SObjName = "profiling_template__v";
        }
        #endregion Constructor

        #region Public Properties
        /// <summary>
        /// Filled once from the relationship and then kept, so later child changes are not seen by
        /// this instance. Children of other types are dropped by OfType.
        /// </summary>
        public List<MProfilingSheet> Sheets => this._sheets ??= GetChild("profiling_sheets__vr").OfType<MProfilingSheet>().ToList();
        /// <summary>
        /// Built and cached the same way as Sheets but handed out through a read-only interface.
        /// </summary>
        public IReadOnlyList<MProfilingAttribute> Attributes => this._attributes ??= GetChild("profiling_attributes__vr").OfType<MProfilingAttribute>().ToList();

        /// <summary>
        /// Empty when the parent is missing, is not an MProduct, or has no name. Detail groups are
        /// read as MProduct records too.
        /// </summary>
        public string ProductName => this.GetParent("product__vr") is MProduct product ? product.name__v ?? string.Empty : string.Empty;
        public string DetailGroupName => this.GetParent("detail_group__vr") is MProduct product ? product.name__v ?? string.Empty : string.Empty;

        public bool IsVisibleToUser
        {
            get
            {
                // Fetched on every read, before any of the conditions below is checked.
                List<MProduct> mySetupProducts = RepoProducts.GetAllMySetupProducts();
                bool isPublished = state__v == PublishedState;
                // A template the current user has already submitted a sheet for is hidden.
                // Submitted sheets owned by other users do not count.
                bool hasASubmittedSheet = Sheets.Any(sheet => sheet.IsOwnedByCurrentUser && sheet.profiling_sheet_status__v == "submitted__v");
                // Each filter field left empty means no restriction. Example: a published template
                // with empty user type, country, product and detail group is visible to every user
                // who has not submitted a sheet for it.
                bool isUserTypeForUser = user_type__v.IsNothing(true) || user_type__v == MUser.LoginUser?.user_type__v;
                // The template stores a country record ID, so that record's code__sys is looked up
                // and compared with the user's country code. The lookup runs only when a country
                // is set.
                bool isCountryForUser = country__v.IsNothing(true) || this.GetCountryCodeFromId(country__v) == MUser.LoginUser.country_code__v;
                bool isProductInMySetup = product__v.IsNothing(true) || mySetupProducts.Any(p => p.id == product__v);
                bool isDetailGroupInMySetup = detail_group__v.IsNothing(true) || mySetupProducts.Any(p => p.id == detail_group__v);
                return isPublished && !hasASubmittedSheet && isUserTypeForUser && isCountryForUser && isProductInMySetup && isDetailGroupInMySetup;
            }
        }

        private string GetCountryCodeFromId(string countryId)
        {
            // Returns null when the record is not found or its code__sys is not text, and a null
            // result makes the country check fail.
            return DataServiceUtils.GetObjectFromId("country__v", countryId, new List<string> { "code__sys" })?.GetValue("code__sys") as string;
        }

        public String account_types__v
        {
            get => _account_types__v; 
            set => this.SetProperty(ref _account_types__v, value, nameof(account_types__v));
        }
        public String country__v
        {
            get => _country__v; 
            set => this.SetProperty(ref _country__v, value, nameof(country__v));
        }
        public String description__v
        {
            get => _description__v; 
            set => this.SetProperty(ref _description__v, value, nameof(description__v));
        }
        public String instructions__v
        {
            get => _instructions__v; 
            set => this.SetProperty(ref _instructions__v, value, nameof(instructions__v));
        }
        public String detail_group__v
        {
            get => _detail_group__v; 
            set => this.SetProperty(ref _detail_group__v, value, nameof(detail_group__v));
        }
        public String product__v
        {
            get => _product__v; 
            set => this.SetProperty(ref _product__v, value, nameof(product__v));
        }
        public String stage__sys
        {
            get => _stage__sys; 
            set => this.SetProperty(ref _stage__sys, value, nameof(stage__sys));
        }
        public DateTime due_date__v
        {
            get => _due_date__v; 
            set => this.SetProperty(ref _due_date__v, value, nameof(due_date__v));
        }
        public String state__v
        {
            get => _state__v; 
            set => this.SetProperty(ref _state__v, value, nameof(state__v));
        }
        public String user_type__v
        {
            get => _user_type__v; 
            set => this.SetProperty(ref _user_type__v, value, nameof(user_type__v));
        }
        #endregion Public Properties
    }
}
