/*
 * Holds one childaccount_tsf__v record: a child_account__v id, a territory__v value and a
 * my_target__v flag, each exposed as a property that notifies on change.
 */
namespace SeltaVo.Model
{
    public class MChildAccountTSF : SObject
    {
        public MChildAccountTSF()
        {
            this.SObjName = "childaccount_tsf__v";
        }

        private string _childAccount;
        public string child_account__v 
        {
            set
            {
                // Each setter here stores the value and raises a change notification only when it
                // differs, so reassigning an equal value raises nothing.
                if (_childAccount != value)
                {
                    _childAccount = value;
                    RaisePropertyChanged("child_account__v");
                }
            }
            get { return _childAccount; }
        }
        
        private bool _myTarget;
        public bool my_target__v
        {
            set
            {
                if (_myTarget != value)
                {
                    _myTarget = value;
                    RaisePropertyChanged("my_target__v");
                }
            }
            get { return _myTarget; }
        }

        private string _territory;
        public string territory__v
        {
            set
            {
                if (_territory != value)
                {
                    _territory = value;
                    RaisePropertyChanged("territory__v");
                }
            }
            get { return _territory; }
        }
    }
}
