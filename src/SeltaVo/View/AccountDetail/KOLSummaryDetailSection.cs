/*
 * Shows the KOL summary block on an account page: a centred button with an icon and a label that
 * runs a profile command from the data context. ToRender always reports Visible.
 * BuildToggleSection returns null when metadata has no kol_cda__v field on account__v, and callers
 * then skip it. Otherwise it wraps the section in a border whose visibility is bound to
 * ViewKolSummary, then fills the section with a transparent button. The button's command binds to
 * Commandkolprofile__v and its label text to KolSummaryLabel. The metadata provider is resolved
 * from the service locator when the instance is created.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using CommonServiceLocator;
using Color = Microsoft.UI.Colors;

namespace SeltaVo.View.AccountDetail
{
    class KOLSummaryDetailSection : TortenexSection
    {
        /// <summary>
        /// Resolved once per instance, so the locator must be set up before this section is
        /// constructed.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public KOLSummaryDetailSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        /// <summary>
        /// Visibility is not decided here; whether the field exists is checked in
        /// BuildToggleSection.
        /// </summary>
        internal override Visibility ToRender()
        {
            return Visibility.Visible;
        }

        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.Title_Secondary)
        {
            // A null definition means the field is not defined, and nothing is built.
            var kolSummaryFieldExists = _metadataProvider.GetFieldDefn("account__v", "kol_cda__v", true) != null;
            if (!kolSummaryFieldExists)
            {
                return null;
            }
            
            // The section takes the parent page's DataContext, so the bindings inside it resolve
            // against the page's view model.
            if (ParentPage != null)
                section.DataContext = ParentPage.DataContext;
            
            // The width is the page width minus the left margin. For example, a 1000-pixel page
            // with a 16-pixel left margin gives 984.
            section.Width = ParentPage.PageWidth - margin.Left;
            
            // The border only wraps the section and adds a 3-pixel bottom gap; with zero
            // thickness, no line is drawn.
            var border = new Border
            {
                BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as SolidColorBrush,
                Margin = new Thickness(0, 0, 0, 3),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Child = section,
            };

            // The boolean ViewKolSummary is converted to Visibility, so the whole block collapses
            // when it is false.
            var bindingSummaryVisibility = new Binding();
            bindingSummaryVisibility.Path = new PropertyPath("ViewKolSummary");
            bindingSummaryVisibility.Converter = new View.Converter.BooleanToVisibilityConverter();
            border.SetBinding(Border.VisibilityProperty, bindingSummaryVisibility);

            // Used to open KOL Profile widget on click
            var buttonSummaryWidget = new Button();
            // The click runs the command exposed as Commandkolprofile__v.
            var bindingSummaryCommand = new Binding();
            bindingSummaryCommand.Path = new PropertyPath("Commandkolprofile__v");
            buttonSummaryWidget.Background = new SolidColorBrush(Color.Transparent);
            buttonSummaryWidget.SetBinding(ButtonBase.CommandProperty, bindingSummaryCommand);
            section.Children.Add(buttonSummaryWidget);
            buttonSummaryWidget.HorizontalAlignment = HorizontalAlignment.Center;
            // The NoVisualStateButton style is applied so the button only carries the icon and
            // label.
            buttonSummaryWidget.Style = Application.Current.Resources["NoVisualStateButton"] as Style;

            // Two auto-width columns put the icon on the left and the label on the right, with the
            // pair centred in the button.
            var kolSummaryGrid = new Grid();
            kolSummaryGrid.HorizontalAlignment = HorizontalAlignment.Center;
            
            ColumnDefinition kolSummaryIconColumn = new ColumnDefinition();
            kolSummaryIconColumn.Width = GridLength.Auto;
            
            ColumnDefinition kolSummaryTextColumn = new ColumnDefinition();
            kolSummaryTextColumn.Width = GridLength.Auto;
            
            kolSummaryGrid.ColumnDefinitions.Add(kolSummaryIconColumn);
            kolSummaryGrid.ColumnDefinitions.Add(kolSummaryTextColumn);

            var iconContainer = new Viewbox();
            var kolSummaryIcon = new ContentControl();
            kolSummaryIcon.Style = Application.Current.Resources["icon_account_kol"] as Style;
            // The Viewbox scales the icon to 42 by 42.
            iconContainer.Height = 42;
            iconContainer.Width = 42;
            iconContainer.Child = kolSummaryIcon;
            
            Grid.SetColumn(iconContainer, 0);
            kolSummaryGrid.Children.Add(iconContainer);

            var kolSummaryText = new TextBlock();
            kolSummaryText.FontSize = (double)Application.Current.Resources["TenPT"];
            kolSummaryText.FontFamily = new FontFamily("Segoe UI");
            kolSummaryText.Foreground = Application.Current.Resources["Module_Color_Account"] as SolidColorBrush;
            kolSummaryText.VerticalAlignment = VerticalAlignment.Center;

            // The label text comes from KolSummaryLabel, with a 4-pixel gap after the icon.
            var bindingStellarText = new Binding();
            bindingStellarText.Path = new PropertyPath("KolSummaryLabel");
            kolSummaryText.SetBinding(TextBlock.TextProperty, bindingStellarText);
            kolSummaryText.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(kolSummaryText, 1);
            kolSummaryGrid.Children.Add(kolSummaryText);
            buttonSummaryWidget.Content = kolSummaryGrid;
            
            // The border is returned, not the section, so the visibility binding applies to the
            // whole block.
            return border; 
        }
    }
}
