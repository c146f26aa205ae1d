/*
 * Related list kept in SourceColl, with a row count text and a sort that reorders the collection
 * by a chosen field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel
{
    public class VMTopLevelPLBasedList : VMRelatedList
    {
        ObservableCollection<SObject> _sourceColl =
            new ObservableCollection<SObject>();

        public VMTopLevelPLBasedList()
        {
            // Initialize is virtual and called from this constructor, so a subclass override runs
            // before the subclass constructor body.
            Initialize();
        }

        public ObservableCollection<SObject> SourceColl
        {
            get { return _sourceColl; }
        }

        public string CountText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", SourceColl.Count.ToString());
            }
        }

        virtual internal void Initialize() { }

        internal override void Sort(RelatedlistSortCmdParam param)
        {
            List<SObject> list = SourceColl.ToList();
            // The comparer is built from the model type looked up by SObject name, the sort field,
            // the direction and the reference field. The sorted copy is then handed to
            // ReplaceForSorting.
            list.Sort(new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName), param.SortFieldName, param.Ascending, param.RefFieldName));
            SourceColl.ReplaceForSorting(list);
        }
    }
}
