using SQLite;
using ColumnAttribute = SeltaVo.Model.Schema.ColumnAttribute;

namespace SeltaVo.Model
{
    /// <summary>
    /// Medical discussion stored under its own object name; field handling comes from
    /// MCallDiscussion.
    /// </summary>
    public class MMedicalDiscussion : MCallDiscussion
    {
        public MMedicalDiscussion()
        {
            SObjName = "medical_discussion__v";
        }

        #region Mapped Fields
        // add only DB fields that are not recognized based on alignment, 
        // or fields that are part of outbound changes.  Replace inbound record keys (number/guid) with remote_id.  (helps Vault reduce duplicate data)
        

        [Column("interaction__v", TypeName = nameof(ColumnType.INTERACTION))]

        public string interaction__v { get; set; }
        

        [Column("call2_mobile_id__v", TypeName = nameof(ColumnType.INTERACTION))]
        public string call2_mobile_id__v { get; set; }

        /// <summary>
        /// Filled when the discussion is read, not entered by the user.
        /// </summary>
        private string _user__v = default(string);
        /// <summary>
        /// used for filters.   Internal use only.  Set when an MedicalDiscussion object is read Key: MINTERACTION, Value: user mobile id
        /// </summary>
        [Column("user__v", TypeName = nameof(ColumnType.STRING))]
        public string user__v
        {
            get { return _user__v; }
            set
            {
                if (_user__v != value)
                {
                    _user__v = value;
                    RaisePropertyChanged("user__v");
                }
            }
        }

        private string _person = default(string);

        [Column("person__v", TypeName = nameof(ColumnType.STRING))]
        public string person__v
        {
            get { return _person; }
            set
            {
                if (_person != value)
                {
                    _person = value;
                    RaisePropertyChanged("person__v");
                }
            }
        }

        #endregion

    }
}
