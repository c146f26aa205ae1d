/*
 * Describes one event layout record, bound to em_event_layout__v by the constructor, as a set of
 * string fields whose setters all go through the inherited SetProperty. Most fields hold raw
 * stored text. The one derived member turns the semicolon-separated visible_buttons__v text into a
 * normalized list of tokens each time it is read. Unlike most sibling models, every backing field
 * here starts null rather than empty, so code reading a fresh layout must allow for null strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.Model.EM
{
    public class MEMEventLayout : MEMObject
    {
        public MEMEventLayout()
        {
            this.SObjName = "em_event_layout__v";
        }

        /// <summary>
        /// Member names are spelled exactly as the text values, so ToString() on a member gives the
        /// string to compare with.
        /// </summary>
        public enum ObjectType
        {
            event_layout__v,
            related_object_layout__v
        }

        public string application_profile__v
        {
            get { return _application_profile__v; }
            set { SetProperty(ref _application_profile__v, value); }
        }

        public string country_override__v
        {
            get { return _country_override__v; }
            set { SetProperty(ref _country_override__v, value); }
        }

        public string event_configuration__v
        {
            get { return _event_configuration__v; }
            set { SetProperty(ref _event_configuration__v, value); }
        }

        public string event__v
        {
            get { return _event__v; }
            set { SetProperty(ref _event__v, value); }
        }

        public string event_layout__v
        {
            get { return _event_layout__v; }
            set { SetProperty(ref _event_layout__v, value); }
        }

        public string event_object_name__v
        {
            get { return _event_object_name__v; }
            set { SetProperty(ref _event_object_name__v, value); }
        }

        public string event_status__v
        {
            get { return _event_status__v; }
            set { SetProperty(ref _event_status__v, value); }
        }

        public string event_team_role__v
        {
            get { return _event_team_role__v; }
            set { SetProperty(ref _event_team_role__v, value); }
        }

        public string expense_estimate_layout__v
        {
            get { return _expense_estimate_layout__v; }
            set { SetProperty(ref _expense_estimate_layout__v, value); }
        }

        public string expense_header_layout__v
        {
            get { return _expense_header_layout__v; }
            set { SetProperty(ref _expense_header_layout__v, value); }
        }

        public string expense_line_layout__v
        {
            get { return _expense_line_layout__v; }
            set { SetProperty(ref _expense_line_layout__v, value); }
        }

        public string expense_related_section_fields__v
        {
            get { return _expense_related_section_fields__v; }
            set { SetProperty(ref _expense_related_section_fields__v, value); }
        }

        public string help_text__v
        {
            get { return _help_text__v; }
            set { SetProperty(ref _help_text__v, value); }
        }

        public string page_layout__v
        {
            get { return _page_layout__v; }
            set { SetProperty(ref _page_layout__v, value); }
        }

        public string referenced_object_type__v
        {
            get { return _referenced_object_type__v; }
            set { SetProperty(ref _referenced_object_type__v, value); }
        }

        /// <summary>
        /// Holds the raw text that VisibleButtonsList parses, so setting it changes what that list
        /// returns on its next read.
        /// </summary>
        public string visible_buttons__v
        {
            get { return _visible_buttons__v; }
            set { SetProperty(ref _visible_buttons__v, value); }
        }

        /// <summary>
        /// Rebuilt on every read, so it always reflects the current visible_buttons__v. Null, empty
        /// or whitespace-only text gives an empty list. Otherwise the text is split on ';', each
        /// piece is trimmed and lower-cased, and pieces left empty are dropped. Example: "Edit;
        /// ;SUBMIT;;" splits to "Edit", " " and "SUBMIT", which become "edit", "" and "submit", and
        /// the final filter leaves "edit" and "submit". Order and duplicates are kept.
        /// </summary>
        public IReadOnlyList<string> VisibleButtonsList => visible_buttons__v switch {
                    var a when string.IsNullOrWhiteSpace(a) => new List<string>(),
                    _ => visible_buttons__v.Split(';', System.StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => s.Trim().ToLowerInvariant())
                        .Where(s => !string.IsNullOrEmpty(s))
                        .ToList()
                };

        /// <summary>
        /// No initializers, so each of these fields starts null until it is set.
        /// </summary>
        private string _application_profile__v;
        private string _country_override__v;
        private string _event_configuration__v;
        private string _event__v;
        private string _event_layout__v;
        private string _event_object_name__v;
        private string _event_status__v;
        private string _event_team_role__v;
        private string _expense_estimate_layout__v;
        private string _expense_header_layout__v;
        private string _expense_line_layout__v;
        private string _expense_related_section_fields__v;
        private string _help_text__v;
        private string _page_layout__v;
        private string _referenced_object_type__v;
        private string _visible_buttons__v;
    }
}
