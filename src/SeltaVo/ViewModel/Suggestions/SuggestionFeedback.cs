/*
 * Holds one feedback question with a yes/no answer for binding, and keeps IsYes and IsNo as
 * opposites whenever either one is given a value. Each setter writes its own field, copies the
 * negation into the other field, and raises change notices for both, so a pair of bound controls
 * stays in step.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Suggestions
{
    public class SuggestionFeedback: TortenexObservableObject
    {        
        private String _question;

        public String Question
        {
            get { return _question; }
            set
            {
                _question = value;
                RaisePropertyChanged("Question");
            }
        }

        private bool? _isYes;

        public bool? IsYes
        {
            get { return _isYes; }
            set
            {
                _isYes = value;
                // A null answer clears only this side; the other field keeps its last value.
                if(_isYes.HasValue)
                {
                    _isNo = !_isYes.Value;
                }
                RaisePropertyChanged("IsYes");
                RaisePropertyChanged("IsNo");
            }

           
        }

        private bool? _isNo;

        public bool? IsNo
        {
            get { return _isNo; }
            set
            {
                _isNo = value;
                if (_isNo.HasValue)
                {
                    _isYes = !_isNo.Value;
                }
                RaisePropertyChanged("IsNo");
                RaisePropertyChanged("IsYes");
            }
        }
    }
}
