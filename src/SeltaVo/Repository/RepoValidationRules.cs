/*
 * Builds and caches validation rules for each object name from its metadata description, covering
 * both object-level rules and the rules attached to each object type. Each rule's expression is
 * parsed; a parse failure is logged and the rule is kept with ParsedOK false. A settings flag,
 * read once, can turn all rules off, and Clear drops both the cache and that flag so that the next
 * call reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Settings;
using SeltaVo.Service;
using SeltaVo.Validation;

namespace SeltaVo.Repository
{
    internal class RepoValidationRules
    {
        /// <summary>
        /// Rules per object name; an empty list causes a reload on the next request.
        /// </summary>
        static Dictionary<string, List<ValidationRule>> _validationCache = new Dictionary<string, List<ValidationRule>>();
        /// <summary>
        /// Null means the disable setting has not been read yet; it is read on first use and then
        /// kept until Clear.
        /// </summary>
        static bool? _validationDisabled = null;

        private static IMetadataProvider MetadataProvider
        {
            get => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        }

        public static List<ValidationRule> GetValidationRules(string objectName, string fieldName = null)
        {
            // When rules are disabled, or no object name is given, callers get an empty list and
            // the metadata is never read.
            if (_validationDisabled == null)
                _validationDisabled = TortenexSettings.GetBooleanWithDefault("disable_validation_rules__v", false);
            if (_validationDisabled.Value || objectName.IsNothing())
                return new List<ValidationRule>();
            if (!_validationCache.ContainsKey(objectName))
                _validationCache[objectName] = new List<ValidationRule>();
            // Rules are built when the cached list is empty, so an object whose description yields
            // no rules is described again on every call.
            if (!_validationCache[objectName].Any())
            {
                List<ValidationRule> rules = new List<ValidationRule>();
                var desc = MetadataProvider.GetDescribeObjectResult(objectName);
                if (desc != null)
                {
                    // Object-level rules get an empty object type id, and a null rule array is
                    // treated as empty.
                    foreach (var rule in desc.MetadataValidationRules ?? Array.Empty<global::Metadata.SeltaVo.Metadata.VaultObject.MetadataValidationRule>())
                        rules.Add(PopulateDataForValidationRule(objectName, rule));
                    // Rules under each object type carry that type's id so they can be told apart
                    // from object-level rules.
                    foreach (var objType in desc.ObjectTypes ?? Array.Empty<global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType>())
                        rules.AddRange(objType.MetadataValidationRules.Select(rule => PopulateDataForValidationRule(objectName, rule, objType.Id)));
                }
                _validationCache[objectName] = rules;
            }

            List<ValidationRule> validations = new List<ValidationRule>();
            if (_validationCache.ContainsKey(objectName))
            {
                // Without a field name every rule is returned; otherwise only rules whose first
                // error location equals the field, and either way in a new list so callers cannot
                // change the cache.
                validations = fieldName.IsNothing() ? _validationCache[objectName].ToList() : _validationCache[objectName].Where(x => x.AssignedField == fieldName).ToList();
            }
            return validations;
        }

        /// <summary>
        /// The first error location becomes AssignedField, or an empty string when there is none.
        /// </summary>
        private static ValidationRule PopulateDataForValidationRule(string objectName, global::Metadata.SeltaVo.Metadata.VaultObject.MetadataValidationRule offlineValidation, string objectTypeId = null)
        {
            ValidationRule rule = new ValidationRule {
                AssignedField = offlineValidation.ErrorLocations.Any() ? offlineValidation.ErrorLocations[0] : string.Empty,
                ErrorLocations = offlineValidation.ErrorLocations.ToList(),
                RuleName = offlineValidation.Name,
                RuleLabel = offlineValidation.Label,
                ErrorMsg = offlineValidation.ErrorMessage,
                RuleText = offlineValidation.ValidationExpression,
                AssignedObjectTypeId = objectTypeId ?? string.Empty
            };
            // Parsing happens once when the cache is built, so evaluation later reuses the parsed
            // expression.
            try
            {
                rule.Rule = ParsingEngine.ParseValidationString(offlineValidation.ValidationExpression);
                rule.ParsedText = rule.Rule.ParsedExpression();
                rule.ParsedOK = true;
            }
            catch (Exception ex)
            {
                // A failure is logged with the object and rule name, and the rule is still
                // returned, so one bad expression does not stop the others from loading.
                ActivityLog.updateActionLog("VALIDATION_RULE_ERROR", objectName, offlineValidation.Name, "Parsing Error :" + ex.ToString(), null, rule.RuleName);
                rule.ParsedOK = false;
            }
            return rule;
        }

        /// <summary>
        /// The next GetValidationRules call reads the disable setting again and rebuilds rules from
        /// the metadata.
        /// </summary>
        public static void Clear()
        {
            _validationCache = new Dictionary<string, List<ValidationRule>>();
            _validationDisabled = null;
        }
    }
}
