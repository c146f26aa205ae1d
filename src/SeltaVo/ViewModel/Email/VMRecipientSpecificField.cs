/*
 * Tracks recipient-specific field answers for one account. The constructor takes the mapping list
 * and the required field names. RField entries keyed by field name sit in the FieldsResponses
 * dictionary, which is changed in place, and RaiseInitChanges notifies bindings about it.
 * RsfFieldsIncomplete checks each required name against its combo box selection, sets that entry's
 * Required flag and returns the fields still missing.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Email
{
    public class VMRecipientSpecificField : TortenexObservableObject
    {
        public VMCallReport CallReportSendEmail { get; set; }
        public MAccount Account;
        public List<KeyValuePair<String, String>> Results = new List<KeyValuePair<String, String>>();
        public List<String> RsfRequiredFields = new List<String>();
        private Dictionary<string, RField> _FieldsResponses = new Dictionary<string, RField>();

        public Dictionary<string, RField> FieldsResponses
        {
            get
            {
                return _FieldsResponses;
            }
            set
            {
            }
        }

        private SolidColorBrush _FieldForeground;

        public SolidColorBrush FieldForeground
        {
            get
            {
                return _FieldForeground;
            }
            set
            {
                _FieldForeground = value;
                RaisePropertyChanged("FieldForeground");
            }
        }

        public void RaiseInitChanges()
        {
            RaisePropertyChanged("FieldsResponses");
        }

        public VMRecipientSpecificField(MAccount account, List<KeyValuePair<String, String>> mappings, List<String> requiredFields)
        {
            this.Account = account;
            Results = mappings;
            RsfRequiredFields = requiredFields;
        }

        /// <summary>
        /// Returns false when at least one required field is unanswered and true otherwise,
        /// including when no fields are required. The out list is always assigned.
        /// </summary>
        public Boolean RsfFieldsIncomplete(out List<RField> requiredMissingFields)
        {
            List<RField> newRequiredMissingFields = new List<RField>();
            if (RsfRequiredFields.Count > 0)
            {
                foreach (String field in RsfRequiredFields)
                {
                    RField tempField = null;
                    // A required name with no dictionary entry is skipped, so it is neither
                    // counted as missing nor flagged.
                    if (FieldsResponses.TryGetValue(field, out tempField))
                    {
                        // A field counts as unanswered when the selected item is not a
                        // PicklistEntry or its Label is null or empty. For required ["A","B"]
                        // where A shows "Yes" and B has no selection: A.Required becomes false,
                        // B.Required becomes true, the list is [B] and the method returns false.
                        if (string.IsNullOrEmpty((tempField.Cb.SelectedItem as PicklistEntry)?.Label))
                        {
                            // Keeps a field from appearing twice when the same name is listed
                            // twice among the required fields.
                            if (!newRequiredMissingFields.Contains(tempField))
                            {
                                newRequiredMissingFields.Add(tempField);
                            }
                            tempField.Required = true;
                        }
                        else
                        {
                            tempField.Required = false;
                        }
                    }

                }
                requiredMissingFields = newRequiredMissingFields;
                if (newRequiredMissingFields.Count > 0) return false;
            }
            requiredMissingFields = newRequiredMissingFields;
            return true;

        }
    }

    /// <summary>
    /// Links one field definition to its API name, account and UI controls. Required drives how the
    /// field is marked in the view.
    /// </summary>
    public class RField : TortenexObservableObject
    {
        private bool _Required;

        public bool Required
        {
            get { return _Required; }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _Required = value;
                RaisePropertyChanged("Required");
            }
        }

        public Field Field { get; set; }
        public String ApiName { get; set; }
        public Grid FieldGrid { get; set; }
        public ComboBox Cb { get; set; }
        public TextBlock Tb { get; set; }
        public MAccount Account { get; set; }

    }
}
