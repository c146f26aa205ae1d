using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.EM;

namespace SeltaVo.View.Metadata.EM
{
    /// <summary>
    /// Provides static methods to simplify fluent configuration of layout rules.
    /// </summary>
    internal static class LayoutRules
    {
        /// <summary>
        /// Always applies the rule (no predicate).
        /// </summary>
        public static DescribeLayoutRule Always()
        {
            // The predicate ignores its argument, so the rule applies to every object, including
            // null.
            return If(_ => true);
        }

        /// <summary>
        /// Never applies the rule.
        /// </summary>
        public static DescribeLayoutRule Never()
        {
            // Still builds an active rule, but its predicate never matches, so its hidden,
            // required and read-only lists never take effect.
            return If(_ => false);
        }

        /// <summary>
        /// Begin a rule only when the predicate returns true.
        /// </summary>
        /// <param name="predicate">Function that receives the vault object (or page) and returns bool.</param>
        public static DescribeLayoutRule If(Predicate<object> predicate)
        {
            // Every rule starts active; the field lists are filled later by the chained extension
            // calls.
            return new DescribeLayoutRule
            {
                Status = "active__v",
                Predicate = predicate
            };
        }

        /// <summary>
        /// Adds field names that should be hidden when this rule is active.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="fieldsToHide">Field names to hide.</param>
        public static DescribeLayoutRule HideFields(this DescribeLayoutRule rule, params string[] fieldsToHide)
        {
            // Appends rather than replaces, so chained HideFields calls accumulate; duplicates are
            // kept as given.
            rule.FieldsToHide = [.. rule.FieldsToHide, .. fieldsToHide];
            return rule;
        }

        /// <summary>
        /// Adds field names that should be considered required when this rule is active.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="requiredFields">Field names that become required.</param>
        public static DescribeLayoutRule Require(this DescribeLayoutRule rule, params string[] requiredFields)
        {
            // Appends to any required fields already on the rule, so repeated Require calls add
            // up.
            rule.DisplayedAsRequiredFields = [.. rule.DisplayedAsRequiredFields, .. requiredFields];
            return rule;
        }

        /// <summary>
        /// Adds field names that should be displayed as read-only when this rule is active.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="readOnlyFields">Field names that become read-only.</param>
        public static DescribeLayoutRule ReadOnly(this DescribeLayoutRule rule, params string[] readOnlyFields)
        {
            // Appends to the existing read-only list; calling ReadOnly twice keeps both sets of
            // names.
            rule.DisplayedAsReadOnlyFields = [.. rule.DisplayedAsReadOnlyFields, .. readOnlyFields];
            return rule;
        }
    }

    /// <summary>
    /// Describe section to be used to configure Event Team Member page
    /// </summary>
    internal class DescribeEMEventTeamMemberSection : DescribeSectionConfig
    {
        /// <summary>
        /// Fields forced to required in edit mode, but only when the parent page reports a team
        /// member type field.
        /// </summary>
        private static readonly HashSet<string> _requiredFieldNames =
        [
            "team_member_type__v",
            "team_member__v",
            "group_name__v",
            "first_name__v",
            "last_name__v"
        ];

        /// <summary>
        /// Fields locked in edit mode whatever the parent page reports; this check runs before the
        /// required check.
        /// </summary>
        private static readonly HashSet<string> _readOnlyFieldNames =
        [
            "event__v",
            "mobile_created_datetime__v",
            "mobile_last_modified_datetime__v"
        ];

        public DescribeEMEventTeamMemberSection(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection) : base(parentPage, describeLayoutSection)
        {
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            DescribeFieldConfig retField = base.CreateDescribeFieldConfig(field, item, section);
            // Only edit mode is adjusted, and a field the base already marked read-only is left
            // untouched, so it can never be made required here.
            if (IsEditMode && !retField.ReadOnly)
            {
                // Read-only wins: a name in both sets would be locked, never required.
                if (_readOnlyFieldNames.Contains(field.Name))
                {
                    retField.ReadOnly = true;
                }
                else if (_requiredFieldNames.Contains(field.Name) && ((DescribeEMEventTeamMemberPage)ParentPage).HasTeamMemberTypeField)
                {
                    retField.Required = true;
                }
            }

            return retField;
        }
    }

    /// <summary>
    /// Modal page configuration that shows the given fields as read-only
    /// in a single section.
    /// </summary>
    public class DescribeEMObjectModalPageConfig : DescribePageConfigBase
    {
        /// <summary>
        /// Passes true as the last base argument, the same slot other pages fill with their
        /// viewMode, so this page is built in that mode.
        /// </summary>
        public DescribeEMObjectModalPageConfig(string objectName, string objectType, List<string> fieldsToShow)
            : base(objectName, objectType, CreateCustomLayout(fieldsToShow), true)
        {
            Init();
        }

        /// <summary>
        /// The override is empty, so no detail buttons are created for this page.
        /// </summary>
        protected override void InitLegacyDetailButtons() {/*Buttons are not needed on a modal page*/}

        private static DescribeLayout CreateCustomLayout(List<string> fieldsToShow)
        {
            // One section, one read-only item per name, in the order given; an empty list gives a
            // section with no items.
            var section = new DescribeLayoutDetailSection
            {
                Title = CommonMessageManager.PageLayoutTitleMessage,
                Items = [.. fieldsToShow.Select(f => new DescribeLayoutItem
                {
                    Field = f,
                    Type = LayoutComponentType.Field,
                    ReadOnly = true
                })]
            };

            // An empty rule list means no layout rule can hide or require any of these fields.
            return new DescribeLayout
            {
                Sections = [section],
                Rules = []
            };
        }
    }
}
