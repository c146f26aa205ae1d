using System;
using System.Collections.Generic;
using Metadata;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View
{
    [System.Diagnostics.DebuggerDisplay("Title = {DescribeSection?.Title}")]

    /// <summary>
    /// Base class for all TortenexSections which hold containing TortenexPageFields.
    /// </summary>
    public class TortenexSection
    {
        /// <summary>
        /// Defines margin between control and label; 15 by default.
        /// </summary>
        public static int Margin15 = 15;

        /// <summary>
        /// Defines margin between control and label; 5 by default.
        /// </summary>
        public static int Margin5 = 5;
        /// <summary>
        /// Contains label margin in the format (Left, Top, Right Bottom); Default margin is 5,15,5,15.
        /// </summary>
        public static Thickness LabelMargin = new Thickness(Margin5, Margin15, Margin5, Margin15);

        /// <summary>
        /// Method used to Notify the parent page of FrameworkElement and its corresponding VMField added in Rendering.
        /// </summary>
        internal Action<FrameworkElement, ViewModel.VMField, bool> NotifyAddFrameworkElementInRender;

        /// <summary>
        /// The complete section grid.
        /// </summary>
        internal Grid section = new Grid();

        /// <summary>
        /// Control width of the section.
        /// </summary>
        internal double ControlWidth;

        /// <summary>
        /// Label width of the section.
        /// </summary>
        internal double LabelWidth;

        /// <summary>
        /// List of VMField elements added to this section.
        /// </summary>
        internal IList<ViewModel.VMField> AddedVMFields { get; } = new List<ViewModel.VMField>();

        /// <summary>
        /// List of VMField elements in this section, including VMDetailField from VMRow
        /// </summary>
        internal List<ViewModel.VMField> VMFields { get; } = new List<ViewModel.VMField>();

        /// <summary>
        /// The FrameworkElement that gets built for this section in BuildToggleSection.
        /// </summary>
        public FrameworkElement ToggleSection { get; private set; }

        /// <summary>
        /// Describe for this section.
        /// </summary>
        public Metadata.DescribeSectionConfig DescribeSection { get; set; }

        /// <summary>
        /// List of TortenexBasePageFields added to this section.
        /// </summary>
        public List<TortenexBasePageField> PageFields { get; } = new List<TortenexBasePageField>();

        /// <summary>
        /// Used to determine whether this particular section needs to be render/include in BuildSection.
        /// </summary>
        public bool IsHiddenByRule { get; set; }

        /// <summary>
        /// ParentPage for this section.
        /// </summary>
        public TortenexPage ParentPage { get; set; }

        /// <summary>
        /// DataContext for this section.
        /// </summary>
        public ViewModel.VMBase DataContext { get; set; }

        /// <summary>
        /// Determines whether this section instance is part of the multipart section.
        /// </summary>
        public bool IsMultipartPartSection { get; set; }

        protected TortenexSectionRenderBase _sectionRender;

        /// <summary>
        /// Initialize a new instance of TortenexSection.
        /// </summary>
        /// <param name="parentPage">Parent TortenexPage containing this section</param>
        /// <param name="section">The describe for this section</param>
        public TortenexSection(TortenexPage parentPage, Metadata.DescribeSectionConfig section)
        {
            ParentPage = parentPage;
            Visible = Visibility.Visible;

            DescribeSection = section;

            // The renderer is chosen once here from the page state, so ParentPage must already be
            // set; a later change of VMState does not swap edit and view rendering.
            if (IsEditMode)
                _sectionRender = new TortenexSectionRenderEditMode { Parent = this };
            else
                _sectionRender = new TortenexSectionRenderViewMode { Parent = this };
        }

        /// <summary>
        /// Only one input to ToRender; a describe whose ToRender is false collapses the section
        /// whatever this holds.
        /// </summary>
        internal Visibility Visible { get; set; }

        /// <summary>
        /// The describe flag wins over Visible, so setting Visible alone cannot show a section the
        /// describe turns off.
        /// </summary>
        internal virtual Visibility ToRender()
        {
            if (!DescribeSection.ToRender)
                return Visibility.Collapsed;

            return Visible;
        }

        /// <summary>
        /// Determines whether the section is in edit mode.
        /// </summary>
        public bool IsEditMode => ParentPage is not null && ParentPage.VMState != SeltaVo.Metadata.eObjectState.vsPresent;

        /// <summary>
        /// Raised when a new section described as an element has been added to the list of sections. Can occur during dynamic display of sections
        /// or adding of new children section rows on the first display of the page.
        /// </summary>
        public event EventHandler<(List<object> element, object insertAfter)> MultipartElementAdded;

        /// <summary>
        /// Raised when a section element has been removed from the list of section. Can occur during the dynamic display of sections.
        /// </summary>
        public event EventHandler<List<object>> MultipartElementRemoved;

        /// <summary>
        /// Raised when a set of sections have been refreshed by altering their underlying column count or adding new rows to the child sections.
        /// </summary>
        public event EventHandler<(List<object> oldElements, List<object> newElements, object insertAfter)> MultipartElementsRefreshed;

        /// <summary>
        /// Raises the MultipartElementAdded event with the specified element descriptors.
        /// Note: The element parameter is a List<object> to represent the list of binding descriptors that may appear between separators.
        /// </summary>
        protected void RaiseMultipartElementAdded(List<object> element, object insertAfter)
        {
            MultipartElementAdded?.Invoke(this, (element, insertAfter));
        }

        /// <summary>
        /// Raises the MultipartElementRemoved event with the specified element descriptors.
        /// Note: The element parameter is a List<object> to represent the list of binding descriptors that may appear between separators.
        /// </summary>
        protected void RaiseMultipartElementRemoved(List<object> elements)
        {
            MultipartElementRemoved?.Invoke(this, elements);
        }

        /// <summary>
        /// Raises the MultipartElementsRefreshed with the specified old and new element descriptor lists. 
        /// Note: This is required when sections need to be completely redrawn as a result of a change in column count or adding new children section rows.
        /// </summary>
        protected void RaiseMultipartElementsRefreshed(List<object> oldElements, List<object> newElements, object insertAfter)
        {
            MultipartElementsRefreshed?.Invoke(this, (oldElements, newElements, insertAfter));
        }

        public virtual List<object> BuildMultiPartElements(Thickness margin, ViewModel.VMBase dataContext = null, bool showBorders = true,
            TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.Heading3TextBlockTypography)
        {
            return null;
        }

        /// <summary>
        /// Builds the toggle section.
        /// </summary>
        /// <param name="margin">The margin.</param>
        /// <param name="dataContext">The data context.</param>
        /// <returns> FrameworkElement with grid with the fields.</returns>
        public virtual FrameworkElement BuildToggleSection(Thickness margin, ViewModel.VMBase dataContext = null, bool showBorders = true,
            TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.Heading3TextBlockTypography)
        {
            section.Margin = margin;

            // Both horizontal margins are taken off the page width here, while BuildSection takes
            // off only the left one, so the same margin gives a wider grid there.
            if (!RenderSection(ParentPage.PageWidth - (margin.Left + margin.Right), dataContext))
            {
                // ToggleSection is cleared so callers never keep an element from an earlier build
                // when the section now has no children.
                ToggleSection = null;
                return ToggleSection;
            }

            // With a heading the grid is wrapped in an Expander and ToggleSection is the Expander;
            // without one ToggleSection is the grid itself.
            if (DescribeSection.UseHeading)
                ToggleSection = new Controls.Expander(
                    DescribeSection.Title,
                    section,
                    DescribeSection.SectionHeaderButtonInfo,
                    ParentPage.DataContext,
                    showBorders,
                    headerTypographyKey,
                    true);
            else
                ToggleSection = section;

            return ToggleSection;
        }

        /// <summary>
        /// Builds the section.
        /// </summary>
        /// <param name="margin">The margin.</param>
        /// <param name="dataContext">The data context.</param>
        /// <param name="showHeader">if set to <c>true</c> [show header].</param>
        /// <returns> FrameworkElement with grid with the fields.</returns>
        public virtual FrameworkElement BuildSection(Thickness margin, ViewModel.VMBase dataContext = null, bool showHeader = true)
        {
            section.Margin = margin;

            // Only the left margin is subtracted here; with a margin of 16 on a 1000 wide page the
            // grid is laid out for 984.
            if (!RenderSection(ParentPage.PageWidth - margin.Left, dataContext))
            {
                return null;
            }

            // The caller can suppress the header even when the describe asks for a heading; the
            // bare grid is then returned.
            if (!DescribeSection.UseHeading || !showHeader)
            {
                return section;
            }

            var textBlock = new TextBlock
            {
                Text = DescribeSection.Title
            };

            var border = new Border
            {
                Height = 38,
                BorderBrush = Tortenex.CrmDesktop.Common.Features.ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ThemeSpecialSecondaryLowElementColor),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(-16, 2, -16, 2),
                Padding = new Thickness(16, 0, 0, 0),
                Child = textBlock
            };

            var stkPanel = new StackPanel
            {
                Background = Tortenex.CrmDesktop.Common.Features.ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ThemeBaseLowColor),
                Children = { border, section }
            };

            return stkPanel;
        }

        /// <summary>
        /// Setups the grid columns.
        /// </summary>
        /// <param name="sectionWidth">Width of the section.</param>
        public virtual void SetupGridColumns(double sectionWidth)
        {
            _sectionRender.SetupGridColumns(sectionWidth);
        }

        /// <summary>
        /// Reorganizes the section specifically for the view mode section.
        /// </summary>
        public virtual void ReOrganizeSection()
        {
            // Runs the same placement pass that RenderSection ends with, using the field lists
            // collected at the last render.
            _sectionRender.OrganizeFields();
        }

        /// <summary>
        /// Renders the section.
        /// </summary>
        /// <param name="sectionWidth">Width of the section.</param>
        /// <param name="dataContext">The data context.</param>
        public virtual bool RenderSection(double sectionWidth, ViewModel.VMBase dataContext)
        {
            // A null dataContext leaves the grid's existing DataContext in place rather than
            // clearing it.
            if (dataContext != null)
            {
                //MULTIPART DEPENDS ON THIS!!!!
                section.DataContext = dataContext;
            }

            // Reset must come before SetupGridColumns, since column setup writes ControlWidth and
            // LabelWidth that the loop below hands to each field.
            _sectionRender.Reset();
            SetupGridColumns(sectionWidth);

            //remove existing fields in collection first for elements in VMSection
            VMFields.Clear();

            // because the collection is used to bind
            foreach (var pageField in PageFields)
            {
                // DisplayNone fields take no slot at all, unlike fields hidden by rule, which the
                // renderer skips only when placing.
                if (!pageField.DisplayNone)
                {
                    if (pageField.IsSpacer)
                    {
                        if (pageField is TortenexSpacerPageField spacer && spacer.IsFromHiddenField)
                            _sectionRender.RenderHiddenFieldSpacer();
                        else
                            _sectionRender.RenderSpacer();
                    }
                    else if (pageField.GetDescribe().SpanAllColumns)
                    {
                        // A full-width field gets the whole section width and no label.
                        pageField.ControlWidth = sectionWidth;
                        var control = pageField.CreateControl();
                        if (control != null)
                        {
                            _sectionRender.RenderSpanColumnControl(pageField, control);
                        }
                    }
                    else
                    {
                        pageField.ControlWidth = ControlWidth;
                        pageField.LabelWidth = LabelWidth;

                        FrameworkElement control = pageField.CreateControl();
                        FrameworkElement label = pageField.CreateLabel();
                        // A field is rendered when either part exists; with both null it takes no
                        // slot.
                        if (label != null || control != null)
                        {
                            _sectionRender.RenderField(pageField, label, control);
                        }
                    }
                }
            }

            // Placement waits until every field is collected because the row count depends on the
            // total.
            _sectionRender.OrganizeFields();
            // Hidden-field spacers add a zero-size child, so a section with only those still
            // counts as rendered.
            return section.Children.Count > 0;
        }

        public virtual void CleanUp()
        {
            // Puts the sorting index back to its initial value so later ordering starts from the
            // describe order.
            if (DescribeSection?.DescrSection is not null)
                DescribeSection.DescrSection.SortingIndex = DescribeSection.DescrSection.InitialIndex;
        }

        internal double CalculateMargin()
        {
            // Default of 30 is kept when the grid has fewer than two columns or anything below
            // throws.
            double result = (Margin15 * 2);
            try
            {
                if (section.ColumnDefinitions.Count >= 2)
                {
                    GridLength columnGridLeght = section.ColumnDefinitions[1].Width;
                    // Uses the second column's width value as a percentage of the grid width; with
                    // Width 800, a value of 24 and ControlWidth 380 this gives |192 - 380| = 188.
                    result = Math.Abs((section.Width * columnGridLeght.Value / 100) - ControlWidth);
                    return result;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Creates the tortenex page field.
        /// </summary>
        /// <param name="descrField">The tortenex field.</param>
        /// <returns> TortenexPageField declared as field element(TortenexLabel, TortenexTextBox, etc)</returns>
        protected virtual TortenexPageField CreateTortenexPageField(Metadata.DescribeFieldConfig descrField)
        {
            return descrField.CreateTortenexPageField();
        }

        /// <summary>
        /// Gets the tortenex component page field.
        /// </summary>
        /// <param name="descr">The tortenex component.</param>
        /// <returns></returns>
        protected virtual TortenexComponentPageField GetTortenexComponentPageField(Metadata.DescribeComponentConfig descr)
        {
            return descr.CreateTortenexPageField();
        }

        /// <summary>
        /// Gets a page field base on the describe.
        /// </summary>
        /// <param name="descr">The declaration to build an object to encapsulate it.</param>
        /// <returns> TortenexBasePageField </returns>
        protected TortenexBasePageField GetPageField(Metadata.DescribeBaseConfig descr)
        {
            TortenexBasePageField pageField = null;

            if (descr is Metadata.DescribeCompoundConfig compoundDescribe)
            {
                // Compound fields get this section through the constructor and return before the
                // Parent and converter setup below.
                return new TortenexCompoundPageField(compoundDescribe, this);
            }
            else if (descr.GetControlType() == ControlType.Spacer) //BasePageFactory "Spacer" creates TortenexPageField
            {
                // Spacers also return early; the flag decides later whether the spacer takes a
                // grid slot or only adds an empty child.
                return new TortenexSpacerPageField() { IsFromHiddenField = (descr as Metadata.DescribeSpacerFieldConfig)?.IsFromHiddenField ?? false };
            }
            else if (descr is Metadata.DescribeFieldConfig tortenexField)
            {
                // Hide spacers before controlling field
                pageField = tortenexField.HideControllingField ? null : CreateTortenexPageField(tortenexField);
            }
            else if (descr is Metadata.DescribeComponentConfig tortenexComponent)
            {
                pageField = GetTortenexComponentPageField(tortenexComponent);
            }

            if (pageField is not null)
            {
                pageField.Parent = this;
                if (pageField is TortenexPageField tortenexPageField)
                    tortenexPageField.SetBindingConverterParamter();
            }

            return pageField;
        }

        /// <summary>
        /// Builds each control describe into TortenexPageField.
        /// </summary>
        internal virtual void InitControls()
        {
            CreatePageFields(DescribeSection.PageFields);
        }

        /// <summary>
        /// Builds each control describe into TortenexPageField and adds it to the collection page fields.
        /// </summary>
        /// <param name="pageFields">List of PageFields to initialize from the DescribeSection.</param>
        internal virtual void CreatePageFields(List<Metadata.DescribeBaseConfig> pageFields)
        {
            foreach (Metadata.DescribeBaseConfig descr in pageFields)
            {
                // Fields marked ForNewOnly are dropped unless the record is new, so they never
                // reach PageFields in other states.
                if (descr.ForNewOnly && ParentPage.VMState != SeltaVo.Metadata.eObjectState.vsNew)
                    continue;

                TortenexBasePageField pageField = GetPageField(descr);
                if (pageField is null)
                    continue;

                // Each field is initialised against this section before it is added, so PageFields
                // only ever holds initialised fields.
                pageField.InitPageField(this);
                PageFields.Add(pageField);
            }
        }
    }
}
