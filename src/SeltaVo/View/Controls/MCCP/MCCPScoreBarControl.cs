/*
 * Draws a horizontal score bar. Score is a fraction where 1 means full width: it is shown as a
 * percentage and sets the width of the template's ProgressBar grid relative to RootGrid. Visual
 * states pick a color by comparing Score with InnerScoreThreshold and a status from Status. When
 * NoGoals is true the bar fills the whole width and the control uses the NoPosition and NoGoals
 * states instead. Property callbacks, OnApplyTemplate and RootGrid resizes all lead to
 * UpdateVisualState and UpdateBarWidth, and the latter does nothing until both template parts are
 * found.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.MCCP
{
    public class MCCPScoreBarControl : Control
    {
        #region Dependency Properties
        /// <summary>
        /// Changing Score refreshes FormattedScore, the visual states and the bar width, in that
        /// order.
        /// </summary>
        public static readonly DependencyProperty ScoreProperty =
            DependencyProperty.Register(nameof(Score), typeof(decimal), typeof(MCCPScoreBarControl),
                new PropertyMetadata(0m, OnScoreChanged));

        public static readonly DependencyProperty FormattedScoreProperty =
            DependencyProperty.Register(nameof(FormattedScore), typeof(string), typeof(MCCPScoreBarControl),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to true, so a new control shows the full-width no-goals look until NoGoals is
        /// set to false.
        /// </summary>
        public static readonly DependencyProperty NoGoalsProperty =
            DependencyProperty.Register(nameof(NoGoals), typeof(bool), typeof(MCCPScoreBarControl),
                new PropertyMetadata(true, OnNoGoalsChanged));

        /// <summary>
        /// The default label is read from the message catalog once, when this static field is
        /// initialized, and not per instance.
        /// </summary>
        public static readonly DependencyProperty NoGoalsLabelProperty =
            DependencyProperty.Register(nameof(NoGoalsLabel), typeof(string), typeof(MCCPScoreBarControl),
                new PropertyMetadata(DefaultNoGoalsLabel));

        /// <summary>
        /// Status and the threshold affect only the visual states, because the bar width does not
        /// depend on them.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
            DependencyProperty.Register(nameof(Status), typeof(MCCP_Status), typeof(MCCPScoreBarControl),
                new PropertyMetadata(MCCP_Status.None, UpdateVisualStateStatic));

        public static readonly DependencyProperty InnerScoreThresholdProperty =
            DependencyProperty.Register(nameof(InnerScoreThreshold), typeof(decimal), typeof(MCCPScoreBarControl),
                new PropertyMetadata(0.2m, UpdateVisualStateStatic));
        #endregion

        #region Regular Properties

        public decimal Score
        {
            get => (decimal)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        /// <summary>
        /// Callers cannot set this; it is recomputed from Score in OnScoreChanged and
        /// OnApplyTemplate.
        /// </summary>
        public string FormattedScore
        {
            get => (string)GetValue(FormattedScoreProperty);
            private set => SetValue(FormattedScoreProperty, value);
        }

        public bool NoGoals
        {
            get => (bool)GetValue(NoGoalsProperty);
            set => SetValue(NoGoalsProperty, value);
        }

        public static string DefaultNoGoalsLabel
            => MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_NO_GOALS,
                MessageCatalogConstants.MSG_CAT_MULTICHANNEL,
                "No Goals");

        public string NoGoalsLabel
        {
            get => (string)GetValue(NoGoalsLabelProperty);
            set => SetValue(NoGoalsLabelProperty, value);
        }

        public MCCP_Status Status
        {
            get => (MCCP_Status)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public decimal InnerScoreThreshold
        {
            get => (decimal)GetValue(InnerScoreThresholdProperty);
            set => SetValue(InnerScoreThresholdProperty, value);
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Template parts, which stay null until OnApplyTemplate finds them, or if the template
        /// lacks them or they are not Grids.
        /// </summary>
        private Grid _progressBar;
        private Grid _rootGrid;
        #endregion

        #region Event Handlers

        private static void OnScoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MCCPScoreBarControl control)
            {
                // P0 gives a whole percentage in the current culture's format, e.g. 0.456m shows
                // as 46 percent.
                control.FormattedScore = ((decimal)e.NewValue).ToString("P0");
                control.UpdateVisualState();
                control.UpdateBarWidth();
            }
        }

        private static void OnNoGoalsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MCCPScoreBarControl control)
            {
                control.UpdateVisualState();
                control.UpdateBarWidth();
            }
        }

        private static void UpdateVisualStateStatic(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MCCPScoreBarControl control)
            {
                control.UpdateVisualState();
            }
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-casts leave a field null when a part is missing or of another type, and
            // UpdateBarWidth checks for that.
            _progressBar = GetTemplateChild("ProgressBar") as Grid;
            _rootGrid = GetTemplateChild("RootGrid") as Grid;

            // Repeated here because callbacks that fired before the template existed could not
            // size the bar.
            FormattedScore = Score.ToString("P0");
            UpdateVisualState();
            UpdateBarWidth();

            if (_rootGrid != null)
            {
                // The bar stays proportional as the root resizes, and this also covers the first
                // layout pass, when ActualWidth goes from 0 to its real value.
                _rootGrid.SizeChanged += RootGrid_SizeChanged;
            }
        }
        #endregion

        #region Visual State Management

        private void UpdateVisualState()
        {
            if (!NoGoals)
            {
                // The comparison is strict: with the default threshold of 0.2, a Score of 0.2
                // gives Outer and 0.21 gives Inner.
                string colorState = Score > InnerScoreThreshold ? "Inner" : "Outer";
                VisualStateManager.GoToState(this, colorState, false);

                // None, and any value not listed, falls back to the NoGoals status state.
                string statusState = Status switch
                {
                    MCCP_Status.OnSchedule => "OnSchedule",
                    MCCP_Status.UnderReached => "UnderReached",
                    MCCP_Status.OverReached => "OverReached",
                    _ => "NoGoals"
                };
                VisualStateManager.GoToState(this, statusState, false);
            }
            else
            {
                // NoPosition takes the place of the Inner/Outer state, so both kinds of state are
                // set just as in the goals branch.
                VisualStateManager.GoToState(this, "NoPosition", false);
                VisualStateManager.GoToState(this, "NoGoals", false);
            }
        }

        private void RootGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBarWidth();
        }

        private void UpdateBarWidth()
        {
            // Returns early before the template is applied.
            if (_progressBar == null || _rootGrid == null)
                return;
           
            double availableWidth = _rootGrid.ActualWidth;

            // ActualWidth is 0 before layout, and the SizeChanged handler will call back once
            // there is a real width.
            if (availableWidth <= 0)
                return;

            if (NoGoals)
            {
                _progressBar.Width = availableWidth;
                return;
            }

            // Score is clamped to 0..1, so 1.3 fills the bar and -0.1 empties it; in a 200-pixel
            // root a Score of 0.45 gives a 90-pixel bar.
            double clampedScore = Math.Clamp((double)Score, 0.0, 1.0);
            _progressBar.Width = availableWidth * clampedScore;
        }
        #endregion
    }
}
