/*
 * Sorts action buttons into a fixed display order and marks where separators go. ItemsInOrder
 * rebuilds three ordered key tables, then DoOrdering takes matching items out of one working list
 * section by section, so each later section and HandleCustomButtons see only what is left.
 * Leftover items, sorted by display name, sit between sections two and three. The ActionItem
 * objects are shared with the caller, so icon, button type and split flags set here show on them
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.Common;

using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Utils
{
    public class ActionItemsOrdering
    {
        /// <summary>
        /// Working copy that the ordering drains: with two or more items, every item is removed
        /// from it as it is placed.
        /// </summary>
        protected readonly List<ActionItem> _inputActions;
        protected List<KeyAndSvgUri> ActionsSection1;
        protected List<KeyAndSvgUri> ActionsSection2;
        protected List<KeyAndSvgUri> ActionsSection3;
        protected readonly string DummyKeywordHolder = "__T0H0ldDummyKeyWord";

        public ActionItemsOrdering(List<ActionItem> actions)
        {
            // A null list becomes empty; ToList copies the list but not its items.
            _inputActions = actions?.ToList() ?? new List<ActionItem>();
        }

        public List<ActionItem> ItemsInOrder()
        {
            SetExpectedOrderList();
            return DoOrdering(_inputActions);
        }

        protected virtual List<ActionItem> DoOrdering(List<ActionItem> inputActions)
        {
            // Zero or one item comes back as the same list object, with no icon, button type or
            // split flag applied.
            if (inputActions.Count <= 1)
            {
                return inputActions;
            }

            List<ActionItem> sortedSection1 = SectionOrdering(ActionsSection1, ref inputActions);
            List<ActionItem> sortedSection2 = SectionOrdering(ActionsSection2, ref inputActions);
            List<ActionItem> sortedSection3 = SectionOrdering(ActionsSection3, ref inputActions);
            List<ActionItem> restSection = HandleCustomButtons(ref inputActions);

            // the sections are clustered together with "split" item as the lowest priority item
            // then we set the split action icon and its type
            List<ActionItem> joinedSections = new List<ActionItem>();
            joinedSections.AddRange(sortedSection1);
            // Example: with 2 items in section 1, none in section 2 or the rest, and 1 in section
            // 3, this flags the second item; the next call gets a group count of 0 and flags
            // nothing, so one split separates the two groups.
            AddSplitItemIsNecessary(joinedSections, sortedSection1.Count, sortedSection2.Count + restSection.Count + sortedSection3.Count);
            joinedSections.AddRange(sortedSection2);
            
            joinedSections.AddRange(restSection);
            // Section 2 and the custom items count as one group here, so the split lands on the
            // last custom item if any, else on the last section 2 item.
            AddSplitItemIsNecessary(joinedSections, sortedSection2.Count + restSection.Count, sortedSection3.Count);
            joinedSections.AddRange(sortedSection3);

            return joinedSections;
        }

        /// <summary>
        /// A positive sectionCnt means that group is already in the list, so Last never runs on an
        /// empty list.
        /// </summary>
        protected void AddSplitItemIsNecessary(List<ActionItem> items, int sectionCnt, int remainingCnt)
        {
            if (remainingCnt > 0 && sectionCnt > 0)
            {
                items.Last().IsSplitItem = true;
            }
        }

        /// <summary>
        /// For each expected key in table order, takes the first still-listed input item that
        /// matches, so the output follows the table rather than the input. Matched items are
        /// removed from inputActions, which is why the loop enumerates a copy: changing the list
        /// being enumerated would throw.
        /// </summary>
        protected virtual List<ActionItem> SectionOrdering(List<KeyAndSvgUri> actionsSection, ref List<ActionItem> inputActions)
        {
            List<ActionItem> inputActionsCopy = new List<ActionItem>(inputActions);
            List<ActionItem> joinedListToReturn = new List<ActionItem>();

            foreach (KeyAndSvgUri expected in actionsSection)
            {
                foreach (ActionItem input in inputActionsCopy)
                {      
                    string keyNameFromExpectedOrder = expected.Key;
                    if (TryToMatch(keyNameFromExpectedOrder, input.Key))
                    {
                        int itemIndexInInputActions = inputActions.FindIndex(x => x.Key == input.Key);
                        inputActions.RemoveAt(itemIndexInInputActions);
                        joinedListToReturn.Add(input);
                        // Entries without an icon keep the item's own icon and button type;
                        // entries with one also make the button Primary. The break means each
                        // expected key places at most one item.
                        if( expected.DSIconType == DSIconType._None)
                        {
                            // use default icon type here
                            break;
                        }

                        input.DSIconType = expected.DSIconType;
                        input.DSButtonType = DSButtonType.Primary;
                        break;
                    }
                }
            }
            
            return joinedListToReturn;
        }

        protected virtual List<ActionItem> HandleCustomButtons(ref List<ActionItem> remainingActionItems)
        {
            List<ActionItem> joinedListToReturn = new List<ActionItem>();

            if (remainingActionItems != null && remainingActionItems.Count > 0)
            {
                joinedListToReturn = remainingActionItems.OrderBy(x => x.DisplayName).ToList();
                remainingActionItems.Clear();
            }
            
            return joinedListToReturn;
        }

        /// <summary>
        /// Accepts an exact match or a loose one: the expected key loses spaces, underscores and
        /// hyphens and is lowercased, and the input key goes through RemoveNoiseAndToLower.
        /// Example: expected "Submit" becomes "submit", input "Submit_vod__c" becomes "submit", so
        /// they match.
        /// </summary>
        protected virtual bool TryToMatch(string keyNameFromExpectedOrder, string keyNameFromInputActionItem)
        {
            if(keyNameFromExpectedOrder == keyNameFromInputActionItem)
            {
                return true;
            }
            string removedNoises = RemoveNoiseAndToLower(keyNameFromInputActionItem);
            
            if (keyNameFromExpectedOrder.Replace(" ", "").Replace("_", "").Replace("-", "").ToLower() == removedNoises)
            {
                return true;
            }
            
            return false;
        }
        
        
        /// <summary>
        /// Lowercases first so suffix removal ignores casing, and removes "_vod__c" before "_vod"
        /// so the longer suffix is not left behind as "__c" and then "c".
        /// </summary>
        private string RemoveNoiseAndToLower(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return input.ToLower().Replace("_vod__c", "").Replace("_vod", "").Replace(" ", "").Replace("_", "").Replace("-", "");
        }

        /// <summary>
        /// Only section 1 entries carry icons, so only section 1 items get a new icon and the
        /// Primary button type; each entry's place in its list is its display position within that
        /// section.
        /// </summary>
        protected virtual void SetExpectedOrderList()
        {
            //Section1
            ActionsSection1 = new List<KeyAndSvgUri>();
            ActionsSection1.Add(new KeyAndSvgUri("record_call__v", DSIconType.RecordCall));
            ActionsSection1.Add(new KeyAndSvgUri("launch_media__v", DSIconType.StartMedia));
            ActionsSection1.Add(new KeyAndSvgUri("send_email__v", DSIconType.Email));
            ActionsSection1.Add(new KeyAndSvgUri("send_approved_email__v", DSIconType.Email));
            ActionsSection1.Add(new KeyAndSvgUri("new_key_medical_insight__v", DSIconType.CreateMedicalInsight));
            ActionsSection1.Add(new KeyAndSvgUri("generate_invitations__v", DSIconType.Invitation));
            ActionsSection1.Add(new KeyAndSvgUri("generate_sign_in__v", DSIconType.Sign));

            //Section2
            ActionsSection2 = new List<KeyAndSvgUri>();
            ActionsSection2.Add(new KeyAndSvgUri("addattachment__v"));
            ActionsSection2.Add(new KeyAndSvgUri("go_online__v"));
            ActionsSection2.Add(new KeyAndSvgUri("manage_attendees__v"));
            ActionsSection2.Add(new KeyAndSvgUri("add_my_attendance__v"));
            ActionsSection2.Add(new KeyAndSvgUri("signin__v"));
            ActionsSection2.Add(new KeyAndSvgUri("sign_in_sheet__v"));
            ActionsSection2.Add(new KeyAndSvgUri("attendee_reconciliation__v"));
            ActionsSection2.Add(new KeyAndSvgUri("manage_attendees_hub__v"));

            //Section3
            ActionsSection3 = new List<KeyAndSvgUri>();
            ActionsSection3.Add(new KeyAndSvgUri("Edit"));

            ActionsSection3.Add(new KeyAndSvgUri("Save"));
            ActionsSection3.Add(new KeyAndSvgUri("Submit"));
            ActionsSection3.Add(new KeyAndSvgUri("submit_to_concur__v"));
            ActionsSection3.Add(new KeyAndSvgUri("Activate"));
            ActionsSection3.Add(new KeyAndSvgUri("cancel_event__v"));
            ActionsSection3.Add(new KeyAndSvgUri("Delete"));
        }

        /// <summary>
        /// Pairs an expected key with the icon to assign on match; the one-argument constructor
        /// uses DSIconType._None, meaning keep the item's icon.
        /// </summary>
        protected class KeyAndSvgUri
        {
            public string Key { get; set; }
            public DSIconType DSIconType { get; set; }

            public KeyAndSvgUri(string key, DSIconType iconType)
            {
                Key = key ?? string.Empty;
                DSIconType = iconType;
            }

            public KeyAndSvgUri(string key) : this(key, DSIconType._None)
            {
            }

            private Uri CreateUri(string input)
            {
                if(string.IsNullOrEmpty(input))
                {
                    return null;
                }

                try
                {
                    return new Uri(input);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
