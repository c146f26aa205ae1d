/*
 * Handles speaker rows on an event, keeping the event it was built with for navigation. Create
 * navigation opens the speaker selector directly only when exactly one speaker object type may be
 * created. PrepareCreate hands back the strategy itself rather than a field dictionary.
 */
using System;
using System.Linq;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM;

public class EMEventSpeakerObjectStrategy : EMManageSheetObjectStrategyBase
{
    private readonly MEMEvent _event;

    public EMEventSpeakerObjectStrategy(MEMEvent @event)
    {
        _event = @event;
    }

    public override (Type TargetType, object Parameter)? ResolveCreateNavigation(MEMEvent emEvent)
    {
        var objectTypes = _metadataProvider
            .GetObjectTypes("em_event_speaker__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.CreateOnly)
            .ToArray();
        // With zero or several creatable types there is no single target, so null is returned;
        // NavigateToSpeakerSelector takes an explicit type id instead.
        if (objectTypes.Length != 1)
        {
            return null;
        }

        // Uses the stored event, not the emEvent argument.
        return (VMEMSpeakerSelector.PageType, new VMEMSpeakerSelector(_event, objectTypes.First().Id));
    }

    public override object PrepareCreate(MEMEvent emEvent, string objectName, string eventFieldName)
    {
        return this;
    }

    public void NavigateToSpeakerSelector(string objectTypeId)
    {
        _navigationService.Navigate(VMEMSpeakerSelector.PageType, new VMEMSpeakerSelector(_event, objectTypeId));
    }
}
