/*
 * Represents a territory as a bindable node. It holds text fields for name, description, hierarchy
 * level and state, plus layout data such as level, margin, parent id and sibling index. Equality
 * and hashing use only id, so two instances with the same id count as one in sets and
 * dictionaries. ShowToggleBtn derives from territoryCount, and IsFeedbackComplete derives from
 * state__v.
 */
using Tortenex.CrmDesktop.Common.Features;
using System.Collections.Generic;
using SeltaVo.ViewModel;

namespace SeltaVo.Model.Align
{
    public class MAlignedTerritory : TortenexObservableObject
    {
        private string _id;
        public string id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("id");
                }
            }
        }
        private string _project;
        public string name__v
        {
            get { return _project; }
            set
            {
                if (_project != value)
                {
                    _project = value;
                    RaisePropertyChanged("name__v");
                }
            }
        }
        private string _description;
        public string description__aln
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged("description__aln");
                }
            }
        }
        private string _hierarchy;
        public string hierarchy_level__aln
        {
            get { return _hierarchy; }
            set
            {
                if (_hierarchy != value)
                {
                    _hierarchy = value;
                    RaisePropertyChanged("hierarchy_level__aln");
                }
            }
        }
        private string _state__v;
        public string state__v
        {
            get { return _state__v; }
            set
            {
                if (_state__v != value)
                {
                    _state__v = value;
                    RaisePropertyChanged("state__v");
                }
            }
        }
        public bool IsFeedbackComplete
        {
            get
            {
                // True only for the exact state "feedback_complete__aln"; null or any other state
                // gives false.
                return this.state__v == "feedback_complete__aln" ? true : false;
            }
        }
        private string _state_translate__v;
        public string state_translate__v
        {
            get { return _state_translate__v; }
            set
            {
                if (_state_translate__v != value)
                {
                    _state_translate__v = value;
                    RaisePropertyChanged("state_translate__v");
                }
            }
        }
        private int? _terrCount;
        public int? territoryCount
        {
            get { return _terrCount; }
            set
            {
                if (_terrCount != value)
                {
                    _terrCount = value;
                    RaisePropertyChanged("territoryCount");
                    // ShowToggleBtn is computed from the count, so it is re-announced whenever the
                    // count changes.
                    RaisePropertyChanged("ShowToggleBtn");
                }
            }
        }
        public bool ShowToggleBtn
        {
            get
            {
                // Shown for a count of one or more. Null, zero and negative counts hide it.
                if (this.territoryCount != null)
                {
                    if (this.territoryCount.Value >= 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public bool IsExpanded { get; set; }
        private Microsoft.UI.Xaml.Thickness _territoryTextMargin;
        public Microsoft.UI.Xaml.Thickness TerritoryTextMargin
        {
            get { return _territoryTextMargin; }
            set
            {
                // This setter and the one for field_force_model__aln notify on every assignment,
                // even when the value is unchanged.
                _territoryTextMargin = value;
                RaisePropertyChanged("TerritoryTextMargin");
            }
        }
        private string _forceModel;
        public string field_force_model__aln
        {
            get { return _forceModel; }
            set
            {
                _forceModel = value;
                RaisePropertyChanged("field_force_model__aln");
            }
        }
        public int TerritoryLevel { get; set; }
        public bool HasSubTerrData { get; set; }
        public string ParentId { get; set; }
        public int SiblingIndex { get; set; }

        public override int GetHashCode()
        {
            // id must be set before an instance is hashed, because a null id makes this call
            // throw.
            return this.id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Only id is compared. Two instances with null ids are equal, and an object that is
            // not a territory never is.
            return (obj is MAlignedTerritory && this.id == (obj as MAlignedTerritory).id);
        }

        public List<MAlignedTerritory> Territories { get; set; }
    }

}
