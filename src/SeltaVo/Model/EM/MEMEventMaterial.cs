
/*
 * Models an event material record, bound to em_event_material__v by the constructor. It inherits
 * the event__v link from MEMEventRelatedObject and adds material, template, presentation and
 * print-generation fields. String fields start empty except has_attachment__v, which starts null.
 * Its preferred display name comes from event_material_name__v. A static helper maps the two print
 * template object types to the event actions that generate them and returns null for every other
 * type.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventMaterial : MEMEventRelatedObject
    {
        /// <summary>
        /// The field that ties an event material to its event (event__v), as the print-material
        /// queries filter on.
        /// </summary>
        public const string EventField = "event__v";

        /// <summary>
        /// API names (object and fields) as the lookups and filters write them.
        /// </summary>
        public static class Names
        {
            public const string material = "material__v";
            public const string email_template = "email_template__v";
            public const string clm_presentation = "clm_presentation__v";
        }

        /// <summary>
        /// has_attachment__v is held as a string, not as this enum, so a comparison needs a
        /// member's ToString() form, such as "yes__v".
        /// </summary>
        public enum HasAttachment
        {
            yes__v,
            no__v
        }

        public enum ObjectType
        {
            base__v,
            clm_presentation__v,
            contract__v,
            email_template__v,
            presentation__v,
            print_invitation_template__v,
            print_sign_in_template__v,
            required_attachment__v,
            speaker_presentation__v
        }

        public const string EM_PRINT_GENERATION_STATUS_AWAITING_RENDITION = "awaiting_rendition__v";

        /// <summary>
        /// Feeds event_material_name__v to the inherited display-name logic, so a new material's
        /// preferred name is the empty string until that field is set.
        /// </summary>
        protected override string PreferredDisplayName {
            get => event_material_name__v;
        }

        /// <summary>
        /// Pure mapping with no state. print_invitation_template__v gives generate_invitations__v,
        /// and print_sign_in_template__v gives generate_sign_in__v. Every other type, for example
        /// contract__v or base__v, falls to the discard arm and returns null, so callers must
        /// handle null before acting on the result.
        /// </summary>
        public static MEMEvent.Action? GetGenerateActionForObjectType(ObjectType type)
        {
          return type switch
          {
            ObjectType.print_invitation_template__v => MEMEvent.Action.generate_invitations__v,
            ObjectType.print_sign_in_template__v => MEMEvent.Action.generate_sign_in__v,
            _ => null
          };
        }

        public string base_language_name__v
        {
            get { return _base_language_name__v; }
            set { SetProperty(ref _base_language_name__v, value); }
        }

        public string clm_presentation__v
        {
            get { return _clm_presentation__v; }
            set { SetProperty(ref _clm_presentation__v, value); }
        }

        public string description__v
        {
            get { return _description__v; }
            set { SetProperty(ref _description__v, value); }
        }

        public string email_template__v
        {
            get { return _email_template__v; }
            set { SetProperty(ref _email_template__v, value); }
        }

        public string event_material_name__v
        {
            get { return _event_material_name__v; }
            set { SetProperty(ref _event_material_name__v, value); }
        }

        public string generated_by_em_rule__v
        {
            get { return _generated_by_em_rule__v; }
            set { SetProperty(ref _generated_by_em_rule__v, value); }
        }

        public string material__v
        {
            get { return _material__v; }
            set { SetProperty(ref _material__v, value); }
        }

        public string material_type__v
        {
            get { return _material_type__v; }
            set { SetProperty(ref _material_type__v, value); }
        }

        /// <summary>
        /// A plain bool that starts false, so an unsaved material reads as not used.
        /// </summary>
        public bool material_used__v
        {
            get { return _material_used__v; }
            set { SetProperty(ref _material_used__v, value); }
        }

        public string em_print_generation_status__v
        {
            get { return _em_print_generation_status__v; }
            set { SetProperty(ref _em_print_generation_status__v, value); }
        }

        public string em_print_generation_error__v
        {
            get { return _em_print_generation_error__v; }
            set { SetProperty(ref _em_print_generation_error__v, value); }
        }

        public string subtype__v
        {
            get { return _subtype__v; }
            set { SetProperty(ref _subtype__v, value); }
        }

        public string has_attachment__v {
            get { return _has_attachment__v; }
            set { SetProperty(ref _has_attachment__v, value); }
        }

        public MEMEventMaterial()
        {
            this.SObjName = "em_event_material__v";
        }

        private string _base_language_name__v = string.Empty;
        private string _clm_presentation__v = string.Empty;
        private string _description__v = string.Empty;
        private string _email_template__v = string.Empty;        
        private string _event_material_name__v = string.Empty;
        private string _generated_by_em_rule__v = string.Empty;
        private bool _material_used__v = false;
        private string _material__v = string.Empty;
        private string _material_type__v = string.Empty;
        private string _em_print_generation_status__v = string.Empty;
        private string _em_print_generation_error__v = string.Empty;
        private string _subtype__v = string.Empty;
        /// <summary>
        /// No initializer, so unlike the other fields it starts null, and readers must allow for
        /// null as well as empty text.
        /// </summary>
        private string _has_attachment__v;
    }
}
