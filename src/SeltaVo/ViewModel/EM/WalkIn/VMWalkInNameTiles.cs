using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ConnectedMode;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.EM.General;
using SeltaVo.View.EM.WalkIn;

namespace SeltaVo.ViewModel.EM.WalkIn
{
    /// <summary>
    /// One tile of the walk-in name cards: either an index card that heads the attendees whose name
    /// starts with IndexLetter, or the card of one attendee (MEventAttendee set).
    /// </summary>
    public class TileItem
    {
        public string IndexLetter { get; set; }
        public bool IsIndexCard { get; set; }
        public MEventAttendee MEventAttendee { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The name cards of the walk-in welcome page: the attendees of the event who have not signed
    /// yet (and were not rejected), in name order, each letter headed by an index card. Tapping a
    /// name opens the walk-in signature for that attendee; "don't see your name" opens the walk-in
    /// registration.
    /// </summary>
    public class VMWalkInNameTiles : TortenexObservableObject
    {
        // A name that does not start with a letter is filed under this index.
        internal const string OtherIndexLetter = "#";

        private readonly WalkInDataBatch _dataBatch;
        private List<TileItem> _attdNameCards;

        public VMWalkInNameTiles(WalkInDataBatch dataBatch)
        {
            _dataBatch = dataBatch;
        }

        public WalkInDataBatch DataBatch => _dataBatch;

        public string BackLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_BACK, MessageCatalogConstants.MSG_CAT_COMMON, "Back");

        public string TapYourNameToContinue => MessageManager.getMessageCatalogWithDefault("TAP_YOUR_NAME_TO_CONTINUE", MessageCatalogConstants.MSG_CAT_EM, "Tap your name to continue");

        /// <summary>
        /// The registration option is offered only when the event's walk-in fields make a valid form.
        /// </summary>
        public bool IsValidWalkInFields => _dataBatch?.config?.IsValidConfig() ?? false;

        /// <summary>
        /// Built on first read from the event's unsigned attendees.
        /// </summary>
        public List<TileItem> AttdNameCards => _attdNameCards ??= BuildNameCards(
            EMUtils.GetEventAttendeesThatAreNotSigned(_dataBatch?.medicalEvent?.id));

        /// <summary>
        /// Orders the attendees by name (case-insensitive) and puts an index card before the first
        /// attendee of each letter; letters are upper-cased, names without a leading letter go under
        /// "#". Attendees with no name are left out.
        /// </summary>
        internal static List<TileItem> BuildNameCards(IEnumerable<MEventAttendee> attendees)
        {
            var cards = new List<TileItem>();
            if (attendees == null)
            {
                return cards;
            }

            var named = attendees
                .Where(a => a != null)
                .Select(a => new { Attendee = a, Name = GetDisplayName(a) })
                .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase);

            string currentLetter = null;
            foreach (var item in named)
            {
                string letter = GetIndexLetter(item.Name);
                if (letter != currentLetter)
                {
                    currentLetter = letter;
                    cards.Add(new TileItem { IndexLetter = letter, IsIndexCard = true, DisplayName = letter });
                }

                cards.Add(new TileItem { IndexLetter = letter, MEventAttendee = item.Attendee, DisplayName = item.Name });
            }

            return cards;
        }

        /// <summary>The attendee's name, else first and last name.</summary>
        internal static string GetDisplayName(MEventAttendee attendee)
        {
            if (!string.IsNullOrWhiteSpace(attendee.attendee_name__v))
            {
                return attendee.attendee_name__v.Trim();
            }

            return string.Join(" ", new[] { attendee.first_name__v, attendee.last_name__v }.Where(x => !string.IsNullOrWhiteSpace(x))).Trim();
        }

        internal static string GetIndexLetter(string name)
        {
            char first = name.TrimStart()[0];
            return char.IsLetter(first) ? char.ToUpper(first).ToString() : OtherIndexLetter;
        }

        /// <summary>
        /// Closes the name cards and opens the walk-in registration form.
        /// </summary>
        public void LaunchRegisterCtrlFromNameCards(Popup nameCardsPopup)
        {
            if (nameCardsPopup != null)
            {
                nameCardsPopup.IsOpen = false;
            }

            Popup registerPopup = new Popup
            {
                XamlRoot = App.XamlRoot,
                IsLightDismissEnabled = false,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalOffset = 0,
                HorizontalOffset = 0
            };
            registerPopup.Child = new WalkInRegister(new VMWalkInRegister(_dataBatch, false), registerPopup);
            registerPopup.IsOpen = true;
        }

        /// <summary>
        /// Closes the name cards and opens the walk-in signature of the tapped attendee. The record
        /// is loaded again first; an attendee who has signed in the meantime gets no second
        /// signature.
        /// </summary>
        public void LaunchSignatureCtrlFromNameCards(TileItem card, Popup nameCardsPopup)
        {
            MEventAttendee attendee = card?.MEventAttendee;
            if (attendee == null)
            {
                return;
            }

            if (nameCardsPopup != null)
            {
                nameCardsPopup.IsOpen = false;
            }

            var attendeeViewModel = ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                .CreateInstance(attendee.id, attendee.SObjName, attendee.object_type__v, eObjectState.Edit) as VMEventAttendee;
            if (attendeeViewModel?.Model is not MEventAttendee attendeeRecord || attendeeRecord.signature_datetime__v != null)
            {
                return;
            }

            attendeeViewModel.PostInitInstance();
            attendeeViewModel.NavigateOnClose = false;

            var signature = new WalkInSignature(new VMWalkInSignature(attendeeViewModel, _dataBatch, true));
            new GenericPagePopup(signature, null).Show();
        }
    }
}
