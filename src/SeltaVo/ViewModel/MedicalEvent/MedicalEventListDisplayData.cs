/*
 * Turns one medical event record into display strings for a list row. Each field is filled once in
 * the constructor, with an empty string in place of any missing value. The event type and status
 * labels come from the metadata provider, which is fetched through the service locator. The owner
 * name comes from a caller-supplied id-to-name map when the map has the owner, and otherwise from
 * a user record lookup. Status is computed only after MedEvt is assigned, because GetStatusString
 * reads the event from that property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using CommonServiceLocator;

using Tortenex.CrmDesktop.Common.Interfaces.Core;

using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;


namespace SeltaVo.ViewModel.MedicalEvent
{
    public class MedicalEventListDisplayData
    {
        #region Fields ==================================================================

        public string      Name         { get; set; }
        public string      EventType    { get; set; }
        public string      Status       { get; set; }
        public string      Location     { get; set; }
        public string      OwnerName    { get; set; }
        public string      Description  { get; set; }

        public Model.MMedicalEvent MedEvt { get; set; }

        /// <summary>
        /// Resolved first in the constructor because the type label lookup and GetStatusString both
        /// use it. An instance must therefore come through this constructor before GetStatusString
        /// is called.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider;

        #endregion Fields =============================================================

        #region MedicalEventListDisplayData methods ======================================

        public MedicalEventListDisplayData(Model.MMedicalEvent me, Dictionary<string, string> ownerIdNameMap = null)
        {
            _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            MedEvt = me;
            Name        = me.name__v        ?? String.Empty;
            // An empty object type skips the metadata lookup entirely. A null label returned by
            // the lookup, which is filtered to active types, also ends as an empty string.
            if (string.IsNullOrEmpty(me.object_type__v))
            {
                EventType = string.Empty;
            }
            else
            {
                EventType   = _metadataProvider.GetObjectTypeLabelById(me.object_type__v, Model.SObjectType.medical_event__v, ObjectTypeFilter.Active) ?? String.Empty;
            }
            Status      = GetStatusString();
            Location    = me.location__v    ?? String.Empty;

            // A hit in the map avoids the per-row user lookup. A missing map, a null owner id or
            // an owner not in the map all fall back to GetOwnerName.
            if (ownerIdNameMap != null && me.ownerid__v != null &&
                ownerIdNameMap.ContainsKey(me.ownerid__v))
            {
                OwnerName = ownerIdNameMap[me.ownerid__v];
            }
            else
            {
                OwnerName = GetOwnerName(me.ownerid__v);
            }

            Description = me.description__v ?? String.Empty;
        }

        /// <summary>
        /// Fetches the user record with only the listed fields and returns its name__v. A record
        /// that isn't found, or a null name, yields an empty string.
        /// </summary>
        private string GetOwnerName(string ownerId)
        {
            return DataServiceUtils.GetObjectFromId(
                Model.SObjectType.user__sys, ownerId, new HashSet<string>
                {
                    "name__v",
                    "first_name__sys",
                    "last_name__sys"
                })?.name__v ?? String.Empty;
        }

        public string GetStatusString()
        {
            Model.MMedicalEvent me = this.MedEvt;
            if (string.IsNullOrEmpty(me?.status__v))
            {
                return string.Empty;
            }

            // The field metadata is only tested for existence here. When it exists, the label
            // comes from the offline status label table, keyed by object type and status value.
            var field = _metadataProvider.GetObjectField("status__v", Model.SObjectType.medical_event__v, true);
            if (field == null)  //no metadata for this field so just return the status name
            {
                return me.status__v;
            }

            return EMEventStatusOfflineLabels.GetInstance().GetStatusLabel(me.object_type__v, me.status__v);
        }

        #endregion MedicalEventListDisplayData methods =================================
    }
}
