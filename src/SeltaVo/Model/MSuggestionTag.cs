/*
 * Holds one suggestion tag record on top of SObject: seven string fields plus two flags, MayEdit
 * and IsLocked. Each of these setters compares the new value with the stored one and only writes
 * it and calls RaisePropertyChanged when they differ. The public SuggestionPriority field falls
 * outside that pattern; its type comes from the ViewModel.Suggestions namespace imported here. The
 * constructor sets the object name suggestion_tag__v.
 */
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.Model
{
    public class MSuggestionTag : SObject
    {
        /// <summary>
        /// This is a plain public field, not a property, so assigning it raises no change
        /// notification, and listeners to property changes are not told it moved.
        /// </summary>
        public SuggestionPriority SuggestionPriority;
        bool _mayEdit;
        /// <summary>
        /// MayEdit and IsLocked carry no __v suffix, unlike the other properties, but use the same
        /// compare-then-raise setter.
        /// </summary>
        public bool MayEdit
        {
            get { return _mayEdit; }
            set
            {
                if (_mayEdit != value)
                {
                    _mayEdit = value;
                    RaisePropertyChanged("MayEdit");
                }
            }
        }

        bool _isLocked;
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    RaisePropertyChanged("IsLocked");
                }
            }
        }

        string _suggestion__v;
        public string suggestion__v
        {
            get { return _suggestion__v; }
            set
            {
                // String != compares contents, so a new string holding the same text raises
                // nothing. Going from null to an empty string does count as a change and raises
                // once.
                if (_suggestion__v != value)
                {
                    _suggestion__v = value;
                    RaisePropertyChanged("suggestion__v");
                }
            }
        }

        string _detail_group__v;
        public string detail_group__v
        {
            get { return _detail_group__v; }
            set
            {
                if (_detail_group__v != value)
                {
                    _detail_group__v = value;
                    RaisePropertyChanged("detail_group__v");
                }
            }
        }

        string _driver__v;
        public string driver__v
        {
            get { return _driver__v; }
            set
            {
                if (_driver__v != value)
                {
                    _driver__v = value;
                    RaisePropertyChanged("driver__v");
                }
            }
        }

        string _email_fragment_order__v;
        /// <summary>
        /// The fragment order is kept as a string, not a number, so whatever is read from it is
        /// exactly the text that was stored.
        /// </summary>
        public string email_fragment_order__v
        {
            get { return _email_fragment_order__v; }
            set
            {
                if (_email_fragment_order__v != value)
                {
                    _email_fragment_order__v = value;
                    RaisePropertyChanged("email_fragment_order__v");
                }
            }
        }

        string _email_fragment__v;
        public string email_fragment__v
        {
            get { return _email_fragment__v; }
            set
            {
                if (_email_fragment__v != value)
                {
                    _email_fragment__v = value;
                    RaisePropertyChanged("email_fragment__v");
                }
            }
        }

        string _external_id__v;
        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        string _product__v;
        public string product__v
        {
            get { return _product__v; }
            set
            {
                if (_product__v != value)
                {
                    _product__v = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }

        /// <summary>
        /// Sets the tag's object name; SuggestionPriority stays at its type default until assigned.
        /// </summary>
        public MSuggestionTag()
        {
            SObjName = "suggestion_tag__v";
        }
    }
}
