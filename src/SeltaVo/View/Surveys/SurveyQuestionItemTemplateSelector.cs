/*
 * Picks the XAML data template that renders a survey question by matching the question's object
 * type API name against fixed keys and returning the template held in the matching property. Items
 * that are not SurveyQuestionItem, and names matching no key, get whatever the base selector
 * returns. An unassigned template property is returned as null for its type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Survey;

namespace SeltaVo.View.Surveys
{
    /// <summary>
    /// Chooses a question template by its object type API name; unknown types fall back to the base
    /// selector.
    /// </summary>
    public class SurveyQuestionItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextBoxTemplate { get; set; }
        public DataTemplate LongTextBoxTemplate { get; set; }
        public DataTemplate DatePickerTemplate { get; set; }
        public DataTemplate DateTimePickerTemplate { get; set; }
        public DataTemplate MultiSelectTemplate { get; set; }
        public DataTemplate NumberTemplate { get; set; }
        public DataTemplate DecimalTemplate { get; set; }
        public DataTemplate PicklistTemplate { get; set; }
        public DataTemplate RadioButtonTemplate { get; set; }
        public DataTemplate DescriptionTemplate { get; set; }
        /// <summary>
        /// Called by the items control for each item it renders; the container argument is only
        /// passed on to the base selector.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if(item is SurveyQuestionItem surveyQuestionItem)
            {
                // Matching is exact and case-sensitive, so "Text__v" or a null name goes to the
                // default arm and the base selector.
                return surveyQuestionItem.QuestionObjectTypeApiName switch
                {
                    "text__v" => this.TextBoxTemplate,
                    "long_text__v" => this.LongTextBoxTemplate,
                    "date__v" => this.DatePickerTemplate,
                    "datetime__v" => this.DateTimePickerTemplate,
                    "multiselect__v" => this.MultiSelectTemplate,
                    "number__v" => this.NumberTemplate,
                    "decimal__v" => this.DecimalTemplate,
                    "picklist__v" => this.PicklistTemplate,
                    "radio__v" => this.RadioButtonTemplate,
                    "description__v" => this.DescriptionTemplate,
                    _ => base.SelectTemplateCore(item, container)
                };
            }
            return base.SelectTemplateCore(item, container);
        }
    }
}
