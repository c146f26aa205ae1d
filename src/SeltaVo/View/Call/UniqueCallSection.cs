using Microsoft.UI.Xaml;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
	/// <summary>
	/// Subclass that contains a collection of unique call fields that are not parent/child.
	/// </summary>
	class UniqueCallSection : CallSection
    {
        /// <summary>
        /// Fields that are in both parent and child mode.
        /// </summary>
        private ISet<string> parentAndChildFields = new HashSet<string>() {
            "call_date__v",
            "call_datetime__v",
            "account__v",
            "name__v",
            "duration__v",
            "account_identifier__v",
        };

        /// <summary>
        /// Fields that show <b>only</b> in parent call mode.
        /// </summary>
        private ISet<string> parentOnlyFields = new HashSet<string>() {
            "address__v",
            "territory__v",
            "call_conflict_status__v",
            "object_type__v",
            "account_plan__v",
        };

        /// <summary>
        /// Fields that show <b>only</b> in child call mode.
        /// </summary>
        private ISet<string> childOnlyFields = new HashSet<string>() {
            "sample_card__v",
            "sample_send_card__v",
            "sample_card_reason__v",
            "supervising_physician__v",
            "credentials__v",
            "preferred_name__v",
            "dea_status__v",
            "sample_status__v"
        };

        public UniqueCallSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr) { }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            // Fields are only built when the section config is a call section and the page is
            // bound to a call report; anything else yields no field.
            if (!(descrField.Parent is DescribeCallSectionConfig callSection)
                || !(this.ParentPage.DataContext is VMCallReport model))
            {
                return null;
            }
            bool addToChildOnlyList = false;
            // A field qualifying for child mode is also queued for each attendee, but only on a
            // group call, so single calls never fill ChildVMFields.
            if (ShowFieldInChildCallMode(callSection, descrField))
            {
                if (model.IsGroupCall())
                {
                    addToChildOnlyList = true;
                }
            } // Hide parent/child fields in child call mode.
            else if (model.IsChildCallMode)
            {
                return null;
            }

            if (model.IsGroupUnique)
            {
                // In mass detail mode the whole group unique section is suppressed unless it holds
                // one of the record detail only control types.
                if (model.IsMassDetailMode && !DescribeSection.ContainsControlType(DescribeSection.DescrSection.Name, CallControlSection.zvodRecordDetailOnlyControlTypes))
                {
                    return null; // just hide the section because the zvod_ fields don't exist in the calls2_vod call object.
                }

                // Group unique section should only show attendee specific fields.
                if (this.childOnlyFields.Contains(descrField.DescribeField.DefnField.Name) ||
                    descrField.DescribeField.DefnField.Name.StartsWith("zvod_ads_"))
                {
                    if (addToChildOnlyList)
                    {
                        model.ChildVMFields.Add(new VMField(descrField));
                    }
                    return null;
                }
            }

            // The base call may return null, so every later use of the result checks for null
            // first.
            TortenexPageField tortenexPageField = base.CreateTortenexPageField(descrField);
            if (model.IsChildCallMode)
            {
                // Parent only and zvod_adp_ fields stay visible to an attendee but cannot be
                // edited there, since they belong to the whole call.
                if (parentOnlyFields.Contains(descrField.DescribeField.DefnField.Name) ||
                    descrField.DescribeField.DefnField.Name.StartsWith("zvod_adp_"))
                {
                    if (tortenexPageField != null)
                    {
                        tortenexPageField.VMField.ReadOnly = true;
                    }
                }    
            }

            // Only fields that were built and are displayed go to ChildVMFields; a null or hidden
            // field is skipped.
            if (addToChildOnlyList && tortenexPageField?.DisplayNone == false)
            {
                model.ChildVMFields.Add(tortenexPageField.GetVMField());
            }

            return tortenexPageField;
        }

        internal override void InitControls()
        {
            if (this.ParentPage.DataContext is VMCallReport model && model.IsChildCallMode)
            {
                // In child call mode, Unique field sections should contain tsf presentation acc fields from the parent.
                DescribeSectionConfig section = this.DescribeSection;
                // Only an account-bearing section on a call page pulls in the shared person and
                // attendee fields, so they appear once.
                if (section is DescribeCallSectionConfig callSection && callSection.ContainsAccountField
                    && this.DescribeSection.ParentPage is DescribeCallPageConfig page)
                {
                    if (page.UniquePersonFields != null || page.AttendeeSpecificFields != null)
                    {
                        // Either entry may be null; the ordering and flattening below treat a null
                        // section as sorting last with no fields.
                        var sections = new List<DescribeCallSectionConfig>() {
                                page.UniquePersonFields,
                                page.AttendeeSpecificFields,
                            };

                        // The section's own fields come first, then the two shared sections by
                        // sorting index, a missing index counting as int.MaxValue.
                        CreatePageFields(this.DescribeSection.PageFields.Concat(sections.OrderBy(x => x?.DescrSection?.SortingIndex ?? int.MaxValue)
                            .SelectMany(x => x?.PageFields ?? new List<DescribeBaseConfig>())).ToList());

                        return;
                    }
                }
            }

            CreatePageFields(this.DescribeSection.PageFields);
        }

        /// <summary>
        /// Returns whether or not to render this unique section.
        /// </summary>
        internal override Visibility ToRender()
        {
            if (!(ParentPage.DataContext is VMCallReport model))
            {
                return Visibility.Collapsed; // Nothing to show.
            }

            // In child mode the shared sections are collapsed because their fields were merged
            // into the account section, and other sections show only if they built at least one
            // field.
            if (model.IsChildCallMode)
            {
                string descrName = DescribeSection.DescrSection.Name;
                if (descrName == "attendee_specific_fields__c" ||
                    descrName == "unique_person_fields_vod__c")
                {
                    // Within child-parent hierarchy, attendee specific fields and specialty fields, i.e. credentials, are sent in over a unique_person_fields__c section.
                    return Visibility.Collapsed; // We don't actually want to show this section in child mode.
                }

                // Hide section.
                return PageFields.Count <= 0 ? Visibility.Collapsed : Visibility.Visible;
            }

            // Process as usual if parent unique section and entity/attendee level settings are OFF.
            if (model.IsGroupCall() && DescribeSection.DescrSection.Name.Equals("unique_person_fields_vod__c"))
            {
                // Call has been checked out in the call list, we don't want to display the unique section at the presentation level.
                return Visibility.Collapsed;
            }
            return base.ToRender();
        }

        /// <summary>
        /// Returns whether this field should be added to ChildVMFields, to be populated via VAF. Or if field should be added to parentAndChildFields, to be prepopulated via parent call mode.
        ///
        /// Basically, we want to save/populate presentation acc fields for each attendee.
        /// </summary>
        private bool ShowFieldInChildCallMode(DescribeCallSectionConfig callSection, DescribeFieldConfig descrField)
        {
            bool b1 = callSection.DescrSection.Name == "attendee_specific_fields__c";
            bool b2 = callSection.DescrSection.Name.Equals("unique_person_fields_vod__c");
            // A field qualifies when its section is an attendee section, or by exact name, or by
            // the zvod_acc_ or zvod_tsf_ prefix.
            if (!(b1 || b2 || parentAndChildFields.Contains(descrField.DescribeField.DefnField.Name)
                || descrField.DescribeField.DefnField.Name.StartsWith("zvod_acc_")
                || descrField.DescribeField.DefnField.Name.StartsWith("zvod_tsf_")))
            {
                return false;
            }

            // Do not prepopulate, or save adhoc fields on attendees.
            if (descrField.DescribeField.DefnField.Name.StartsWith("zvod_adp_"))
            {
                return false;
            }

            return true;
        }
    }
}
