namespace SeltaVo.Model
{
    /// <summary>
    /// Child account link whose Yes/No primary text may be given from outside the user's territory.
    /// </summary>
    public class MChildAccountGAB : MChildAccount
    {
        private string _primary__v;

        public override string primary__v
        {
            get
            {
                // Outside the territory, the assigned value is shown. Inside it, the value comes
                // from IsPrimary.
                if (!this.IsInsideTerritory)
                {
                    return _primary__v;
                }

                return base.primary__v;
            }
            set 
            { 
                _primary__v = value; 
            }
        }

        /// <summary>
        /// Flag that tells if the Child Account belongs to the user's territory.
        /// This flag is used when displaying the child account in the UI.
        /// This flag is overwritten in specific cases.
        /// </summary>
        public bool IsInsideTerritory { get; set; } = true;
    }
}
