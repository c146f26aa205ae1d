/*
 * Gives four Documented Interest fields their own page-field controls. The section builds a
 * dedicated field config for documented_interest_text__v, scientific_interest__v,
 * interest_category__v and expiration_date__v. That config then maps each of those names to its
 * own control. Names outside the list go through the base behavior at both stages. The page
 * supplies the section type and the Documented Interest view page.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.DocumentedInterest
{
    /// <summary>
    /// Describes Documented Interest Fields
    /// </summary>
    internal class DescribeDocumentedInterestField : DescribeFieldConfig
    {
        /// <summary>
        /// Empty constructor is needed to use in Lazy Loader.
        /// </summary>
        public DescribeDocumentedInterestField() { }

        public DescribeDocumentedInterestField(Field field, DescribeLayoutItem describeLayoutItem, DescribeSectionConfig parentSection) : base(field, describeLayoutItem, parentSection) { }

        /// <inheritdoc/>
        public override TortenexPageField CreateTortenexPageField()
        {
            // Each of the four names maps to its own control, and other names fall back to the
            // base control. This list must match the one in the section's
            // CreateDescribeFieldConfig. A name that appears in only one of the two lists ends up
            // with the base control.
            TortenexPageField tortenexPageField = DefnField.Name switch
            {
                "documented_interest_text__v" => new SeltaVo.View.DocumentedInterest.DIDocumentedInterestTextPageField(this),
                "scientific_interest__v" => new SeltaVo.View.DocumentedInterest.DIScientificInterestPageField(this),
                "interest_category__v" => new SeltaVo.View.DocumentedInterest.DIInterestCategoryPageField(this),
                "expiration_date__v" => new SeltaVo.View.DocumentedInterest.DIExpirationDatePageField(this),
                _ => base.CreateTortenexPageField(),
            };
            return tortenexPageField;
        }
    }

    /// <summary>
    /// Describes Documented Interest Page
    /// </summary>
    internal class DescribeDocumentedInterestPage : DescribePageConfigBase
    {
        public DescribeDocumentedInterestPage(string objectName, string objectType, DescribeLayout layout, bool viewMode) : base(objectName, objectType, layout, viewMode) { }

       /// <inheritdoc/>
        protected override DescribeSectionConfig CreateSectionConfig(DescribeLayoutSection section)
        {
            // Sections on this page use the Documented Interest section, so the four fields get
            // the dedicated config.
            return new DescribeDocumentedInterestSection(this, section);
        }

        /// <inheritdoc/>
        public override TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            // Always returns the Documented Interest view page built from this config.
            return new SeltaVo.View.DocumentedInterest.VDocumentedInterestPage(this);
        }
    }

    /// <summary>
    /// Describes Documented Interest Section
    /// </summary>
    internal class DescribeDocumentedInterestSection : DescribeSectionConfig
    {
        public DescribeDocumentedInterestSection() { }

        public DescribeDocumentedInterestSection(DescribePageConfigBase parentPage, DescribeLayoutSection describeLayoutSection) : base(parentPage, describeLayoutSection) { }

        /// <inheritdoc/>
        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section)
        {
            // Only these four names get the dedicated field config; every other field uses the
            // base config. The field config's own switch then picks the specific control for each
            // name.
            DescribeFieldConfig retField = field.Name switch
            {
                "documented_interest_text__v" or "scientific_interest__v" or "interest_category__v" or "expiration_date__v"
                    => new DescribeDocumentedInterestField(field, item, section),
                _ => base.CreateDescribeFieldConfig(field, item, section),
            };
            return retField;
        }

        /// <inheritdoc/>
        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            // Renders the section as the Documented Interest section view.
            return new SeltaVo.View.DocumentedInterest.DocumentedInterestSection(tortenexPage, this);
        }


    }
}
