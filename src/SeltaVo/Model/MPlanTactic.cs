
/*
 * Holds a `plan_tactic__v` record whose editability combines a calculated check with the base
 * rule. The calculated part is worked out once and then cached for the object's lifetime.
 */
namespace SeltaVo.Model
{
    class MPlanTactic : SObject,ISharingObject
    {
        /// <summary>
        /// This stays null until first read. After that it keeps the first result, so later state
        /// changes do not re-run the calculation.
        /// </summary>
        private bool? _calcEditable = null;

        public MPlanTactic()
        {
            SObjName = "plan_tactic__v";
        }

        public bool CalcEditable
        {
            get
            {
                if (!_calcEditable.HasValue)
                {
                    _calcEditable = GetCalculatedEditable();
                }
                return _calcEditable.Value;
            }
        }

        /// <summary>
        /// Both conditions must hold, and the calculated one is evaluated first.
        /// </summary>
        public override bool IsEditable()
        {
            return CalcEditable && base.IsEditable();
        }
    }
}
