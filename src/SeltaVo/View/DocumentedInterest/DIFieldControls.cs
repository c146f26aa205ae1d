/*
 * Supplies the controls for documented-interest fields in place of the default control the base
 * page field would build. The expiration date, interest category and scientific interest fields
 * fall back to base.CreateControlInstance when the field is read-only or the data context is not a
 * VMDocumentedInterest. Otherwise they build a dedicated button or multi-select bound to a
 * sub-view-model. The text field always builds its own control, which shows
 * model.documented_interest_text__v as HTML. It uses a RichTextBlock when read-only and a CKEditor
 * control when editable. The editor is kept in a field so Cleanup can release it.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.DocumentedInterest;
using SeltaVo.View.Controls.Suggestions;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.DocumentedInterest;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.DocumentedInterest;

//Control for DI Documented interested
class DIDocumentedInterestTextPageField : TortenexPageField
{
    public DIDocumentedInterestTextPageField(DescribeFieldConfig descr) : base(descr)
    {
    }

    private TortenexCKEditorControl _ckEditorControl;

    internal override FrameworkElement CreateControlInstance()
    {
        // OneWay for read-only fields so the display never writes back, TwoWay so edits in the
        // editor flow into the model property.
        var binding = new Binding
        {
            Path = new PropertyPath("Model.documented_interest_text__v"), Mode = VMField.ReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
        };
        if (VMField.ReadOnly)
        {
            var richText = new RichTextBlock()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            richText.SetBinding(RichTextBlockHelper.HtmlTextProperty, binding);
            // In edit mode, read-only text is framed with the theme's disabled text-box
            // background, border, radius and padding so it lines up with other disabled inputs; in
            // view mode it is shown bare.
            if (Parent.IsEditMode)
            {
                return new Border
                {
                    Background = Application.Current.Resources["TextControlBackgroundDisabled"] as Microsoft.UI.Xaml.Media.SolidColorBrush,
                    BorderBrush = Application.Current.Resources["TextControlBorderBrushDisabled"] as Microsoft.UI.Xaml.Media.SolidColorBrush,
                    BorderThickness = (Thickness)Application.Current.Resources["TextControlBorderThemeThickness"],
                    CornerRadius = (CornerRadius)Application.Current.Resources["ControlCornerRadius"],
                    Child = richText,
                    Padding = (Thickness)Application.Current.Resources["TextControlThemePadding"]
                };
            }
            return richText;
        }
        
        // Stored so Cleanup can reach the editor; it stays null when the read-only branch ran,
        // which is why Cleanup uses a null-conditional call.
        _ckEditorControl = new TortenexCKEditorControl();
        _ckEditorControl.SetBinding(TortenexCKEditorControl.RichTextProperty, binding);
        return _ckEditorControl;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        _ckEditorControl?.Cleanup();
    }
}

//Control for DI Expiration Date
class DIExpirationDatePageField : TortenexPageField
{
    public DIExpirationDatePageField(DescribeFieldConfig descr) : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        if (VMField.ReadOnly)
        {
            return base.CreateControlInstance();
        }

        FrameworkElement rc;
        // Source is a bool captured once at creation rather than a property path, so later changes
        // to ReadOnly do not re-enable or disable the button.
        var binding = new Binding { Source = !VMField.ReadOnly, Mode = BindingMode.OneWay };
        // Only documented-interest contexts get the dedicated expiration-date button; any other
        // data context gets the default control.
        if (GetDataContext() is VMDocumentedInterest)
        {
            rc = new DIExpirationDateButton();
            rc.SetBinding(Control.IsEnabledProperty, binding);
        }
        else
        {
            rc = base.CreateControlInstance();
        }

        return rc;
    }
}

//Control for DI Interest Category
class DIInterestCategoryPageField : TortenexPageField
{
    public DIInterestCategoryPageField(DescribeFieldConfig descr) : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        if (VMField.ReadOnly)
        {
            return base.CreateControlInstance();
        }

        FrameworkElement rc;

        if (GetDataContext() is VMDocumentedInterest documentedInterestVM)
        {
            // The combo box's DataContext is the category sub-view-model, so the relative path
            // SelectedInterestCategories in the binding below resolves against it, not the page
            // view-model.
            var multiSelect = new MultiSelectComboBox() 
            { 
                MultiSelectComboBoxSource = documentedInterestVM.DIInterestCategoryVM.DisplayInterestCategories,
                IsEnabled = !VMField.ReadOnly,
                DisplayMemberPath = "Label",
                DefaultText = documentedInterestVM.DIInterestCategoryVM.PlaceHolderText,
                DataContext = documentedInterestVM.DIInterestCategoryVM
            };
            // PropertyChanged trigger pushes every selection change back to the sub-view-model
            // immediately instead of waiting for focus loss.
            multiSelect.SetBinding(MultiSelectComboBox.SelectedItemsProperty, new Binding
            {
                Path = new PropertyPath("SelectedInterestCategories"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            rc = multiSelect;
        }
        else
        {
            rc = base.CreateControlInstance();
        }

        return rc;
    }
}

//Control for DI SciInterest
class DIScientificInterestPageField : TortenexPageField
{
    public DIScientificInterestPageField(DescribeFieldConfig descr) : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        if (VMField.ReadOnly)
        {
            return base.CreateControlInstance();
        }

        FrameworkElement rc;

        if (GetDataContext() is VMDocumentedInterest documentedInterestVM)
        {
            var binding = new Binding { Source = !VMField.ReadOnly, Mode = BindingMode.OneWay };
            // The button works against the scientific-interest sub-view-model, not the whole
            // documented-interest view-model.
            rc = new DIScientificInterestButton()
            { 
                DataContext = documentedInterestVM.DIScientificInterestVM
            };
            rc.SetBinding(Control.IsEnabledProperty, binding);
        }
        else
        {
            rc = base.CreateControlInstance();
            // When the default control is a TextBox, wrapping is turned off so the value stays on
            // one line.
            if (rc is TextBox tb)
            {
                tb.TextWrapping = TextWrapping.NoWrap;
            }
        }

        return rc;
    }
}
