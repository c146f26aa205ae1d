/*
 * Models an event action record. The constructor binds it to em_event_action__v, and each field
 * keeps its API name and sets through the base SetProperty. Every string field starts as an empty
 * string and the one flag starts as false. An action that nobody has filled therefore reads empty,
 * not null, for these members.
 */
using System;
using System.Linq.Expressions;

namespace SeltaVo.Model.EM
{
    public class MEMEventAction : MEMObject
    {
        public MEMEventAction() : base()
        {
            // Set in the constructor, so the object name is in place before any property is
            // assigned.
            SObjName = "em_event_action__v";
        }

        #region Event Action
        private string _button_name__v = string.Empty;
        public string button_name__v
        {
            get => _button_name__v;
            set => base.SetProperty(ref _button_name__v, value);
        }

        private string _action_type__v = string.Empty;
        public string action_type__v
        {
            get => _action_type__v;
            set => base.SetProperty(ref _action_type__v, value);
        }

        private bool _allow_comments__v = false;
        public bool allow_comments__v
        {
            get => _allow_comments__v;
            set => base.SetProperty(ref _allow_comments__v, value);
        }

        private string _confirmation_message__v = string.Empty;
        public string confirmation_message__v
        {
            get => _confirmation_message__v;
            set => base.SetProperty(ref _confirmation_message__v, value);
        }

        private string _country_override__v = string.Empty;
        public string country_override__v
        {
            get => _country_override__v;
            set => base.SetProperty(ref _country_override__v, value);
        }

        /// <summary>
        /// The starting and ending statuses are plain strings, so no enum restricts which values an
        /// action can move between.
        /// </summary>
        private string _starting_status__v = string.Empty;
        public string starting_status__v
        {
            get => _starting_status__v;
            set => base.SetProperty(ref _starting_status__v, value);
        }

        private string _ending_status__v = string.Empty;
        public string ending_status__v
        {
            get => _ending_status__v;
            set => base.SetProperty(ref _ending_status__v, value);
        }

        /// <summary>
        /// Holds the related configuration as text. MEMEventConfigurationCountry keeps its own
        /// event_configuration__v the same way.
        /// </summary>
        private string _event_configuration__v = string.Empty;
        public string event_configuration__v
        {
            get => _event_configuration__v;
            set => base.SetProperty(ref _event_configuration__v, value);
        }

        private string _vault_workflow__v = string.Empty;
        public string vault_workflow__v
        {
            get => _vault_workflow__v;
            set => base.SetProperty(ref _vault_workflow__v, value);
        }


        #endregion
    }
}
