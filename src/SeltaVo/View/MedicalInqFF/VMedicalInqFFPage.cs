/*
 * Builds the fulfillment page header button and filters the layout buttons. CreatePageHeaderButton
 * returns no button unless the current user owns a fulfillment that is not completed. It shows
 * Edit Response when one of the fulfillment's responses is owned by that user, saved and linked to
 * an interaction, and Create Response otherwise, each gated by the matching update or create
 * permission. DisplayButton hides every layout button when no view model or model is loaded, and
 * hides edit__v in view mode.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.CommonTypes;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.ViewModel.MedicalInqFFResponse;
using static SeltaVo.Settings.MessageCatalogConstants;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View;

namespace SeltaVo.View.MedicalInqFF;

class VMedicalInqFFPage : TortenexPage
{
  private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
  public VMedicalInqFFPage(SeltaVo.View.Metadata.DescribePageConfigBase descr) : base(descr) { }

  public override Button CreatePageHeaderButton()
  {
    var mif = (DataContext as VMMedicalInqFF).MedicalInqFF;
    if (mif != null)
    {
      var btn = new Button();
      var showCreateButton = false;
      var currentUserId = _metadataProvider.GetUserInfo()?.userId ?? null;
      if (mif.ownerid__v != currentUserId || mif.medical_inquiry_fulfillment_status__v == "completed__v")
      {
        return null;
      }
      if (mif.GetChild("medical_inquiry_fulfillment_response__vr") != null)
      {
        // One qualifying response is enough: same owner, status saved__v and a non-empty
        // interaction__v.
        if (mif.GetChild("medical_inquiry_fulfillment_response__vr").Cast<MMIFulfillmentResponse>().Any(x => x.ownerid__v == currentUserId && x.medical_inquiry_fulfillment_respo_status__v == "saved__v" && !string.IsNullOrEmpty(x.interaction__v)))
        {
          showCreateButton = true;
        }
      }
      if (showCreateButton)
      {
        // Without update permission on responses no button is shown, even when creating responses
        // would be allowed.
        if (!_metadataProvider.CanUpdate("medical_inquiry_fulfillment_response__v"))
        {
          return null;
        }
        var buttonText = MessageManager.getMessageCatalogWithDefault(
                MSG_MI_EDIT_RESPONSE, MSG_CAT_MEDICALINQUIRY, "Edit Response");

        AutomationProperties.SetName(btn, buttonText);
        AutomationProperties.SetItemType(btn, "TortenexTextButton");
        btn.Content = buttonText;
        btn.Style = (Style)Application.Current.Resources["BorderlessButtonStyle"];
        btn.VerticalAlignment = VerticalAlignment.Stretch;
        btn.HorizontalAlignment = HorizontalAlignment.Right;
        btn.Margin = new Thickness(16, 0, 16, 0);
        // Clicking runs CommandEditResponse from the page's fulfillment view model.
        btn.Command = (DataContext as VMMedicalInqFF).CommandEditResponse;
        return btn;
      }
      else
      {
        if (!_metadataProvider.CanCreate("medical_inquiry_fulfillment_response__v"))
        {
          return null;
        }

        // We need to restrict the create response from basic fulfillment request.
        // We can do that from page/button level to determine which are the type of the response we needed
        var responseObject = _metadataProvider.GetObjectTypeByApiName("medical_inquiry_fulfillment__v", "call2__v");

        // Create Response appears only when the call2__v object type exists on
        // medical_inquiry_fulfillment__v; otherwise the method falls through to return null.
        if (responseObject != null) {
          var buttonText = MessageManager.getMessageCatalogWithDefault(
              MSG_MI_CREATE_RESPONSE, MSG_CAT_MEDICALINQUIRY, "Create Response");

          AutomationProperties.SetName(btn, buttonText);
          AutomationProperties.SetItemType(btn, "TortenexTextButton");
          btn.Content = buttonText;
          btn.Style = (Style)Application.Current.Resources["BorderlessButtonStyle"];
          btn.VerticalAlignment = VerticalAlignment.Stretch;
          btn.HorizontalAlignment = HorizontalAlignment.Right;
          btn.Margin = new Thickness(16, 0, 16, 0);
          btn.Command = (DataContext as VMMedicalInqFF).CommandCreateResponse;
          return btn;
        }

      }

    }
    return null;

  }

  internal override bool DisplayButton(DescribeLayoutAction detail)
  {
    var vmMedicalInqFF = DataContext as VMMedicalInqFF;
    if (vmMedicalInqFF == null || vmMedicalInqFF.Model == null)
    {
      return false;
    }

    // In view mode the edit__v action is suppressed, and all other actions follow the base rule.
    if (ViewMode && detail.Name == "edit__v")
    {
      return false;
    }

    return base.DisplayButton(detail);
  }
}
