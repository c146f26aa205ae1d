/*
 * Shows the survey target's employee comment field in a collapsible section once comments are
 * optional or required and the report is past in_progress__v. BuildToggleSection stores the view
 * model and model that RenderSection reads, so it has to run first. RenderSection checks field
 * metadata and layout, sets the field config's required and read-only flags from the model, and
 * adds one page field. It then places that field's label in row 0 and its control in row 1.
 * Whether a control appears, and what it shows, depends on whether the signed-in user is the
 * target's employee and on the report status.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Views.Features;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Survey;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Surveys
{
    public class SurveyTargetACRRepCommentSection : TortenexSection
    {
        /// <summary>
        /// Set by BuildToggleSection and read by RenderSection; both stay unset until a
        /// VMSurveyTarget data context arrives.
        /// </summary>
        private VMSurveyTarget _VMSurveyTarget;
        private MSurveyTarget _stModel;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator
            .Current.GetInstance<IMetadataProvider>();
        
        public SurveyTargetACRRepCommentSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }
        
        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null,
            bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.SubtitleText)
        {
            _VMSurveyTarget = dataContext as VMSurveyTarget;
            if(_VMSurveyTarget == null)
            {
                return null;
            }
            _stModel = _VMSurveyTarget.SurveyTargetModel;
            
            // Employee comment is enabled and the report is no longer in progress
            if((_stModel.enable_employee_comment__v == "comment_optional__v" || _stModel.enable_employee_comment__v == "comment_required__v") 
               && (_stModel.report_status__v != "in_progress__v"))
            {
                section.Margin = margin;
                // Fields get the page width less the left margin; a false result means metadata or
                // layout ruled the comment out.
                if (!RenderSection(ParentPage.PageWidth - margin.Left, dataContext))
                {
                    return null;
                }

                // If no page fields are being displayed, don't build this section
                if (section.Children.Count == 0)
                {
                    return null;
                }

                return new SeltaVo.View.Controls.Expander(DescribeSection.Title, section, null, null, showBorders, headerTypographyKey, true)
                {
                    Name = "RepCommentExpander"
                };
            }

            return null;
        }

        public override bool RenderSection(double sectionWidth, VMBase dataContext)
        {
            // A rep here is the signed-in user whose ID equals the target's employee__v.
            bool isRepUser = _stModel.employee__v == _metadataProvider.GetUserInfo().userId;
            var objectField = _metadataProvider.GetObjectField("employee_comment__v", "survey_target__v", true);
            var enabledObjectField = _metadataProvider.GetObjectField("enable_employee_comment__v", "survey_target__v", true);
            // Both the comment field and its enable flag must exist in survey_target__v metadata,
            // and the comment must be on the layout for this target's object type.
            if (objectField == null || enabledObjectField == null
                || !_metadataProvider.IsFieldOnLayout("survey_target__v", _stModel.object_type__v, "employee_comment__v", false))
            {
                return false;
            }
            // For reps, the object field must be editable
            if (isRepUser && !objectField.Editable)
            {
                return false;
            }

            if (dataContext != null)
            {
                section.DataContext = dataContext;
            }

            // Scans every vertical section of the page describe for the employee_comment__v field,
            // skipping the section titled ENHCD_COACHING_COMMENT_SECTION_HEADER. The loop breaks
            // after the first newly added page field, so at most one is added per call, and a
            // field already present keeps the scan going.
            foreach (DescribeSectionConfig describeSection in ParentPage.DescribePage.VSections)
            {
                var describeBaseConfig = describeSection.PageFields
                    .FirstOrDefault(x => x is DescribeFieldConfig && (x as DescribeFieldConfig).DefnField.Name == "employee_comment__v");
                if (describeBaseConfig != null 
                    && describeSection.DescrSection.Title != "ENHCD_COACHING_COMMENT_SECTION_HEADER")
                {
                    // Required mirrors comment_required__v, so comment_optional__v clears it; both
                    // flags are set before GetPageField is called with this config.
                    if (_stModel.enable_employee_comment__v == "comment_required__v")
                    {
                        describeBaseConfig.Required = true;
                    }
                    else
                    {
                        describeBaseConfig.Required = false;              
                    } 
                    
                    // For reps the comment is editable until the report is completed__v; for other
                    // users the config's read-only flag is left as it was.
                    if (isRepUser)
                    {
                        if (_stModel.report_status__v == "completed__v")
                        {
                            describeBaseConfig.ReadOnly = true;
                        }
                        else
                        {
                            describeBaseConfig.ReadOnly = false;
                        }
                    }
                    
                    var pageField = GetPageField(describeBaseConfig);
                    if (pageField != null)
                    {
                        pageField.InitPageField(this);
                        if (!PageFields.Contains(pageField))
                        {
                            PageFields.Add(pageField);
                            break;
                        }
                    }
                }
            }
            
            // Don't render the section if no page fields are added
            if (PageFields.Count == 0)
            {
                return false;
            }
            
            // Only the first page field is laid out, in a grid of two auto-height rows.
            var pageField0 = PageFields[0];
            section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // VMFields is emptied here and refilled from the field only when a control is shown.
            VMFields.Clear();

            pageField0.GetDescribe();
            pageField0.ControlWidth = ControlWidth;
            pageField0.LabelWidth = LabelWidth;
            FrameworkElement control = null;

            // A rep gets the field in under_employee_review__v or completed__v. Another user gets
            // it only in view mode: as placeholder text while under_employee_review__v, and as the
            // real field once completed__v. In every other case control stays null and only the
            // label is shown.
            if (isRepUser)
            {
                if (_stModel.report_status__v == "under_employee_review__v" ||
                    _stModel.report_status__v == "completed__v")
                {
                    control = pageField0.CreateControl();

                    if (control is StackPanel stackPanel)
                    {
                        // CreateControl may return a StackPanel, so the comment TextBox is
                        // searched among its descendants by EmployeeCommentControlName.
                        var textBox = stackPanel.GetDescendantsOfType<TextBox>().FirstOrDefault(x => x.Name == EmployeeCommentPageField.EmployeeCommentControlName);
                        if (textBox != null)
                        {
                            // Height is capped at 300, and vertical scroll chaining, the vertical
                            // rail and horizontal scrolling are turned off on the box.
                            textBox.MaxHeight = 300;
                            ScrollViewer.SetIsVerticalScrollChainingEnabled(textBox, false);
                            ScrollViewer.SetIsVerticalRailEnabled(textBox, false);
                            ScrollViewer.SetHorizontalScrollMode(textBox, ScrollMode.Disabled);
                        }
                    }
                    else if (control is TextBox textBox)
                    {
                        textBox.MaxHeight = 300;
                        ScrollViewer.SetIsVerticalScrollChainingEnabled(textBox, false);
                        ScrollViewer.SetIsVerticalRailEnabled(textBox, false);
                        ScrollViewer.SetHorizontalScrollMode(textBox, ScrollMode.Disabled);
                    }
                }
            }
            else
            {
                if (_VMSurveyTarget.IsViewMode())
                {
                    if (_stModel.report_status__v == "under_employee_review__v")
                    {
                        control = pageField0.CreateControl();

                        if (control is StackPanel stackPanel1)
                        {
                            var textBox1 = stackPanel1.GetDescendantsOfType<TextBox>()
                                .FirstOrDefault(x => x.Name == EmployeeCommentPageField.EmployeeCommentControlName);
                            if (textBox1 != null)
                            {
                                // A non-rep viewing a report under employee review sees the
                                // localized ENHCD_COACHING_EMP_COM_ENABLED message, default
                                // "Employee Comment Enabled", in place of the comment text.
                                textBox1.Text = MessageManager.getMessageCatalogWithDefault("ENHCD_COACHING_EMP_COM_ENABLED",
                                    MessageCatalogConstants.MSG_CAT_SURVEYS,
                                    "Employee Comment Enabled");
                            }
                        }
                        else if (control is TextBlock textBlock)
                        {
                            textBlock.Text = MessageManager.getMessageCatalogWithDefault("ENHCD_COACHING_EMP_COM_ENABLED",
                                MessageCatalogConstants.MSG_CAT_SURVEYS,
                                "Employee Comment Enabled");
                        }
                    }
                    else if (_stModel.report_status__v == "completed__v")
                    {
                        control = pageField0.CreateControl();
                    }
                }
            }

            // The label is added whenever CreateLabel returns one, even with no control, in row 0
            // with 16 above and 12 below.
            var label = pageField0.CreateLabel();
            if (label != null)
            {
                label.Name = "RepCommentFieldLabel";
                label.Margin = new Thickness(0, 16, 0, 12);
                section.Children.Add(label);
                NotifyAddFrameworkElementInRender?.Invoke(label, pageField0.GetVMField(), true);
                Grid.SetRow(label, 0);
            }

            if (control != null)
            {
                VMFields.AddRange(pageField0.GetVMFields());
                control.Margin = new Thickness(0, 0, 0, 16);
                control.HorizontalAlignment = HorizontalAlignment.Stretch;
                control.VerticalAlignment = VerticalAlignment.Stretch;
                section.Children.Add(control);
                NotifyAddFrameworkElementInRender?.Invoke(control, pageField0.GetVMField(), false);
                Grid.SetRow(control, 1);
            }
            

            // True when at least the label or the control was added; BuildToggleSection also
            // returns null for an empty grid.
            return section.Children.Count > 0;
        }
    }
}
