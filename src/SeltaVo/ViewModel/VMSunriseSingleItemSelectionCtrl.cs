/*
 * Backs a single-choice picker that keeps display names and the objects they stand for at matching
 * indexes. It raises SelectedAction when the user picks an object different from the last one
 * picked. Picks are matched by reference against the stored objects, and LastSelectedIndex records
 * the position of the last accepted pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SeltaVo.Settings;
namespace SeltaVo.ViewModel
{
    public class VMSunriseSingleItemSelectionCtrl
    {
        public int LastSelectedIndex { get; private set; }

        public List<string> Names { get; } = [];

        private List<object> AssociatedObjs { get; } = [];

        public string DoneLabel { get; set; } = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
        public string CancelLabel { get; set; } = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

        public VMSunriseSingleItemSelectionCtrl(IList<string> nameList)
        {
            if (nameList == null)
                return;
            LastSelectedIndex = -1;
            foreach (var n in  nameList)
            {
                Names.Add(n);
                // When only names are given, each name is also its own associated object, so a
                // pick must be the same string instance.
                AssociatedObjs.Add(n);
            }
        }

        public VMSunriseSingleItemSelectionCtrl(IList<string> displayNames, IList<object> associatedObjs)
        {
            LastSelectedIndex = -1;
            // Pairs are taken by index. If either list is null or their lengths differ, both lists
            // stay empty and no pick can ever match.
            if (displayNames != null && associatedObjs != null && displayNames.Count == associatedObjs.Count)
            {
                for (var i = 0; i < associatedObjs.Count; i++)
                {
                    Names.Add(displayNames[i]);
                    AssociatedObjs.Add(associatedObjs[i]);
                }
            }

        }

        public void OnSelectedAction(object item)
        {
            if (item == null)
                return;
            // Using == on object compares references, so an equal but distinct object gives -1 and
            // is ignored.
            var i = AssociatedObjs.FindIndex(x => x == item);
            // Picking the same entry twice fires only once. For example, picking index 1 and then
            // index 1 again makes the second call do nothing.
            if (i >= 0 && i != LastSelectedIndex)
            {
                LastSelectedIndex = i;
                SelectedAction?.Invoke(item);
            }
        }

        public Action<object> SelectedAction { get; set; }

    }
}
