/*
 * View-model for one survey answer option: weight, choice, display label and selection state. Each
 * setter goes through SetProperty, so bound controls are notified when a value changes.
 */
using SeltaVo.Settings;
using Microsoft.UI.Xaml.Data;
namespace SeltaVo.ViewModel.Survey
{
    public class AnswerChoice : TortenexObservableObject
    {
        private int _weight;
        private string _choice;
        private string _label;
        private bool _isSelected;

        /// <summary>
        /// Weight
        /// </summary>
        public int Weight { get { return _weight; } set { SetProperty(ref _weight, value, nameof(Weight)); } }

        /// <summary>
        /// Answer Choice
        /// </summary>
        public string Choice { get { return _choice; } set { SetProperty(ref _choice, value, nameof(Choice)); } }

        /// <summary>
        /// Answer Choice Label
        /// </summary>
        public string Label { get { return _label; } set { SetProperty(ref _label, value, nameof(Label)); } }

        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value, nameof(IsSelected)); } }

        /// <summary>
        /// Returns Label, so controls that show the object as text display its label; the result is
        /// null if Label was never set.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }
}
