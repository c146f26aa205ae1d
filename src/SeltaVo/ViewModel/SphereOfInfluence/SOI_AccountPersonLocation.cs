using System;
using System.Collections.Generic;
using System.Linq;

using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using Tortenex.CrmDesktop.ViewModels.Picklist;
using SeltaVo.Configuration;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel.SphereOfInfluence
{
    /// <summary>
    /// A grouping of MChildAccount (Location), MAccount (Parent) and MPerson<p/>
    /// Used on SOI for binding so we can access objects from both Person and Account<p/>
    /// Affiliations can be either; With PerTerrModel on, accounts AND persons will be shown in the hierarchy<p/>
    /// Not all fields are modifyable or avaiable in all contexts (account or person)<p/>
    /// </summary>
    public class SOI_AccountPersonLocation : IAffiliation
    {
        public SOI_AccountPersonLocation()
        {
            IsOutofTerritory = false;
        }

        public MChildAccount ChildAccount { get; set; }
        public MAccount Account { get; set; }
        public MPerson Person { get; set; }

        /// <summary>
        /// Nothing in this class ever assigns this field, so RoleLabel stays empty unless outside
        /// code sets it.
        /// </summary>
        public string _roleLabel = String.Empty;

        /// <summary>
        /// Affiliation ObjectID - empty if not a cirle (no affiliation)
        /// </summary>
        public string Id
        {
            get
            {
                // Account wins when both Account and Person are set; the same order holds in every
                // property below.
                if (IsAccount)
                {
                    return Account.id;
                }
                if (IsPerson)
                {
                    return Person.id;
                }
                // An empty string, not null, marks a row that has neither an account nor a person.
                return "";
            }
        }

        /// <summary>
        /// Affiliation RecordType
        /// </summary>
        public string RecordTypeId
        {
            get
            {
                if (IsAccount)
                {
                    return Account.object_type__v;
                }
                if (IsPerson)
                {
                    return Person.object_type__v;
                }
                return "";
            }
        }

        /// <summary>
        /// Row contains an Account
        /// </summary>
        public bool IsAccount
        {
            get { return Account != null; }
        }

        /// <summary>
        /// Row contains a Person
        /// </summary>
        ///
        public bool IsPerson
        {
            get { return Person != null; }
        }

        /// <summary>
        /// Fill this object with the location based on the criteria you prefer
        /// </summary>
        public string PreferredLocation { get; set; }

        /// <summary>
        /// Has a location
        /// </summary>
        public bool HasLocation
        {
            get
            {
                return !String.IsNullOrEmpty(PreferredLocation);
            }
        }

        /// <summary>
        /// Account name + location (if present based on setting) name
        /// </summary>
        public string NameAndLocation
        {
            get
            {
                if (IsAccount)
                {
                    return GetNameLocationLogic(Account);
                }
                if (IsPerson)
                {
                    return Person.name__v;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Account/Person name
        /// </summary>
        public string Name
        {
            get
            {
                if (IsAccount)
                {
                    return Account.formatted_name__v;
                }
                if (IsPerson)
                {
                    return Person.name__v;
                }
                return "";
            }
        }

        /// <summary>
        /// Account Identifier (Account ID) - not available for Person context
        /// Used in Bind on Control
        /// </summary>
        public string Identifier
        {
            get
            {
                if (IsAccount)
                {
                    return Account.account_identifier__v;
                }
                return "";
            }
        }

        /// <summary>
        /// Account Identifer is present
        /// </summary>
        public bool HasIdentifier
        {
            get
            {
                return !string.IsNullOrEmpty(Identifier);
            }
        }

        /// <summary>
        /// Icon...
        /// </summary>
        public SvgImageSource Icon
        {
            get
            {
                if (IsAccount)
                {
                    // Persons have no icon here; callers fall back to the generic account icon
                    // when this is null.
                    return Account.IconSource;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// role label; not in use / on child objects only.
        /// </summary>
        public string RoleLabel
        {
            get { return _roleLabel; }
        }

        /// <summary>
        /// Flag to indicate whether the Person/Account is in/out-of territory.
        /// </summary>
        public bool IsOutofTerritory { get; set; }

        #region Private Methods

        /// <summary>
        /// FormattedName + (Location) pattern for SOI UI
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        private string GetNameLocationLogic(MAccount account)
        {
            string name = account.formatted_name__v;
            // A primary parent's name takes precedence over PreferredLocation, so a set
            // PreferredLocation only shows for accounts without a resolvable parent.
            string location = GetPrimaryParentLocation(account) ?? PreferredLocation;

            if (String.IsNullOrEmpty(location))
            {
                return name; // no location, just return name
            }
            // Person accounts read "Name @ Location", other accounts "Name (Location)", for
            // example "Dr Smith @ City Clinic" against "City Clinic (Main Hospital)".
            if (account.ispersonaccount__v)
            {
                return String.Format("{0} @ {1}", name, location);
            }
            return String.Format("{0} ({1})", name, location);
        }

        /// <summary>
        /// Does a data lookup on every call, and NameAndLocation calls it on every read, so a
        /// binding that refreshes often repeats the query.
        /// </summary>
        private string GetPrimaryParentLocation(MAccount account)
        {
            var parentName = string.Empty;
            if (!string.IsNullOrEmpty(account.primary_parent__v))
            {
                var parentAccount = (MAccount)DataServiceUtils.GetObjectFromId("account__v", account.primary_parent__v, new List<string> { "formatted_name__v" });
                if (parentAccount != null)
                {
                    parentName = parentAccount.formatted_name__v;
                }
            }
            if (!string.IsNullOrEmpty(parentName))
            {
                return parentName;
            }
            // Null rather than empty lets the caller's ?? fall through to PreferredLocation.
            return null;
        }
        #endregion
    }
}
