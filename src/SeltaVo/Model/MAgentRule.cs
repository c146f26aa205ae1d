/*
 * Holds one agent_rule__v record as bindable properties whose setters store a value and raise a
 * change notification only when it differs from the stored one. RuleLabel is the only derived
 * member: it reads translated_rule_name__v, treats it as two parts separated by ";;", looks those
 * parts up in the message catalog, and falls back to name__v when the translated name is missing,
 * has no separator, or the lookup result fails its check.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Settings;

namespace SeltaVo.Model
{
    public class MAgentRule : SObject
    {
        /// <summary>
        /// Backing fields for the properties below; all start null, and each is read or written
        /// only through its matching property.
        /// </summary>
        string _translated_rule_name__v;
        string _insight_type__v;
        string _applicable_fields__v;
        string _global_id__sys;
        string _unacceptable_example__v;
        string _applicable_countries__v;
        string _translated_guideline__v;
        /// <summary>
        /// Nullable, so the inequality check in its setter treats null and 0 as different values
        /// and notifies when moving between them.
        /// </summary>
        int? _display_order__v;
        string _link__sys;
        string _vexternal_id__v;
        string _applicable_product__v;
        string _instruction__v;
        /// <summary>
        /// Kept as a string, separate from the numeric display_order__v; nothing in this class
        /// relates the two.
        /// </summary>
        string _order__v;
        string _acceptable_example__v;
        string _guideline__v;
        string _applicable_user_types__v;

        public MAgentRule()
            : base()
        {
            this.SObjName = "agent_rule__v";
        }

        public string translated_rule_name__v
        {
            get { return this._translated_rule_name__v; }
            set
            {
                // Comparison is by string value, so assigning an equal but distinct string
                // instance raises no notification.
                if (this._translated_rule_name__v != value)
                {
                    this._translated_rule_name__v = value;
                    this.RaisePropertyChanged("translated_rule_name__v");
                }
            }
        }

        public string insight_type__v
        {
            get { return this._insight_type__v; }
            set
            {
                if (this._insight_type__v != value)
                {
                    this._insight_type__v = value;
                    this.RaisePropertyChanged("insight_type__v");
                }
            }
        }

        public string applicable_fields__v
        {
            get { return this._applicable_fields__v; }
            set
            {
                if (this._applicable_fields__v != value)
                {
                    this._applicable_fields__v = value;
                    this.RaisePropertyChanged("applicable_fields__v");
                }
            }
        }

        public string global_id__sys
        {
            get { return this._global_id__sys; }
            set
            {
                if (this._global_id__sys != value)
                {
                    this._global_id__sys = value;
                    this.RaisePropertyChanged("global_id__sys");
                }
            }
        }
        public string unacceptable_example__v
        {
            get { return this._unacceptable_example__v; }
            set
            {
                if (this._unacceptable_example__v != value)
                {
                    this._unacceptable_example__v = value;
                    this.RaisePropertyChanged("unacceptable_example__v");
                }
            }
        }

        public string applicable_countries__v
        {
            get { return this._applicable_countries__v; }
            set
            {
                if (this._applicable_countries__v != value)
                {
                    this._applicable_countries__v = value;
                    this.RaisePropertyChanged("applicable_countries__v");
                }
            }
        }

        public string translated_guideline__v
        {
            get { return this._translated_guideline__v; }
            set
            {
                if (this._translated_guideline__v != value)
                {
                    this._translated_guideline__v = value;
                    this.RaisePropertyChanged("translated_guideline__v");
                }
            }
        }

        public int? display_order__v
        {
            get { return this._display_order__v; }
            set
            {
                if (this._display_order__v != value)
                {
                    this._display_order__v = value;
                    this.RaisePropertyChanged("display_order__v");
                }
            }
        }

        public string link__sys
        {
            get { return this._link__sys; }
            set
            {
                if (this._link__sys != value)
                {
                    this._link__sys = value;
                    this.RaisePropertyChanged("link__sys");
                }
            }
        }

        public string vexternal_id__v
        {
            get { return this._vexternal_id__v; }
            set
            {
                if (this._vexternal_id__v != value)
                {
                    this._vexternal_id__v = value;
                    this.RaisePropertyChanged("vexternal_id__v");
                }
            }
        }

        public string applicable_product__v
        {
            get { return this._applicable_product__v; }
            set
            {
                if (this._applicable_product__v != value)
                {
                    this._applicable_product__v = value;
                    this.RaisePropertyChanged("applicable_product__v");
                }
            }
        }

        public string instruction__v
        {
            get { return this._instruction__v; }
            set
            {
                if (this._instruction__v != value)
                {
                    this._instruction__v = value;
                    this.RaisePropertyChanged("instruction__v");
                }
            }
        }

        public string order__v
        {
            get { return this._order__v; }
            set
            {
                if (this._order__v != value)
                {
                    this._order__v = value;
                    this.RaisePropertyChanged("order__v");
                }
            }
        }

        public string acceptable_example__v
        {
            get { return this._acceptable_example__v; }
            set
            {
                if (this._acceptable_example__v != value)
                {
                    this._acceptable_example__v = value;
                    this.RaisePropertyChanged("acceptable_example__v");
                }
            }
        }

        public string guideline__v
        {
            get { return this._guideline__v; }
            set
            {
                if (this._guideline__v != value)
                {
                    this._guideline__v = value;
                    this.RaisePropertyChanged("guideline__v");
                }
            }
        }

        public string applicable_user_types__v
        {
            get { return this._applicable_user_types__v; }
            set
            {
                if (this._applicable_user_types__v != value)
                {
                    this._applicable_user_types__v = value;
                    RaisePropertyChanged("applicable_user_types__v");
                }
            }
        }

        /// <summary>
        /// Computed on every read and has no setter, and no setter in this class raises a
        /// notification named RuleLabel, so a bound view is not told when translated_rule_name__v
        /// changes.
        /// </summary>
        public string RuleLabel
        {
            get
            {
                // With no translated name the label is name__v, or an empty string when that is
                // null too.
                if (String.IsNullOrEmpty(this.translated_rule_name__v))
                    return this.name__v ?? string.Empty;

                // StringSplitOptions.None keeps empty parts: A;;B gives [A, B], A;;B;;C gives
                // three parts of which only the first two are used, and ;;B gives an empty first
                // part.
                string[] strMessage = this.translated_rule_name__v.Split(new string[] { ";;" }, StringSplitOptions.None);
                // Text without the separator yields a single part, so the label falls back to
                // name__v, which unlike the first check may return null.
                if (strMessage.Length < 2)
                    return this.name__v;

                // The first and second parts become the two lookup arguments, with an empty string
                // passed as the default.
                string transRuleName = MessageManager.getMessageCatalogWithDefault(strMessage[0],
                                                                                   strMessage[1],
                                                                                   string.Empty);

                // A result that fails the IsSomething(true) test falls back to name__v; otherwise
                // the catalog text is the label.
                if (!transRuleName.IsSomething(true))
                    return this.name__v;

                return transRuleName;
            }
        }
    }
}
