/*
 * Picks which template an email preview uses and turns key presses into a three-way answer for
 * bindings. The two template selectors each read an enum on a VMPreviewEmail and return one of
 * three templates assigned to the selector, or a fixed default when the item is another type. The
 * key converter is separate and returns a nullable bool, marking Space and Enter as handled. The
 * classes share no state.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.Email;
using Windows.System;

namespace SeltaVo.View.Controls.Email
{
    public class SubjectTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ReadOnlyTemplate { get; set; }
        public DataTemplate CustomTextTemplate { get; set; }
        public DataTemplate PickListTemplate { get; set; }

        protected override DataTemplate? SelectTemplateCore(
            object item, DependencyObject container)
        {
            // Items that are not a VMPreviewEmail, null included, get the read-only template, as
            // does any SubjectStyle value not listed below.
            if (item is not VMPreviewEmail vmEmail)
                return ReadOnlyTemplate;

            return vmEmail.SubjectStyle switch
            {
                SubjectStyle.EditableText => CustomTextTemplate,
                SubjectStyle.ReadOnlyText => ReadOnlyTemplate,
                SubjectStyle.PickList => PickListTemplate,
                _ => ReadOnlyTemplate
            };
        }
    }

    public sealed class KeyPressedArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool? i_retVal = null;
            KeyRoutedEventArgs? i_args = (KeyRoutedEventArgs) value;
            // A null argument gives false rather than null, so a missing event reads the same as a
            // key that is ignored.
            if (i_args == null) { i_retVal = false; return i_retVal; }
            if ((i_args.Key == VirtualKey.Space) || (i_args.Key == VirtualKey.Enter))
            {
                // Marking the event handled keeps Space and Enter from routing on to further
                // handlers.
                i_args.Handled = true;
                i_retVal = true;
            }
            else if (i_args.Key == VirtualKey.Back)
            {
                i_retVal = null;  // back key deletes text, so we don't use it here
            }
            else
            {
                i_retVal = false; // key was pressed, but it wasn't one we care about
            }
            return i_retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // Returns the value unchanged, because no key event can be rebuilt from the result.
            return value;
        }
    }

    public class ComposerContextTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CreateNewTemplate { get; set; }
        public DataTemplate EditSavedTemplate { get; set; }
        public DataTemplate ViewSavedTemplate { get; set; }

        protected override DataTemplate? SelectTemplateCore(
            object item, DependencyObject container)
        {
            // Non-VMPreviewEmail items default to the create-new template, while any
            // ComposerContext other than CreateNew or EditSaved falls to the view-saved template.
            if (item is not VMPreviewEmail vmEmail)
                return CreateNewTemplate;

            return vmEmail.ComposerContext switch
            {
                EmailComposerContext.CreateNew => CreateNewTemplate,
                EmailComposerContext.EditSaved => EditSavedTemplate,
                _ => ViewSavedTemplate
            };
        }
    }
}
