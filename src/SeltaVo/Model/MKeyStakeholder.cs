/*
 * Maps a key stakeholder record with two string id columns: a soft reference to a user role and a
 * master reference to an account plan, each backed by a private field and written through
 * SetProperty.
 */
using SQLite;
using ColumnAttribute = SeltaVo.Model.Schema.ColumnAttribute;

namespace SeltaVo.Model
{
    /// <summary>
    /// Links a user role as stakeholder to an account plan; the account plan is the master record.
    /// </summary>
    public class MKeyStakeholder : SObject
    {
        public MKeyStakeholder()
        {
            // Every new instance is given the key_stakeholder__v object name.
            SObjName = "key_stakeholder__v";
        }

        #region Mapped Fields

        private string _keyStakeholder = default(string);
        [Column("key_stakeholder__v", TypeName = nameof(ColumnType.REFERENCE))]
        [Reference(ReferenceId = "key_stakeholder__vr", RefType = ReferenceType.Soft, TargetObjectName = "user_role__v")]
        public string key_stakeholder__v
        {
            get { return _keyStakeholder; }
            set { SetProperty(ref this._keyStakeholder, value); }
        }

        private string _accountPlan = default(string);
        /// <summary>
        /// Declared as an MD column, unlike the REFERENCE column above.
        /// </summary>
        [Column("account_plan__v", TypeName = nameof(ColumnType.MD))]
        [Reference(ReferenceId = "account_plan__vr", RefType = ReferenceType.Master, TargetObjectName = "account_plan__v")]
        public string account_plan__v
        {
            get { return _accountPlan; }
            set { SetProperty(ref this._accountPlan, value); }
        }

        #endregion
    }
}
