/*
 * Rebuilds the label and editor for a VMConsentSource each time the control loads or its data
 * context changes, after sizing itself to the app window. A source without its own PageField gets
 * a new TortenexPageField forced into read-only display, with a plain TextBlock label. A source
 * with one uses that field's label, switched to edit mode when it is a TortenexLabel. The editor
 * comes from CreateControlInstance with error decorations when the describe control has no parent,
 * and from CreateControl otherwise.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.ConsentCapture;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.Common;

namespace SeltaVo.View.ConsentCapture
{
    public sealed partial class ViewEditConsentSource : UserControl
    {
        public ViewEditConsentSource()
        {
            this.InitializeComponent();
        }

        private void UserControl_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            UpdateControl();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControl();
        }
        private void UpdateControl()
        {
            UpdateControlSize();
            // Both holders are cleared on every call, since Loaded and DataContextChanged can both
            // fire and would otherwise stack copies; this also happens before the null check, so a
            // context without a describe control leaves the control empty.
            ContolHolder.Children.Clear();
            LabelHolder.Children.Clear();
            VMConsentSource consentSource = DataContext as VMConsentSource;
            TortenexPageField currentPage = null;
            if (consentSource == null || consentSource.DescribeFieldControl == null)
            {
                return;
            }
            currentPage = consentSource.PageField;
            if (currentPage == null)
            {
                currentPage = new TortenexPageField(consentSource.DescribeFieldControl);
                // The converter parameter carries the field, the consent source and
                // ForceReadOnlyMode = true, so the value converter gets what it needs to show the
                // value read-only.
                currentPage.PageFieldBinding.ConverterParameter = new VMSourceToViewTargetParameter { VMField = currentPage.VMField, ForceReadOnlyMode = true, VMObject = consentSource };
                
                // The label text comes straight from the describe control, with a 7-pixel bottom
                // margin matching the edit-mode label.
                TextBlock txtblock = new TextBlock{ Text = consentSource.DescribeFieldControl.Label, Margin = new Thickness(0,0,0,7), Style = Application.Current.Resources["BodyTextBlockStyle"] as Style };
                LabelHolder.Children.Add(txtblock);
            }
            else
            {
                FrameworkElement LabelControl = currentPage.CreateLabel();
                // Only TortenexLabel instances are switched to edit mode; CreateLabel may return
                // null, as the hidden field does.
                if (LabelControl is TortenexLabel)
                {
                    (LabelControl as TortenexLabel).IsEditMode = true;
                    LabelControl.Margin = new Thickness(0, 0, 0, 7);
                    
                }
                if (LabelControl != null)
                {
                    LabelHolder.Children.Add(LabelControl);
                }
            }

            // A describe control with no parent gets the bare control instance plus error visuals;
            // otherwise the fuller CreateControl path is used.
            if (currentPage.VMField.DescribeControl.Parent == null)
            {
                FrameworkElement Control = currentPage.CreateControlInstance();
                if (Control != null)
                {
                    currentPage.AddErrorBorderBindings(Control);
                    // AddErrorTextBlocks returns the element to place, which may differ from the
                    // one passed in, so its result replaces Control.
                    Control = currentPage.AddErrorTextBlocks(Control);
                    ContolHolder.Children.Add(Control);
                }
            }
            else
            {
                var Control = currentPage.CreateControl();
                ContolHolder.Children.Add(Control);
            }
        }
        public void UpdateControlSize()
        {
            // Width and height are copied from the window bounds at each update and not tracked
            // afterwards.
            this.Width = App.Window.Bounds.Width;
            this.Height = App.Window.Bounds.Height;
        }
    }
}
