/*
 * Supplies the sidebar filter's fixed lookup data and conversions: which tables and field types
 * can be filtered, the comparison operator symbols with their catalog-localized labels, a second
 * operator syntax wrapped in double colons, and table display names. GetSidebarFilterType turns a
 * field type into the matching sidebar filter control, and asks the metadata provider only for
 * picklists. The operator and table-name dictionaries are built when the class is first used.
 * RefetchLocalizedStrings rebuilds them so they pick up the message catalog's current text.
 * GetLocalizedTableName fills the table-name cache lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Model.Survey;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using FieldType = Metadata.SeltaVo.Metadata.VaultObject.FieldType;


namespace SeltaVo.ViewModel
{
    public static class SidebarFilterConstants
    {
        /// <summary>
        /// Resolved from the service locator on every access rather than stored, so each use gets
        /// whatever instance is registered at that moment.
        /// </summary>
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        /// <summary>
        /// Keys are table API names as used throughout this class, each mapped to the model type
        /// that represents its rows.
        /// </summary>
        public static readonly Dictionary<string, Type> SupportedTypes = new Dictionary<string, Type>
        {
            { "account__v", typeof(MAccount) },
            { "address__v", typeof(MAddress) },
            { "tsf__v", typeof(MTSF) },
            { "child_account__v", typeof(MChildAccount) },
            { "childaccount_tsf__v", typeof(MChildAccountTSF) },
            { "mc_cycle_plan_target__v", typeof(MMCCyclePlanTarget) },
            { "mc_cycle_plan_channel__v", typeof(Model.MCCP.MMCCyclePlanChannel) },
            { "mc_cycle_plan_product__v", typeof(Model.MCCP.MMCCyclePlanProduct) }
        };
        
        public static readonly List<FieldType> SupportedFieldTypes = new List<FieldType>
            { FieldType.Boolean, FieldType.Boolean, FieldType.Number, FieldType.Date, FieldType.DateTime, FieldType.String, FieldType.Email, FieldType.Picklist };

        /// <summary>
        /// The six comparison symbols are fixed strings. Contains, NotContains and Starts instead
        /// read the message catalog on every access and fall back to the English text given.
        /// </summary>
        public static string EqualsTo => "=";
        public static string NotEquals => "!=";
        public static string GreaterThan => ">";
        public static string GreaterThanEq => ">=";
        public static string LessThan => "<";
        public static string LessThanEq => "<=";
        public static string Contains => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_CONTAINS, MessageCatalogConstants.MSG_CAT_VIEW, "contains");
        public static string NotContains => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_DOES_NOT_CONTAIN, MessageCatalogConstants.MSG_CAT_VIEW, "does not contain");
        public static string Starts => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_STARTS_WITH, MessageCatalogConstants.MSG_CAT_VIEW, "starts with");

        /// <summary>
        /// Cache of table display names, keyed by the only table names GetLocalizedTableName will
        /// resolve. An empty value means the label has not been fetched yet.
        /// </summary>
        private static Dictionary<string, string> _objTableName = new Dictionary<string, string> {
            { "account__v", string.Empty },
            { "address__v", string.Empty },
            { "tsf__v", string.Empty},
            { "child_account__v", string.Empty},
            { "childaccount_tsf__v", string.Empty},
            { "mc_cycle_plan_target__v", string.Empty},
            { "mc_cycle_plan_channel__v", string.Empty },
            { "mc_cycle_plan_product__v", string.Empty }
        };

        /// <summary>
        /// Ordinal comparison makes membership case-sensitive.
        /// </summary>
        private static readonly HashSet<string> ValidMccpTableNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "mc_cycle_plan_target__v",
            "mc_cycle_plan_channel__v",
            "mc_cycle_plan_product__v"
        };

        /// <summary>
        /// Maps localized operator label to the operator shown in the filter. For the three text
        /// operators the key and the value are the same localized string. Labels are read once when
        /// this initializer runs, so a catalog change takes effect only after
        /// RefetchLocalizedStrings. Dictionary.Add throws if two labels come out identical.
        /// </summary>
        private static Dictionary<string, string> _operatorSymbolAndLocalized = new Dictionary<string, string> {
            { localizedEqualsTo, EqualsTo },
            { localizedNotEquals, NotEquals },
            { localizedGreaterThan, GreaterThan },
            { localizedGreaterThanEq, GreaterThanEq },
            { localizedLessThan, LessThan },
            { localizedLessThanEq, LessThanEq },
            { localizedContains, Contains },
            { localizedNotContains, NotContains },
            { localizedStarts, Starts },
        };

        private static string localizedEqualsTo => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_EQUALS, MessageCatalogConstants.MSG_CAT_VIEW, "equals");
        private static string localizedNotEquals => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_NOT_EQUALS, MessageCatalogConstants.MSG_CAT_VIEW, "not equal to");
        private static string localizedGreaterThan => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_GREATER_THAN, MessageCatalogConstants.MSG_CAT_VIEW, "greater than");
        private static string localizedGreaterThanEq => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_GREATER_THAN_EQUAL, MessageCatalogConstants.MSG_CAT_VIEW, "greater or equal");
        private static string localizedLessThan => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_LESS_THAN, MessageCatalogConstants.MSG_CAT_VIEW, "less than");
        private static string localizedLessThanEq => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_LESS_THAN_EQUAL, MessageCatalogConstants.MSG_CAT_VIEW, "less or equal");
        private static string localizedContains => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_CONTAINS, MessageCatalogConstants.MSG_CAT_VIEW, "contains");
        private static string localizedNotContains => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_DOES_NOT_CONTAIN, MessageCatalogConstants.MSG_CAT_VIEW, "does not contain");
        private static string localizedStarts => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OPR_STARTS_WITH, MessageCatalogConstants.MSG_CAT_VIEW, "starts with");


        /// <summary>
        /// Picks the sidebar filter control for a field. Email and String share the text control,
        /// and Date and DateTime both get the date-only control. Any field type not listed here
        /// returns null, and callers must handle that.
        /// </summary>
        public static SidebarFilterBaseType GetSidebarFilterType(FieldType ctrlType, string tableName, string propertyName)
        {
            switch (ctrlType)
            {
                case FieldType.Boolean:
                    return new SidebarCheckBoxType(tableName, propertyName);
                case FieldType.Email:
                case FieldType.String:
                    return new SidebarTextType(tableName, propertyName);
                case FieldType.Number:
                    return new SidebarDecimalType(tableName, propertyName);
                case FieldType.Date:
                    return new SidebarDateOnlyType(tableName, propertyName);
                case FieldType.DateTime:
                    return new SidebarDateOnlyType(tableName, propertyName);
                case FieldType.Picklist:
                {
                    // if is multi value -> return multi select type
                    var metadata = MetadataProvider.GetObjectField(propertyName, tableName);
                    // A null metadata result, or a Multivalue that is false or null, falls through
                    // to the single-select picklist.
                    if (metadata?.Multivalue == true)
                    {
                        return new SidebarPickListMultiSelectionsType(tableName, propertyName);
                    }

                    return new SidebarPickListType(tableName, propertyName);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true only for the three cycle-plan tables, with exact case. For example,
        /// "mc_cycle_plan_target__v" gives true, while "MC_CYCLE_PLAN_TARGET__V", null or
        /// whitespace give false.
        /// </summary>
        public static bool IsValidMccpTableName(string tableName)
        {
            return !string.IsNullOrWhiteSpace(tableName) && ValidMccpTableNames.Contains(tableName);
        }

        /// <summary>
        /// Resolves a display name only for keys of _objTableName; any other name returns an empty
        /// string. tableName must not be null, because ContainsKey is called on it. Two
        /// child-account tables first try a fixed catalog key and return that text uncached when it
        /// is non-empty. Otherwise the cached label is used, or the metadata describe label is
        /// fetched and cached.
        /// </summary>
        public static string GetLocalizedTableName(string tableName)
        {
            var localizedTableName = string.Empty;

            if (_objTableName.ContainsKey(tableName))
            {
                if (tableName == "child_account__v")
                {
                    // The empty default makes a missing catalog entry fall through to the metadata
                    // label below.
                    localizedTableName = MessageManager.getMessageCatalogWithDefault("LOCATION_CHILD_ACCOUNT", MessageCatalogConstants.MSG_CAT_COMMON, "");

                    if (!string.IsNullOrEmpty(localizedTableName))
                    {
                        return localizedTableName;
                    }
                }
                else if (tableName == "childaccount_tsf__v")
                {
                    localizedTableName = MessageManager.getMessageCatalogWithDefault("LOCATION_TERRITORY_FIELD", MessageCatalogConstants.MSG_CAT_COMMON, "");
                    
                    if (!string.IsNullOrEmpty(localizedTableName))
                    {
                        return localizedTableName;
                    }
                }

                localizedTableName = _objTableName[tableName];

                if (string.IsNullOrEmpty(localizedTableName))
                {
                    // If the describe result or its Label is null, null is cached. IsNullOrEmpty
                    // then treats it as not fetched, so the next call asks the metadata provider
                    // again.
                    localizedTableName = MetadataProvider.GetDescribeObjectResult(tableName)?.Label;
                    _objTableName[tableName] = localizedTableName;
                }
            }

            return localizedTableName;
        }

        /// <summary>
        /// Converts in either direction and returns the first match in enumeration order. With
        /// toLocalizedWithSymbol true, the input is matched against the shown operator: "=" returns
        /// the localized equals label, "equals" by default. With false, the input is a localized
        /// label: "not equal to" returns "!=". Null, empty or unmatched input returns an empty
        /// string.
        /// </summary>
        public static string ConvertOperatorString(string input, bool toLocalizedWithSymbol)
        {
            if (!string.IsNullOrEmpty(input))
            {
                foreach (var operatorSymbol in _operatorSymbolAndLocalized)
                {
                    var key = operatorSymbol.Key;
                    if (toLocalizedWithSymbol)
                    {
                        if (operatorSymbol.Value == input)
                        {
                            return key;
                        }
                    }
                    else if (key == input)
                    {
                        return operatorSymbol.Value;
                    }
                }
            }

            return string.Empty;
        }

        #region BM Opr
        /// <summary>
        /// The double-colon delimiters keep one operator from being a substring of another.
        /// "::gte::" does not contain "::gt::", and "::nc::" does not contain "::c::", so
        /// GetBMOperator's substring search finds the intended one.
        /// </summary>
        private static string BMEqualsTo => "::eq::";
        private static string BMNotEquals => "::ne::";
        private static string BMGreaterThan => "::gt::";
        private static string BMGreaterThanEq => "::gte::";
        private static string BMLessThan => "::lt::";
        private static string BMLessThanEq => "::lte::";
        private static string BMContains => "::c::";
        private static string BMNotContains => "::nc::";
        private static string BMStarts => "::sw::";

        /// <summary>
        /// Public and reassigned by RefetchLocalizedStrings, so callers should read it at the time
        /// of use rather than keep a reference to it.
        /// </summary>
        public static Dictionary<string, string> BMOperatorSymbolToFilterDisplayOperator = new Dictionary<string, string> {
            { BMEqualsTo, EqualsTo },
            { BMNotEquals, NotEquals },
            { BMGreaterThan, GreaterThan },
            { BMGreaterThanEq, GreaterThanEq },
            { BMLessThan, LessThan },
            { BMLessThanEq, LessThanEq },
            { BMContains, Contains },
            { BMNotContains, NotContains },
            { BMStarts, Starts },
        };

        /// <summary>
        /// Exact key lookup: "::lt::" gives "&lt;", and an unknown key gives an empty string.
        /// </summary>
        public static string ConvertBMOperatorToDisplayOperator(string input)
        {
            if (BMOperatorSymbolToFilterDisplayOperator.TryGetValue(input, out var displayOperator))
            {
                return displayOperator;
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds which delimited operator occurs anywhere inside a larger expression. For example,
        /// "amount::gte::5" returns "::gte::". Returns an empty string when none occurs, and input
        /// must be non-null.
        /// </summary>
        public static string GetBMOperator(string input)
        {
            foreach (var operatorSymbol in BMOperatorSymbolToFilterDisplayOperator.Keys)
            {
                if (input.Contains(operatorSymbol))
                    return operatorSymbol;
            }

            return string.Empty;
        }

        public static string ConvertToBMOperator(string oper)
        {
            // Reverse lookup by shown operator: ">=" gives "::gte::". When nothing matches,
            // FirstOrDefault yields a default pair, so the result is null, not an empty string.
            return BMOperatorSymbolToFilterDisplayOperator.FirstOrDefault(x => x.Value == oper).Key;
        }

        #endregion

        /// <summary>
        /// Rebuilds all three dictionaries so labels reflect the catalog at the time of the call.
        /// The BM map is rebuilt too because its text-operator values are localized. Resetting
        /// table names to empty makes GetLocalizedTableName fetch them again.
        /// </summary>
        public static void RefetchLocalizedStrings()
        {
            _operatorSymbolAndLocalized = new Dictionary<string, string> {
                { localizedEqualsTo, EqualsTo },
                { localizedNotEquals, NotEquals },
                { localizedGreaterThan, GreaterThan },
                { localizedGreaterThanEq, GreaterThanEq },
                { localizedLessThan, LessThan },
                { localizedLessThanEq, LessThanEq },
                { localizedContains, Contains },
                { localizedNotContains, NotContains },
                { localizedStarts, Starts },
            };

            BMOperatorSymbolToFilterDisplayOperator = new Dictionary<string, string> {
                { BMEqualsTo, EqualsTo },
                { BMNotEquals, NotEquals },
                { BMGreaterThan, GreaterThan },
                { BMGreaterThanEq, GreaterThanEq },
                { BMLessThan, LessThan },
                { BMLessThanEq, LessThanEq },
                { BMContains, Contains },
                { BMNotContains, NotContains },
                { BMStarts, Starts },
            };

            _objTableName = new Dictionary<string, string> {
                { "account__v", string.Empty },
                { "address__v", string.Empty },
                { "tsf__v", string.Empty},
                { "child_account__v", string.Empty},
                { "childaccount_tsf__v", string.Empty},
                { "mc_cycle_plan_target__v", string.Empty},
                { "mc_cycle_plan_channel__v", string.Empty },
                { "mc_cycle_plan_product__v", string.Empty }
            };
        }
    }
}
