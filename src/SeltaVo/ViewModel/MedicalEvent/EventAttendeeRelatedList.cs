/*
 * Customizes an event attendee related list. Its "New" button opens a manage-attendee page when
 * the parent event's layout offers that action, and otherwise falls back to the base new-record
 * flow. Each row gets a Sign or a Clear button depending on the attendee's state. Clearing first
 * shows a confirmation flyout that is built once and reused: the attendee and view model to clear
 * are stored in fields just before it opens, and the flyout's Clear handler reads them. When the
 * manage page calls back, the parent event is reloaded and the list's source collection is
 * reconciled by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Settings;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.MedicalEvent
{
    class EventAttendeeRelatedList : SeltaVo.View.TortenexRelatedList
    {
        private TortenexFlyout _clearWarnFlyout;
        /// <summary>
        /// Created on the first clearable row and reused by every later call to BuildCustomButtons;
        /// its Tag holds the attendee from the most recent call.
        /// </summary>
        private Button _clearButton;
        /// <summary>
        /// Set each time the flyout opens. The flyout's Clear handler is attached only once, so it
        /// reads these fields instead of capturing per-tap values.
        /// </summary>
        private MEventAttendee _clearWarnAttendee;
        private VMEventAttendeeRelatedList _clearWarnViewModel;
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
            ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        public EventAttendeeRelatedList()
        {
        }

        internal override Button BuildNewButton()
        {
            // IsRegularEventAttendeeMode is always true here because IsDisconnectedEMAttendeeMode
            // returns false, so this always builds the manage-attendee button. The other branch
            // would return null, meaning no New button, when create permission is missing.
            return IsRegularEventAttendeeMode ? BuildLaunchManageAttendeeButton() :
                IsAbleToCreateNewInDisconnectedMode() ? BuildLaunchManageAttendeeButton() : null;
        }

        public override bool IsCreateableFromRelatedList()
        {
            // Since regular mode is always true, the base class decides whether records can be
            // created from this list.
            return IsRegularEventAttendeeMode ? base.IsCreateableFromRelatedList() : 
                IsAbleToCreateNewInDisconnectedMode();
        }

        private bool IsAbleToCreateNewInDisconnectedMode()
        {
            return _metadataProvider.CanCreate("event_attendee__v", true);
        }

        internal override XElement CreateElement(DescribeFieldConfig field, int gridCount)
        {
            // The signature helper may supply its own element for this column; if it returns null,
            // the field is handled normally below.
            if (SeltaVo.ViewModel.ConnectedMode.AttendeeRelatedListSignatureHelper.NeedToCustomize(field, DataContext))
            {
                var associatedElement =
                    SeltaVo.ViewModel.ConnectedMode.AttendeeRelatedListSignatureHelper.GetAssociatedElement(field, gridCount, DataContext);
                if (associatedElement != null)
                    return associatedElement;
            }
            if (field.DefnField.Name == "attendee_name__v")
            {
                // A bare "{Binding}" passes the whole row's data context, the attendee record
                // rather than just its name, to the open-object command.
                string cmdParam = "{Binding}";
                return new XElement(xmlns + "HyperlinkButton",
                                                                       new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
                                                                       new XAttribute("HorizontalAlignment", "Left"),
                                                                       new XAttribute("VerticalAlignment", "Center"),
                                                                       new XAttribute("Margin", "15,0,0,0"),
                                                                       new XAttribute("Content", "{Binding Path=" + field.BindProperty + " ,Mode=OneWay}"),
                                                                       new XAttribute("Grid.Column", gridCount),
                                                                       new XAttribute("Command", "{Binding Source={StaticResource linkCommand}, Path=CommandOpenObject}"),
                                                                       new XAttribute("CommandParameter", cmdParam));
            }

            return base.CreateElement(field, gridCount);
        }

        internal override void Cleanup()
        {
            // Detaching the handler and clearing Tag stops the shared button from keeping the last
            // attendee or the handler alive after cleanup.
            base.Cleanup();
            if (_clearButton != null)
            {
                _clearButton.Tapped -= new Microsoft.UI.Xaml.Input.TappedEventHandler(clearButton_Tapped);
                _clearButton.Tag = null;
            }
        }

        protected override TortenexSunriseHeader CustomizeColumnHeader(TortenexSunriseHeader columnHeader, DescribeFieldConfig field)
        {
            if (SeltaVo.ViewModel.ConnectedMode.AttendeeRelatedListSignatureHelper.NeedToCustomize(field, DataContext))
            {
                // The signature column gets an empty header with no click handler, so clicking it
                // does nothing.
                if (field.GetFieldName() == SeltaVo.ViewModel.ConnectedMode.AttendeeRelatedListSignatureHelper.AttendeeRLSignatureCtrlName)
                {
                    columnHeader.Header = string.Empty;
                    columnHeader.HeaderClick = null;
                }
            }
            return columnHeader;
        }

        internal override void BuildCustomButtons(SObject sobj, List<ButtonBase> buttons)
        {
            MEventAttendee eventAttendee = sobj as MEventAttendee;
            VMEventAttendeeRelatedList viewModel = DataContext as VMEventAttendeeRelatedList;

            // Rows that are not attendees, and view models without a base model, get no custom
            // buttons.
            if (eventAttendee != null && viewModel?.BaseDataContext?.Model != null)
            {
                // Sign takes precedence: a row that is signable gets only a Sign button, even if
                // it is also clearable. A new Sign button is made per row, with the row object as
                // the command parameter.
                if (eventAttendee.IsSignable(viewModel.BaseDataContext.RecordTypeId))
                {
                    Button signButton = new Button();
                    signButton.Style = Microsoft.UI.Xaml.Application.Current.Resources["SignTortenexAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
                    Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(signButton, SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("SIGN", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Sign"));
                    signButton.Command = viewModel.Commandsign__v;
                    signButton.CommandParameter = sobj;
                    buttons.Add(signButton);
                }
                else if (eventAttendee.IsClearable(viewModel.BaseDataContext.RecordTypeId))
                {
                    if (_clearButton == null)
                    {
                        _clearButton = new Button();
                        _clearButton.Style =
                            Microsoft.UI.Xaml.Application.Current.Resources["CancelTortenexAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
                        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(_clearButton, SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                            "CLEAR", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Clear"));
                        _clearButton.Tapped += new Microsoft.UI.Xaml.Input.TappedEventHandler(clearButton_Tapped);
                    }
                    // Tag is overwritten on every call, so the tap handler acts on whichever
                    // attendee was assigned last.
                    _clearButton.Tag = eventAttendee;
                    buttons.Add(_clearButton);
                }
            }
        }

        private void clearButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            Button tappedButton = sender as Button;
            // The attendee to clear comes from the tapped button's Tag, not from the row that was
            // tapped.
            MEventAttendee eventAttendee = tappedButton.Tag as MEventAttendee;
            VMEventAttendeeRelatedList viewModel = DataContext as VMEventAttendeeRelatedList;
            BuildClearWarnFlyout(tappedButton, eventAttendee, viewModel);
        }

        private void BuildClearWarnFlyout(Button button, MEventAttendee eventAttendee, VMEventAttendeeRelatedList vm)
        {
            // These fields must be set before the flyout opens, because its Clear handler reads
            // them when tapped.
            _clearWarnAttendee = eventAttendee;
            _clearWarnViewModel = vm;
            // The flyout and its contents are built only on the first call; later calls just
            // re-anchor it and open it.
            if (_clearWarnFlyout == null)
            {
                _clearWarnFlyout = new TortenexFlyout();
                _clearWarnFlyout.IsOpen = false;
                Microsoft.UI.Xaml.Controls.StackPanel StackPanel = new Microsoft.UI.Xaml.Controls.StackPanel();
                TextBlock flyoutTitle = new TextBlock();
                flyoutTitle.Text = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_CLEAR_SIGNATURE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Are you sure you wish to clear the signature?");
                flyoutTitle.Style = Microsoft.UI.Xaml.Application.Current.Resources["FlyoutTitle"] as Microsoft.UI.Xaml.Style;
                flyoutTitle.Margin = new Microsoft.UI.Xaml.Thickness(5);
                Button clearButton = new Button();
                clearButton.Content = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_CLEAR, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Clear");
                clearButton.Style = Microsoft.UI.Xaml.Application.Current.Resources["PushbuttonCaption"] as Microsoft.UI.Xaml.Style;
                clearButton.Margin = new Microsoft.UI.Xaml.Thickness(5);
                clearButton.Background = Microsoft.UI.Xaml.Application.Current.Resources["ColorV"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
                clearButton.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch;
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(clearButton, "ClearSignature");
                clearButton.Tapped += new Microsoft.UI.Xaml.Input.TappedEventHandler(delegate(object s, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs arg)
                {
                    // The flyout closes before the clear command runs, and the command receives
                    // the attendee stored at the last open.
                    _clearWarnFlyout.IsOpen = false;
                    _clearWarnViewModel.CommandClear.Execute(_clearWarnAttendee);
                });
                StackPanel.Children.Add(flyoutTitle);
                StackPanel.Children.Add(clearButton);
                _clearWarnFlyout.Content = StackPanel;
                _clearWarnFlyout.BorderBrush = Microsoft.UI.Xaml.Application.Current.Resources["ColorF"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
            }
            // The flyout is re-anchored to the button just tapped, since the same flyout serves
            // every row.
            _clearWarnFlyout.PlacementTarget = button;
            _clearWarnFlyout.IsOpen = true;
        }

        /// <summary>
        /// This is a constant false, which makes every mode check in this class take the
        /// regular-event path.
        /// </summary>
        private bool IsDisconnectedEMAttendeeMode => false;

        private bool IsRegularEventAttendeeMode => !IsDisconnectedEMAttendeeMode;


        /// <summary>
        /// Only a click handler and an automation name are set here; content and style are not.
        /// </summary>
        private Button BuildLaunchManageAttendeeButton()
        {
            var button = new Button();
            button.Click += manageAttendeePage;
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(button, SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_NEW, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "New"));
            return button;
        }


        private void manageAttendeePage(object sender, RoutedEventArgs e)
        {
            var thisMedicalEvent = ParentPage?.DataContext?.Model as MMedicalEvent;
            if (thisMedicalEvent != null)
            {
                var layoutActions = ParentPage.DescribePage?.DescribeLayoutActions;
                // The manage page is used only when the parent model is a medical event and its
                // layout defines the manage_attendees__v action. In every other case the base
                // new-record click runs. RefreshForRelatedList is passed so the list can update
                // afterwards.
                if (layoutActions != null && layoutActions.Any(n => n.Name == "manage_attendees__v"))
                {
                    new SeltaVo.ViewModel.EM.Event.ManageAttendeePageSelector(thisMedicalEvent, new Func<Task>(RefreshForRelatedList)).GoToManageAttendeePage(false);
                    return;
                }
            }

            base.newButton_Click(sender, e);
        }

        /// <summary>
        /// Reconciles SourceColl against a freshly loaded copy of the event, matching rows by id.
        /// For example, if the list holds {A,B} and the reload has {B,C}, then B is kept in place,
        /// C is appended at the end and A is removed.
        /// </summary>
        private async Task RefreshForRelatedList()
        {
            if (ParentPage?.DataContext is VMBase vmEvent && vmEvent.Model is MMedicalEvent modelEvent)
            {
                // The event is reloaded in Read state through the view model builder; if no view
                // model is built, the null model fails the type check below and the list is left
                // unchanged.
                var sobject = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(modelEvent.id, modelEvent.SObjName, modelEvent.object_type__v
                                                                                  , SeltaVo.Metadata.eObjectState.Read, null)?.Model;

                // If the reloaded event has no event_attendee__vr children, nothing changes,
                // including the row count text.
                if (sobject is MMedicalEvent medicalEventFromBase && medicalEventFromBase.Children.ContainsKey("event_attendee__vr"))
                {
                    var fromBaseIds = medicalEventFromBase.Children["event_attendee__vr"].Select(y => y.id).ToList();
                    var allIds = SourceColl.Select(y => y.id).ToList();
                    var sameIds = fromBaseIds.Intersect(allIds).ToList();
                    var addIds = fromBaseIds.Except(sameIds).ToList();
                    var removeIds = allIds.Except(sameIds).ToList();

                    foreach (var add in addIds)
                    {
                        var item = medicalEventFromBase.Children["event_attendee__vr"].FirstOrDefault(y => y.id == add);
                        if (item != null)
                            SourceColl.Add(item);
                    }

                    foreach (var remove in removeIds)
                    {
                        var item = SourceColl.FirstOrDefault(y => y.id == remove);
                        if (item != null)
                            SourceColl.Remove(item);
                    }
                    // The row count is refreshed once, after both the add and remove passes.
                    UpdateRowCountText();
                }
            }
        }

        public override void SetupHeader()
        {
            // The describe control is re-prepared by name before the base header is built; if this
            // returns null, the current control is kept.
            var newDescribeControl = DataContext?.PrepareDescribeRelatedListControl(DescribeControl?.Name);
            if (newDescribeControl != null)
                DescribeControl = newDescribeControl;
            base.SetupHeader();
        }
    }
}
