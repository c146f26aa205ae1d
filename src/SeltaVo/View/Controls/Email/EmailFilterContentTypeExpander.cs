/*
 * Builds a "Content Type" filter expander for the email page from the given templates. The
 * constructor loads the content types those templates use, sorts them by label and makes one check
 * box per type. Checking or unchecking a box sets the type's IsSelected flag, adds it to or
 * removes it from the list that GetEmailTemplateFilter returns, and calls the caller's callback.
 * When no template has a content type, no expander is built and HasContent reports false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Repository;
using SeltaVo.Settings;
namespace SeltaVo.View.Controls.Email
{
    public class EmailFilterContentTypeExpander : IEmailPageFilterExpander
    {
        Expander _expander;
        Action _action;

        public EmailFilterContentTypeExpander(IEnumerable<EmailTemplateSummary> templateSummary, Action actionAfterSelectionChanged)
        {
            this._action = actionAfterSelectionChanged;
            this._AllContentTypes = this.GetContentTypesFromTemplates(templateSummary);
            this.BuldExpanderWithCheckboxes();
        }

        public Expander GetEmailFilterExpander { get { return this._expander; } }

        /// <summary>
        /// Returns the selection list itself rather than a copy, so callers see later check box
        /// changes through it; an empty list stands in only if the field is null.
        /// </summary>
        public object GetEmailTemplateFilter { get { return (this._selected == null) ? new List<ContentTypeDescription>() : this._selected; } }

        /// <summary>
        /// True when at least one box is checked. An indeterminate (null) state counts as
        /// unchecked, and an empty box list gives false.
        /// </summary>
        public bool IsFilterItemSelected { get { return this._checkBoxes?.Any((x) => { return x.IsChecked.GetValueOrDefault(); }) == true; } }

        public void LoadEvents()
        {
            this._expander.LoadEvents();
            foreach (var box in this._checkBoxes)
            {
                box.Checked += cb_Checked;
                box.Unchecked += cb_Unchecked;
            }
        }

        public void UnloadEvents()
        {
            this._expander.UnloadEvents();
            foreach (var box in this._checkBoxes)
            {
                box.Checked -= cb_Checked;
                box.Unchecked -= cb_Unchecked;
            }
        }

        public bool HasContent { get { return this._expander != null; } }

        #region privates

        List<CheckBox> _checkBoxes = new List<CheckBox>();

        List<ContentTypeDescription> _AllContentTypes;
        List<ContentTypeDescription> _selected = new List<ContentTypeDescription>();

        private void BuldExpanderWithCheckboxes()
        {
            StackPanel expanderContent = new StackPanel();

            if (this._AllContentTypes.Count == 0)
            {
                // no content types to filter on..no expander
                return;
            }

            FrameworkElement lastElement = null;

            foreach (var ct in this._AllContentTypes)
            {
                var checkbox = BuildCheckBox(ct);
                expanderContent.Children.Add(checkbox);
                lastElement = checkbox;
            }


            // Adds 8 to the bottom margin of the last box only. With the default 10,5,10,5 it
            // becomes 10,5,10,13, which leaves space below the list.
            if (lastElement != null)
            {
                var margin = lastElement.Margin;
                lastElement.Margin = new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom + 8);

            }

            // The header text comes from the message catalog and falls back to "Content Type" when
            // the catalog has no entry.
            var ccConstants = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_CONTENT_TYPE_FILTER, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Content Type");
            _expander = new Expander(ccConstants, expanderContent, null, null, false, TypographyThemeResourceKey.Sunrise15Bold);
            this.SetEmailFilterStyle(_expander);
        }

        private void SetEmailFilterStyle(Expander expd)
        {
            expd.ToggleButton.Background = new SolidColorBrush(Colors.Transparent);
            expd.ToggleButton.BorderBrush = new SolidColorBrush(Colors.Transparent);
            expd.ToggleButton.BorderThickness = new Thickness(0);
            expd.ToggleButton.Padding = new Thickness(15, 4, 0, 4);
        }

        CheckBox BuildCheckBox(ContentTypeDescription contentType)
        {
            var foreground = new SolidColorBrush(Colors.Black);
            // The font size is read from the application resource Sunrise14 and cast to double, so
            // that resource must exist and hold a double or the cast throws.
            var textblock = new TextBlock() { Foreground = foreground, FontSize = (double)Application.Current.Resources["Sunrise14"], Text = contentType.Label };
            string ctKey = "TortenexCheckBox";
            var checkbox = new CheckBox { Content = textblock, Margin = new Thickness(10, 5, 10, 5), Style = Microsoft.UI.Xaml.Application.Current.Resources[ctKey] as Style};

            checkbox.Tag = contentType;

            checkbox.Checked += cb_Checked;
            checkbox.Unchecked += cb_Unchecked;

            this._checkBoxes.Add(checkbox);

            // The handlers are attached before the initial state is set. If the control raises
            // Checked for this assignment, a type that is already selected goes into the selection
            // list and the callback runs.
            checkbox.IsChecked = contentType.IsSelected;

            return checkbox;
        }


        private void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            // Ignores the event if the sender is not a check box, if the box is indeterminate or
            // still checked, or if its Tag holds no content type.
            if (!(sender is CheckBox cb)) return;
            if (!cb.IsChecked.HasValue) return;
            if (cb.IsChecked.Value) return;
            if (!(cb.Tag is ContentTypeDescription contentType)) return;
            contentType.IsSelected = false;

            // The callback fires only when the selection actually changed, so a repeated Unchecked
            // for a type that was already removed does nothing.
            if (this._selected.Contains(contentType))
            {
                this._selected.Remove(contentType);

                this._action?.Invoke();
            }
        }

        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox cb)) return;
            if (!cb.IsChecked.HasValue) return;
            if (!cb.IsChecked.Value) return;
            if (!(cb.Tag is ContentTypeDescription contentType)) return;
            contentType.IsSelected = true;

            // Prevents duplicates: a type that is already in the list is not added again and not
            // reported twice.
            if (!this._selected.Contains(contentType))
            {

                this._selected.Add(contentType);
                this._action?.Invoke();
            }
        }

        private List<ContentTypeDescription> GetContentTypesFromTemplates(IEnumerable<EmailTemplateSummary> templateSummary)
        {
            var returnList = new List<ContentTypeDescription>();

            // Keeps each non-empty id once. For example, templates with ids A, A and empty give
            // just A. When no ids remain, no query runs and an empty list comes back.
            var idsList = templateSummary.Where(x => !String.IsNullOrEmpty(x.ContentTypeId)).Select(x => x.ContentTypeId).Distinct().ToList();

            if (idsList.Count == 0) return returnList;

            var idsQueryClause = StringUtils.ToCommaSeperated(idsList);

            var service = DataServiceFactory.GetInstance();
            service.ObjectName = "content_type__v";
            service.SelectFields = new HashSet<string> { "id", "name__v" };

            // Limits the content_type__v query to the collected ids and fetches only id and
            // name__v.
            service.WhereClause = $"id in {idsQueryClause}";

            service.Execute(true);

            foreach (var ct in service.GetSObjects().Cast<Model.MContentType>())
            {
                returnList.Add(new ContentTypeDescription(ct));
            }

            return returnList.OrderBy(x => x.Label).ToList();
        }

        public void Reset()
        {
            // When the handlers are attached, unchecking each box runs cb_Unchecked. That removes
            // the type from the selection and calls the callback once for each box that was
            // selected.
            foreach (var cb in this._checkBoxes)
            {
                cb.IsChecked = false;
            }
        }


        #endregion
    }
}
