/*
 * Loads a multichannel activity together with its activity lines and deletes them together. Once
 * the base setup is done, initialisation queries every line whose parent matches the activity's
 * server id or mobile id, builds a view model for each line, and keeps them in a list that is
 * created on first use. Deleting the activity deletes each line first, then the activity itself.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel
{
    class VMMultichannelActivity : VMBase
    {
        private List<VMMultichannelActivityLine> _multiChannelActivityLines;

        //
        // Properties
        //
        public List<VMMultichannelActivityLine> MultiChannelActivityLines
        {
            // Created on first read, so callers never see null unless null is set explicitly.
            get
            {
                if ( _multiChannelActivityLines == null)
                {
                    _multiChannelActivityLines = new List<VMMultichannelActivityLine>();
                }

                return _multiChannelActivityLines;
            }

            set { _multiChannelActivityLines = value; }
        }

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            // Base initialisation must run first, because the line query reads Model's id and
            // mobile id.
            base.InitInstance(initParams);
            
            initMultiChannelActivityLines();
        }

        public override void Delete(bool goBack)
        {
            // Lines are deleted before the parent, passing the same goBack flag to each.
            foreach (var mAl in MultiChannelActivityLines)
            {
                mAl.Delete(goBack);
            }
            base.Delete(goBack);
        }

        private void initMultiChannelActivityLines()
        {
            try
            {
                IDataService dataSvc = DataServiceFactory.GetInstance();
                dataSvc.ObjectName = Model2.ObjectName.MultichannelActivityLine;
                dataSvc.SelectFields = new HashSet<string>
                {
                    "id",
                    Model2.FieldName.ObjType, 
                    Model2.FieldName.ClmPresentation,
                    Model2.FieldName.KeyMessageVersion
                };
                // Doubling single quotes keeps an apostrophe in an id from ending the quoted
                // literal in the where clause.
                string modelId = Model.id?.Replace("'", "''");
                //we have to check for the phone/ reads side id here for eAttendee records, because it is possible they have not synced yet.
                if (Model.mobile_id__v.IsSomething())
                {
                    string mobileId = Model.mobile_id__v.Replace("'", "''");
                    // Matching either id catches lines still linked to the mobile id. For example,
                    // an activity with id A and mobile id M matches lines whose parent is A or M.
                    dataSvc.WhereClause = $"{Model2.FieldName.MultichannelActivity}='{modelId}' OR {Model2.FieldName.MultichannelActivity}='{mobileId}'";
                }
                else
                {
                    dataSvc.WhereClause = Model2.FieldName.MultichannelActivity + "='" + modelId + "'";
                }

                dataSvc.Execute(true);

                foreach (var activityLine in dataSvc.GetSObjects())
                {
                    // Each line gets a fresh view model from the builder. The presentation and key
                    // message version found by the query are then copied onto its model.
                    VMBase vmInst = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance((activityLine as MMultiChannelActivityLine).id, Model2.ObjectName.MultichannelActivityLine, (activityLine as MMultiChannelActivityLine).object_type__v);
                    (vmInst.Model as MMultiChannelActivityLine).clm_presentation__v =
                        (activityLine as MMultiChannelActivityLine).clm_presentation__v;
                    (vmInst.Model as MMultiChannelActivityLine).key_message_version__v =
                        (activityLine as MMultiChannelActivityLine).key_message_version__v;
                    MultiChannelActivityLines.Add(vmInst as VMMultichannelActivityLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
