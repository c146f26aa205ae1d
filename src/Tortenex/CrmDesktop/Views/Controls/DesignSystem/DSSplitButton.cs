/*
 * Extends SplitButton with a main area holding a DSIcon and a TextBlock taken from its control
 * template, plus a choice of preset styles. OnApplyTemplate looks up the named parts, pushes the
 * current Text and DSIconType into them, arranges icon and text by DSSplitButtonType and sets the
 * secondary-button visual state. After that, the property-changed callbacks keep the parts in
 * step. Callbacks that run before the template exists find null part fields and do nothing, so
 * OnApplyTemplate copies the values again. Setting DSSplitButtonStyle swaps the whole Style for a
 * named application resource.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem
{
    public sealed class DSSplitButton : SplitButton
    {
        /// <summary>
        /// These names must match the x:Name and VisualState names in the control template. A part
        /// that is missing or of another type leaves its field null, and the code that needs it
        /// skips its work.
        /// </summary>
        private const string IconGridPartName = "IconGrid";
        private const string MainDSIconPartName = "MainDSIcon";
        private const string MainTextBlockPartName = "MainTextBlock";
        private const string SecondaryVisibleState = "SecondaryVisible";
        private const string SecondaryHiddenState = "SecondaryHidden";
        /// <summary>
        /// The 8-unit margin goes on the icon's side facing the text: right when the icon is in
        /// column 0, left when it is in column 1.
        /// </summary>
        private static readonly Thickness _zeroMargin = new(0);
        private static readonly Thickness _rightMargin = new(0, 0, 8, 0);
        private static readonly Thickness _leftMargin = new(8, 0, 0, 0);

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(DSSplitButton),
                new PropertyMetadata(string.Empty, TextChanged));

        public static readonly DependencyProperty DSIconTypeProperty =
            DependencyProperty.Register(nameof(DSIconType), typeof(DSIconType), typeof(DSSplitButton),
                new PropertyMetadata(default(DSIconType), DSIconChanged));

        public static readonly DependencyProperty DSSplitButtonTypeProperty =
            DependencyProperty.Register(nameof(DSSplitButtonType), typeof(DSSplitButtonType), typeof(DSSplitButton),
                new PropertyMetadata(DSSplitButtonType.Default, LayoutChanged));

        public static readonly DependencyProperty DSSplitButtonStyleProperty =
            DependencyProperty.Register(nameof(DSSplitButtonStyle), typeof(DSSplitButtonStyle), typeof(DSSplitButton),
                new PropertyMetadata(DSSplitButtonStyle.Default, DSSplitButtonStyleChanged));

        /// <summary>
        /// The default is read from Application.Current.Resources when this static field is
        /// initialised, on first use of the type, so the resource must already be available at that
        /// point.
        /// </summary>
        public static readonly DependencyProperty TextBlockStyleProperty =
            DependencyProperty.Register(nameof(TextBlockStyle), typeof(Style), typeof(DSSplitButton),
                new PropertyMetadata(Application.Current.Resources["DSSplitButtonDefaultTextBlockStyle"] as Style));

        public static readonly DependencyProperty DSIconStyleProperty =
            DependencyProperty.Register(nameof(DSIconStyle), typeof(Style), typeof(DSSplitButton),
                new PropertyMetadata(Application.Current.Resources["DSSplitButtonDefaultDSIconStyle"] as Style));

        public static readonly DependencyProperty ShowSecondaryButtonProperty =
            DependencyProperty.Register(nameof(ShowSecondaryButton), typeof(bool), typeof(DSSplitButton),
                new PropertyMetadata(true, ShowSecondaryButtonChanged));

        /// <summary>
        /// Template parts are null until OnApplyTemplate finds them, and they are replaced each
        /// time a template is applied.
        /// </summary>
        private Grid? _iconGrid;
        private DSIcon? _mainDSIcon;
        private TextBlock? _mainTextBlock;

        public string Text
        {
            get => (string)(GetValue(TextProperty) ?? string.Empty);
            set => SetValue(TextProperty, value);
        }

        public DSIconType DSIconType
        {
            get => (DSIconType)(GetValue(DSIconTypeProperty) ?? default(DSIconType));
            set => SetValue(DSIconTypeProperty, value);
        }

        public DSSplitButtonType DSSplitButtonType
        {
            get => (DSSplitButtonType)(GetValue(DSSplitButtonTypeProperty) ?? DSSplitButtonType.Default);
            set => SetValue(DSSplitButtonTypeProperty, value);
        }

        public DSSplitButtonStyle DSSplitButtonStyle
        {
            get => (DSSplitButtonStyle)(GetValue(DSSplitButtonStyleProperty) ?? DSSplitButtonStyle.Default);
            set => SetValue(DSSplitButtonStyleProperty, value);
        }

        public Style TextBlockStyle
        {
            // Falls back to the shared default resource when the stored value is null. This
            // fallback applies only to reads through this property, not to GetValue or bindings.
            get => (GetValue(TextBlockStyleProperty) as Style) ??
                   Application.Current.Resources["DSSplitButtonDefaultTextBlockStyle"] as Style;
            set => SetValue(TextBlockStyleProperty, value);
        }

        public Style DSIconStyle
        {
            get => (GetValue(DSIconStyleProperty) as Style) ??
                   Application.Current.Resources["DSSplitButtonDefaultDSIconStyle"] as Style;
            set => SetValue(DSIconStyleProperty, value);
        }

        public bool ShowSecondaryButton
        {
            get => (bool)(GetValue(ShowSecondaryButtonProperty) ?? true);
            set => SetValue(ShowSecondaryButtonProperty, value);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _iconGrid = GetTemplateChild(IconGridPartName) as Grid;
            _mainDSIcon = GetTemplateChild(MainDSIconPartName) as DSIcon;
            _mainTextBlock = GetTemplateChild(MainTextBlockPartName) as TextBlock;

            // Text and icon changes made before the template existed were dropped by their
            // callbacks, so the current values are copied into the parts here.
            if (_mainTextBlock != null)
            {
                _mainTextBlock.Text = Text;
            }

            if (_mainDSIcon != null)
            {
                _mainDSIcon.DSIconType = DSIconType;
            }

            ApplyLayout();
            // No transition is used here so the initial state shows at once; later changes through
            // ShowSecondaryButtonChanged animate.
            ApplySecondaryVisibility(useTransitions: false);
        }

        /// <summary>
        /// Needs both the icon grid and the text block; with either part missing, the layout stays
        /// as the template defines it. A value not listed in the switch leaves the current
        /// arrangement unchanged.
        /// </summary>
        private void ApplyLayout()
        {
            if (_iconGrid == null || _mainTextBlock == null)
            {
                return;
            }

            switch (DSSplitButtonType)
            {
                // Text only: icon grid collapsed, text in column 1 with no margin.
                case DSSplitButtonType.Default:
                    _iconGrid.Visibility = Visibility.Collapsed;
                    _mainTextBlock.Visibility = Visibility.Visible;

                    _mainTextBlock.Margin = _zeroMargin;

                    Grid.SetColumn(_mainTextBlock, 1);

                    break;
                // Shows only the icon grid, in column 0 with no margin; the text block is
                // collapsed.
                case DSSplitButtonType.Text:
                    _iconGrid.Visibility = Visibility.Visible;
                    _mainTextBlock.Visibility = Visibility.Collapsed;

                    _iconGrid.Margin = _zeroMargin;

                    Grid.SetColumn(_iconGrid, 0);

                    break;
                // Icon in column 0, then text in column 1, separated by the icon's 8-unit right
                // margin.
                case DSSplitButtonType.Icon:
                    _iconGrid.Visibility = Visibility.Visible;
                    _mainTextBlock.Visibility = Visibility.Visible;
                    Grid.SetColumn(_iconGrid, 0);
                    Grid.SetColumn(_mainTextBlock, 1);
                    _iconGrid.Margin = _rightMargin;
                    _mainTextBlock.Margin = _zeroMargin;

                    break;
                // Reversed order: text in column 0, icon in column 1 with an 8-unit left margin.
                case DSSplitButtonType.TextIcon:
                    _iconGrid.Visibility = Visibility.Visible;
                    _mainTextBlock.Visibility = Visibility.Visible;

                    Grid.SetColumn(_mainTextBlock, 0);
                    Grid.SetColumn(_iconGrid, 1);
                    _iconGrid.Margin = _leftMargin;
                    _mainTextBlock.Margin = _zeroMargin;

                    break;
            }
        }

        private void ApplySecondaryVisibility(bool useTransitions)
        {
            VisualStateManager.GoToState(this, ShowSecondaryButton ? SecondaryVisibleState : SecondaryHiddenState,
                useTransitions);
        }

        private static void TextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not DSSplitButton dsSplitButton || dsSplitButton._mainTextBlock == null)
            {
                return;
            }

            // NewValue is a string or null here; unlike the Text getter, null is passed straight
            // to the TextBlock.
            dsSplitButton._mainTextBlock.Text = args.NewValue as string;
        }

        private static void DSIconChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not DSSplitButton dsSplitButton || dsSplitButton._mainDSIcon == null)
            {
                return;
            }

            // Accepts the enum itself or a boxed int that names a defined member. Anything else is
            // ignored and the icon keeps its current type.
            if (args.NewValue is not Common.Features.DSIconType &&
                (args.NewValue is not int || !Enum.IsDefined(typeof(DSIconType), args.NewValue)))
            {
                return;
            }

            dsSplitButton._mainDSIcon.DSIconType = (DSIconType)args.NewValue;
        }

        private static void LayoutChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not DSSplitButton dsSplitButton)
            {
                return;
            }

            // Same value check as DSIconChanged. ApplyLayout then reads the property itself and
            // returns early if the template parts are not there yet.
            if (args.NewValue is not Common.Features.DSSplitButtonType &&
                (args.NewValue is not int || !Enum.IsDefined(typeof(DSSplitButtonType), args.NewValue)))
            {
                return;
            }

            dsSplitButton.ApplyLayout();
        }

        private static void ShowSecondaryButtonChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not DSSplitButton dsSplitButton)
            {
                return;
            }

            if (args.NewValue is not bool)
            {
                return;
            }

            dsSplitButton.ApplySecondaryVisibility(useTransitions: true);
        }

        private static void DSSplitButtonStyleChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not DSSplitButton dsSplitButton)
            {
                return;
            }

            if (args.NewValue is not Common.Features.DSSplitButtonStyle &&
                (args.NewValue is not int || !Enum.IsDefined(typeof(DSSplitButtonStyle), args.NewValue)))
            {
                return;
            }

            DSSplitButtonStyle dsSplitButtonStyle = (DSSplitButtonStyle)args.NewValue;
            // Custom leaves Style untouched so that a style set directly on the button is not
            // replaced.
            if (dsSplitButtonStyle == DSSplitButtonStyle.Custom)
            {
                return;
            }

            // Each preset maps to a named application resource; any other defined value falls back
            // to the default style resource.
            dsSplitButton.Style = dsSplitButtonStyle switch
            {
                DSSplitButtonStyle.Default => Application.Current.Resources["DefaultDSSplitButtonStyle"] as Style,
                DSSplitButtonStyle.Accent => Application.Current.Resources["AccentDSSplitButtonStyle"] as Style,
                DSSplitButtonStyle.Borderless => Application.Current.Resources["BorderlessDSSplitButtonStyle"] as
                    Style,
                _ => Application.Current.Resources["DefaultDSSplitButtonStyle"] as Style
            };
        }
    }
}
