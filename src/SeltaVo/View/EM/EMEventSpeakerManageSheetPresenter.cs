/*
 * Handles "create" for event speakers. It casts the create context to the speaker strategy and the
 * anchor to a `Button`; either cast throws if the type is wrong. It builds a flyout below the
 * button whose content is a record type selector limited to available `em_event_speaker__v` types.
 * Choosing a type hands the selected `object_type__v` to the strategy's speaker selector
 * navigation.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.CLM;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    public class EMEventSpeakerManageSheetPresenter : EMManageSheetPresenterBase
    {
        public override void ShowCreate(object createContext, object anchor)
        {
            var strategy = (EMEventSpeakerObjectStrategy)createContext;
            var addButton = (Button)anchor;
            TortenexFlyout flyout = new TortenexFlyout
            {
                IsOpen = false,
                Placement = Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom,
                PlacementTarget = addButton
            };
            var args = new Dictionary<string, object>
            {
                { "SObjName", "em_event_speaker__v" }
            };

            var viewRecordTypeSelector = new RecordTypeSelector(flyout, args, ObjectTypeFilter.Available)
            {
                OnRecordTypeSelected = (_, _, _, _, _) => { strategy.NavigateToSpeakerSelector((string)args["object_type__v"]); },
            };
            flyout.Content = viewRecordTypeSelector;
        }
    }
}
