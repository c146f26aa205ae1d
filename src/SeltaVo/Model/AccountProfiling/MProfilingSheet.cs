/*
 * Holds one profiling sheet as string and integer fields assigned through the inherited
 * SetProperty. The template it belongs to is in profiling_template__v and its owner is in
 * ownerid__v. IsOwnedByCurrentUser compares that owner with the logged-in user's id on each read,
 * so its result follows whoever is logged in at that moment.
 */
using SeltaVo.ViewModel;

namespace SeltaVo.Model.AccountProfiling
{
    /// <summary>
    /// Profiling sheet record filled by a user for a template; ownership decides whether it blocks
    /// the template.
    /// </summary>
    public class MProfilingSheet : SObject
    {
        #region Private Variables
        private string _comment__v;
        private string _lifecycle__v;
        private string _stage__sys;
        private string _state__v;
        /// <summary>
        /// This is a plain int, so it reads 0 until a value is set.
        /// </summary>
        private int _number_of_changes__v;
        private string _ownerid__v;
        /// <summary>
        /// The template's visibility check reads this status; only the value submitted__v on a
        /// sheet owned by the current user hides the template.
        /// </summary>
        private string _profiling_sheet_status__v;
        private string _profiling_template__v;
        #endregion Private Variables

        #region Constructor
        /// <summary>
        /// The object name is fixed when the instance is built, so every sheet carries the same
        /// name.
        /// </summary>
        public MProfilingSheet()
        {
            this.SObjName = "profiling_sheet__v";
        }
        #endregion Constructor

        #region Public Properties
        public string comment__v
        {
            get => _comment__v;
            set => this.SetProperty(ref _comment__v, value, nameof(comment__v));
        }
        public string lifecycle__v
        {
            get => _lifecycle__v;
            set => this.SetProperty(ref _lifecycle__v, value, nameof(lifecycle__v));
        }
        public string stage__sys
        {
            get => _stage__sys;
            set => this.SetProperty(ref _stage__sys, value, nameof(stage__sys));
        }
        public string state__v
        {
            get => _state__v;
            set => this.SetProperty(ref _state__v, value, nameof(state__v));
        }
        public int number_of_changes__v
        {
            get => _number_of_changes__v;
            set => this.SetProperty(ref _number_of_changes__v, value, nameof(number_of_changes__v));
        }
        public string ownerid__v
        {
            get => _ownerid__v;
            set => this.SetProperty(ref _ownerid__v, value, nameof(ownerid__v));
        }
        public string profiling_sheet_status__v
        {
            get => _profiling_sheet_status__v;
            set => this.SetProperty(ref _profiling_sheet_status__v, value, nameof(profiling_sheet_status__v));
        }
        public string profiling_template__v
        {
            get => _profiling_template__v;
            set => this.SetProperty(ref _profiling_template__v, value, nameof(profiling_template__v));
        }

        /// <summary>
        /// The comparison is ordinal string equality, so ids that differ only in case do not match;
        /// for example, owner "U1" and login id "u1" give false.
        /// </summary>
        public bool IsOwnedByCurrentUser
        {
            // With no logged-in user this compares null with the owner, so a sheet with a null
            // owner counts as owned.
            get => MUser.LoginUser?.id == ownerid__v;
        }
        #endregion Public Properties
    }
}
