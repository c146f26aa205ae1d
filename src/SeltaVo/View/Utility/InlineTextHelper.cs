/*
 * Turns a list of subject segments, set on a TextBlock through an attached property, into one Run
 * per segment. The block's inlines are replaced whenever a new list is assigned.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Utility
{
    /// <summary>
    /// Attached property that renders a list of subject segments as inline text,
    /// highlighting error segments with SystemFillColorCriticalBrush.
    /// </summary>
    public static class InlineTextHelper
    {
        /// <summary>
        /// Null by default. The change callback runs only when a different list object is assigned,
        /// so editing the same list in place does not redraw.
        /// </summary>
        public static readonly DependencyProperty SubjectSegmentsProperty =
            DependencyProperty.RegisterAttached(
                "SubjectSegments",
                typeof(IReadOnlyList<SubjectSegment>),
                typeof(InlineTextHelper),
                new PropertyMetadata(null, OnSubjectSegmentsChanged));

        public static void SetSubjectSegments(DependencyObject element, IReadOnlyList<SubjectSegment> value)
            => element.SetValue(SubjectSegmentsProperty, value);

        public static IReadOnlyList<SubjectSegment> GetSubjectSegments(DependencyObject element)
            => (IReadOnlyList<SubjectSegment>)element.GetValue(SubjectSegmentsProperty);

        private static void OnSubjectSegmentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBlock textBlock) return;

            // Cleared before the type check, so setting null or a value that is not a list empties
            // the text.
            textBlock.Inlines.Clear();

            if (e.NewValue is not IReadOnlyList<SubjectSegment> segments) return;

            // Looked up once per change and shared by every error run.
            var errorBrush = Application.Current.Resources["SystemFillColorCriticalBrush"] as Brush;

            foreach (var segment in segments)
            {
                Run run;

                if (!segment.IsError)
                {
                    // Normal segments keep the TextBlock's own foreground.
                    run = new Run { Text = segment.Text };
                }
                else
                {
                    run = new Run { Text = segment.Text, Foreground = errorBrush };
                }

                textBlock.Inlines.Add(run);
            }
        }
    }
}
