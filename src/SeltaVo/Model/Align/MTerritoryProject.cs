/*
 * Observable model for a territory project. Name, description, state, review and planned publish
 * dates, and territory count each raise a change event only when the value actually changes.
 * DaysRemaining turns the review date into a short display suffix, and Copy hands back a shallow
 * clone through its ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.ViewModel;

namespace SeltaVo.Model.Align
{
    public class MTerritoryProject : TortenexObservableObject
    {
        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public List<MAlignedTerritory> Territories { get; set; }

        string _id;
        string _project;
        string _description;
        string _status;
        Nullable<DateTime> _reviewByDate;
        Nullable<DateTime> _effectiveDate;
        Nullable<int> _numOfTerritories;

        public string id { get => _id;
            set {
                if (_id != value) {
                    _id = value;
                    RaisePropertyChanged(nameof(id));
                }
            }
        }

        /// <summary>
        /// Backed by _project. Several backing fields here are named differently from their
        /// properties.
        /// </summary>
        public string name__v { get => _project;
            set {
                if (_project != value) {
                    _project = value;
                    RaisePropertyChanged(nameof(name__v));
                }
            }
        }

        public string description__aln { get => _description;
            set {
                if (_description != value) {
                    _description = value;
                    RaisePropertyChanged(nameof(description__aln));
                }
            }
        }

        public string state__v { get => _status;
            set {
                if (_status != value) {
                    _status = value;
                    RaisePropertyChanged(nameof(state__v));
                }
            }
        }

        public Nullable<DateTime> review_date__aln
        {
            get => _reviewByDate;
            set
            {
                if(_reviewByDate != value)
                {
                    _reviewByDate = value;
                    RaisePropertyChanged(nameof(review_date__aln));
                }
            }
        }

        public Nullable<DateTime> planned_publish_date__aln
        {
            get => _effectiveDate;
            set
            {
                if (_effectiveDate != value)
                {
                    _effectiveDate = value;
                    RaisePropertyChanged(nameof(planned_publish_date__aln));
                }
            }
        }

        public Nullable<int> territory_count
        {
            get => _numOfTerritories;
            set
            {
                if (_numOfTerritories != value)
                {
                    _numOfTerritories = value;
                    RaisePropertyChanged(nameof(territory_count));
                }
            }
        }

        /// <summary>
        /// Counts whole days from today to the review date, and only a count under ten yields text.
        /// The text starts with a space so it can be appended to another label. Example: a review
        /// date five days ahead gives " (Days remaining 5)" with the default message, and yesterday
        /// gives " (Overdue)". Twelve days ahead, or no date, gives an empty string.
        /// </summary>
        public string DaysRemaining
        {
            get
            {
                if (review_date__aln != null)
                {
                    if ((review_date__aln.Value - DateTime.Today).Days < 10)
                    {
                        StringBuilder sb = new StringBuilder();
                        // A negative count means the date has passed, and the overdue message
                        // replaces the count.
                        if ((review_date__aln.Value - DateTime.Today).Days < 0)
                        {
                            sb.Append(" (").Append(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_CALLOBJECTIVE_OVERDUE,
                            SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, "Overdue")).Append(")");
                        }
                        else
                        {
                            // The day count fills the {0} argument of the catalog message.
                            sb.Append(" (").Append(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_MULTICHANNEL_DAYS_REMAINING_N,
                            SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Days remaining {0}", (review_date__aln.Value - DateTime.Today).Days.ToString())).Append(")");
                        }
                        return sb.ToString();
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy, so the Territories list is shared with the
        /// original. The copy is written back through the ref parameter.
        /// </summary>
        public void Copy(ref MTerritoryProject clone)
        {
            if (clone == null)
            {
                clone = new MTerritoryProject();
            }
            clone = MemberwiseClone() as MTerritoryProject;
        }
    }
}
