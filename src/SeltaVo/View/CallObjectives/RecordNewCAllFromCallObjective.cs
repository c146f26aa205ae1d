/*
 * Chooses the action button shown for a call objective. It returns "Record a Call", which runs a
 * command path, when the objective has no association yet, or "View Call", which opens the linked
 * call, when that call can be loaded. Both buttons share the same eligibility checks on the
 * objective and a style chosen by whether the button sits in a title bar. When no case applies,
 * null is returned, and the view button's click handler loads the call again to navigate to it.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.CallObjectives
{
    class RecordNewCAllFromCallObjective
    {
        private MCallObjective _mco;

        public RecordNewCAllFromCallObjective(MCallObjective mco)
        {
            _mco = mco;
        }

        public ActionItem GetRecordNewCallOrViewCallButton(bool titlebar)
        {
            // Every condition must hold: the objective exists, is not completed, names an account,
            // has no incomplete prerequisite and is editable.
            if (_mco != null && !_mco.completed_flag__v
                && !string.IsNullOrEmpty(_mco.account__v)
                && !CallObjectiveUtils.CallObjectiveHasIncompletePrerequisite(_mco) 
                && _mco.IsEditable())
            {
                // Title bar buttons are large with the accent style; elsewhere they are default
                // action items.
                DSButtonStyle style = titlebar ? DSButtonStyle.Accent : DSButtonStyle.Default;
                DSButtonType type = titlebar ? DSButtonType.Large : DSButtonType.ActionItem;
                // Without an association, the button records a new call through a command path
                // instead of a click handler.
                if (!_mco.HasAssociation)
                {
                    return new ActionItem(null)
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_RECORD_CALL,
                            MessageCatalogConstants.MSG_CAT_TABLET, "Record a Call"),
                        DSIconType = DSIconType.PhoneWithOnGoingIndicator,
                        DSButtonStyle = style,
                        DSButtonType = type,
                        CommandPath = "Commandrecord_call__v"
                    };
                }
                else if (IsCallAvailable())
                {
                    // With an association, View Call is offered only if the linked call can be
                    // loaded; otherwise the method falls through to null.
                    return new ActionItem(null)
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_VIEW_CALL,
                            MessageCatalogConstants.MSG_CAT_COMMON, "View Call"),
                        DSIconType = DSIconType.Preview,
                        DSButtonStyle = style,
                        DSButtonType = type,
                        ActionItemClick = ViewCallButton_Click
                    };

                }
            }
            return null;
        }

        private bool IsCallAvailable()
        {
            // Checks both that an id is set and that the call record can be loaded, asking only
            // for its id.
            return !string.IsNullOrEmpty(_mco?.call2__v)
                && DataServiceUtils.GetObjectFromId("call2__v", _mco.call2__v, new List<string> { "id" }) != null;
        }

        private void ViewCallButton_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (_mco != null && !string.IsNullOrEmpty(_mco.call2__v))
            {
                // Loads the record again, this time with object_type__v, so CreateInstance
                // receives the call's object type; it then navigates by the call's object name.
                SObject call = DataServiceUtils.GetObjectFromId("call2__v", _mco.call2__v, new List<string> { "object_type__v", "id" });
                if (call != null)
                {
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>().Navigate(
                        call.SObjName, CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                            .CreateInstance(call.id, call.SObjName, call.object_type__v));
                }
            }
        }

    }
}
