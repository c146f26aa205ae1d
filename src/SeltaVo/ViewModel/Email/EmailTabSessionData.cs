using System.Collections.Generic;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Element holding tab-specific email data.
    /// </summary>
    public class EmailTabSessionData
    {
        /// <summary>
        /// Dictionary mapping email modes to email ids.
        /// </summary>
        private readonly Dictionary<EmailSelectorBarMode, string> _selectedEmailIds = new Dictionary<EmailSelectorBarMode, string>();

        /// <summary>
        /// Gets or sets the email selector bar mode.
        /// </summary>
        public EmailSelectorBarMode SelectedMode { get; set; }

        /// <summary>
        /// Gets the email id for a given mode, if stored.
        /// </summary>
        public string GetSelectedEmailId(EmailSelectorBarMode mode)
            => _selectedEmailIds.TryGetValue(mode, out string id)
            ? id
            : null;

        /// <summary>
        /// Sets the email id for a given mode.
        /// </summary>
        public void SetSelectedEmailId(EmailSelectorBarMode mode, string id)
        {
            // Setting an id for a mode replaces any earlier one; storing null makes
            // GetSelectedEmailId return null, the same as a mode that was never set.
            _selectedEmailIds[mode] = id;
        }
    }
}
