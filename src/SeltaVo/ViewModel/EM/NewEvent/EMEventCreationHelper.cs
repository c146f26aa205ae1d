/*
 * Decides, when the user asks to create an event, whether a selector must be shown or whether the
 * event can open straight away with default values, and builds the initial field values for the
 * new record. The helper owns a VMEMEventObjectTypes whose callback is EMParametersSelected.
 * Because of that, both a chosen menu item and the automatic default path end in that one method.
 * Failures on either path are signalled through the view model's EventCreationErrorThrown subject.
 */
namespace SeltaVo.ViewModel.EM.NewEvent;

using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Prism.Commands;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.Settings;

/// <summary>
/// Holds the object type, country and configuration ids chosen for a new event. All three must be
/// non-empty for EMParametersSelected to navigate.
/// </summary>
public struct EMParameters
{
 public string objectTypeId;
 public string countryId;
 public string eventConfigurationId;

 public EMParameters(string objectTypeId, string countryId, string eventConfigurationId)
 {
  this.objectTypeId = objectTypeId;
  this.countryId = countryId;
  this.eventConfigurationId = eventConfigurationId;
 }
}

public class EMEventCreationHelper
{
 private readonly IEMEventCreationDataService _createService;
 private readonly IMetadataProvider _metadata;
 private readonly INavigationService _navigationService;

 public VMEMEventObjectTypes ObjectTypesVM { get; }

 public EMEventCreationHelper(IEMEventCreationDataService createService, IMetadataProvider metadata, INavigationService navService)
 {
  _createService = createService;
  _metadata = metadata;
  _navigationService = navService;

  // InitRecordTypes is called with the create filter here and again in
  // ReloadCreateableObjectTypes.
  ObjectTypesVM = new VMEMEventObjectTypes(EMParametersSelected);
  ObjectTypesVM.InitRecordTypes(EMEventSchema.name, ObjectTypeFilter.CREATE_OBJECT);
 }
 
 public async void CreateButtonExecute()
 {
  // When either selector applies, this method stops here. The choice arrives later through the
  // view model callback into EMParametersSelected.
  var shouldShowSelector = ShouldShowSelector();
  if (shouldShowSelector)
  {
   return;
  }

  // With no selector there is at most one object type, so the first one is used. A missing type or
  // no default match ends in the error signal.
  var firstObjectType = ObjectTypesVM.ObjectTypes.FirstOrDefault()?.id;
  if (firstObjectType != null)
  {
   var defaultCountryAndConfiguration = _createService.FetchDefaultCountryAndConfig(firstObjectType);
   // The pattern only matches a non-null tuple whose two members are both non-null.
   if (defaultCountryAndConfiguration is (string countryId, string configId))
   {
    var emParameters = new EMParameters(firstObjectType, countryId, configId);
    EMParametersSelected(emParameters);
    return;
   }
  }

  await ThrowEventCreateError();
 }

 public async Task ThrowEventCreateError()
 {
  // Observers of the subject run synchronously during OnNext; the method contains no await, so the
  // returned task is already complete.
  ObjectTypesVM.EventCreationErrorThrown.OnNext(Unit.Default);
 }

 /// <summary>
 /// Check if we should show the spotlight selector
 /// </summary>
 /// <returns>True, when we should show the selector, else false.</returns>
 public bool ShouldShowSelector()
 {
  return ObjectTypesVM.ShowObjectTypeSelector || ObjectTypesVM.ShowCountrySelector;
 }
    
 public async void EMParametersSelected(EMParameters emParameters)
 {
  // An empty id, such as the one from an object type item whose default lookup found nothing,
  // raises the error instead of navigating.
  if (emParameters.objectTypeId.IsNothing()
      || emParameters.countryId.IsNothing()
      || emParameters.eventConfigurationId.IsNothing())
  {
   await ThrowEventCreateError();
   return;
  }

  var eventValues = GetInitialEventValues(emParameters);
  _navigationService.NavigateToNewObject(eventValues);
 }

 private Dictionary<string, object> GetInitialEventValues(EMParameters emParameters)
 {
  return new Dictionary<string, object>
  {
   { MSObjectSchema.fldSObjName, EMEventSchema.name },
   { EMEventSchema.fldName, string.Empty },
   { EMEventSchema.fldRecordTypeID, emParameters.objectTypeId },
   { EMEventSchema.fldCountry, emParameters.countryId },
   { EMEventSchema.fldEventConfiguration, emParameters.eventConfigurationId },
   { EMEventSchema.fldStatus, GetDefaultEventStatus(emParameters.objectTypeId) } //default status
  };
 }

 public string GetDefaultEventStatus(string objectTypeId)
 {
  // Uses the first picklist entry marked as default for this object type; if there is none, the
  // requested status is used.
  return _metadata
   .GetPicklistEntries(EMEventSchema.name, EMEventSchema.fldStatus, objectTypeId)
   .FirstOrDefault(x => x.DefaultValue)
   ?.Name ?? EMEventSchema.fldStatusString(EMEventSchema.Status.requested);
 }

 public void ReloadCreateableObjectTypes()
 {
  ObjectTypesVM.InitRecordTypes(EMEventSchema.name, ObjectTypeFilter.CREATE_OBJECT);
 }
}
