/*
 * Builds a call-report block for one medical-inquiry view model: a card holding the page's visible
 * sections, then a bound response-count heading and one response control per entry in the view
 * model's response list. The view model passed to the constructor becomes the DataContext, and
 * each Loaded event rebuilds the content by calling Render. While building the card, buildPage
 * gathers every field control from the rendered sections and hands them to the view model in a
 * single SetVMFields call.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalInqFF;

namespace SeltaVo.View.Controls.Call
{
   public sealed partial class VCallMIFFControl
   {
      internal VMMedicalInqFF vmMIFF = null;
      public VCallMIFFControl(VMMedicalInqFF viewModel)
      {
         this.InitializeComponent();
         // The control's DataContext is this same view model, so bindings added later without
         // their own source resolve against it.
         this.DataContext = vmMIFF = viewModel;
      }

      private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
      {
         Render();
      }

      private void Render()
      {
         var pageCtrl = buildPage(vmMIFF);
         // Clearing first means a second Loaded rebuilds the content instead of stacking a
         // duplicate copy.
         currentSP.Children.Clear();
         currentSP.Children.Add(pageCtrl);

         //Add Available Responses
         var availableResponsesCtrl = new StackPanel();
         var responsesCountTextBlock = new TextBlock
         {
            Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.TextLargeStrongStyle),
            Margin = new Microsoft.UI.Xaml.Thickness(0,0,0,16),
            VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Center,
         };
         // The binding sets no Source, so once the TextBlock is in the tree "ResponseCountText" is
         // read from the inherited DataContext, which is vmMIFF.
         responsesCountTextBlock.SetBinding(TextBlock.TextProperty, new Microsoft.UI.Xaml.Data.Binding(){Path = new Microsoft.UI.Xaml.PropertyPath("ResponseCountText")});
         availableResponsesCtrl.Children.Add(responsesCountTextBlock);
         var items = new ItemsControl();
         foreach (var VMMIFFR in vmMIFF.VMMedicalInqFFResponses)
         {
            VCallMIFR uc = new VCallMIFR(VMMIFFR, vmMIFF);
            items.Items.Add(uc);
         }
         availableResponsesCtrl.Children.Add(items);
         
         currentSP.Children.Add(availableResponsesCtrl);
      }
      
      private Microsoft.UI.Xaml.FrameworkElement buildPage(VMBase viewModel)
      {
         // Keyed by field definition name, so a later field with the same name replaces an earlier
         // one.
         Dictionary<string, VMField> VMFields = new Dictionary<string, VMField>();

         TortenexPage page = TortenexPageBuilder.CreateTortenexPage(viewModel);
         page.PageWidth = ViewUtils.GetVerticalPageWidth(); 
         var items = new ItemsControl();
         items.DataContext = viewModel;

         foreach (TortenexSection section in page.VSections)
         {
            // Sections whose ToRender result is not Visible add no UI and contribute no fields.
            if (section.ToRender() != Microsoft.UI.Xaml.Visibility.Visible) continue;
            section.DataContext = viewModel;
            Microsoft.UI.Xaml.UIElement sectionItem = section.BuildToggleSection(new Microsoft.UI.Xaml.Thickness(16, 0, 16, 16));
            // A section that builds no element is also skipped, so its fields stay out of the
            // dictionary.
            if (sectionItem == null) continue;

            // save for call to setVMFields
            foreach (var VMField in section.VMFields)
               VMFields[VMField.DescribeControl.DefnField.Name] = VMField;

            // Added fields are stored after the section's own fields and win on a name clash.
            foreach (var VMField in section.AddedVMFields)
               VMFields[VMField.DescribeControl.DefnField.Name] = VMField;

            //Add all sections to the content
            items.Items.Add(sectionItem);
         }
         // Runs once, after every section is processed, so the view model receives the full field
         // set.
         viewModel.SetVMFields(VMFields);
         
         return new Microsoft.UI.Xaml.Controls.Grid
         {
            Style = Microsoft.UI.Xaml.Application.Current.Resources["GridQuinaryCardSurfaceStyle"] as Microsoft.UI.Xaml.Style,
            Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 16),
            Children = {items},
         };
      }
   }
}
