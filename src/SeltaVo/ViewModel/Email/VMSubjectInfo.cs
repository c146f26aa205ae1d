/*
 * Bindable email subject: a base text, an optional formatted text and the segments that mark error
 * portions. A real change to BaseValue raises its notification and then runs ValidationAction,
 * which can update the other two.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Services;

namespace SeltaVo.ViewModel.Email
{
    public class VMSubjectInfo : TortenexObservableObject
    {
        private string _baseValue;
        private string _formattedValue;
        private IReadOnlyList<SubjectSegment> _segments;
        public string BaseValue
        {
            get => _baseValue;
            set
            {
                if (_baseValue != value)
                {
                    _baseValue = value;
                    RaisePropertyChanged("BaseValue");
                    // Runs only on an actual change and is skipped when no action is set.
                    ValidationAction?.Invoke();
                }
            }
        }

        public string FormattedValue
        {
            // Shows BaseValue until a formatted value is set. Assigning null brings the fallback
            // back.
            get => _formattedValue ?? BaseValue;
            set
            {
                if (_formattedValue != value)
                {
                    _formattedValue = value;
                    RaisePropertyChanged("FormattedValue");
                }
            }
        }

        public IReadOnlyList<SubjectSegment> Segments
        {
            get => _segments;
            set
            {
                // This is a reference comparison, so a new list with the same segments still
                // raises the notification.
                if (_segments != value)
                {
                    _segments = value;
                    RaisePropertyChanged("Segments");
                }
            }
        }

        public Action ValidationAction { get; set; }
    }
    
    /// <summary>
    /// Represents a portion of a formatted subject; IsError marks a segment in error.
    /// </summary>
    public record SubjectSegment(string Text, bool IsError);
}
