/*
 * Loads one medical event record by id with every field the metadata provider lists for
 * medical_event__v, then builds a WalkInFieldsConfig from that loaded record. The record, its
 * config and a connected-mode flag are exposed as one bundle for the walk-in screens. Loading
 * happens in the constructor, so the record is read once per batch.
 */
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel.EM.WalkIn;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.EM.WalkIn
{
    public class WalkInDataBatch
    {
        public MMedicalEvent medicalEvent { get; private set; }
        public WalkInFieldsConfig config { get; private set; }
        public string EventDisplayName { get; set; }
        public bool IsConnectedMode { get; private set; }

        private readonly IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public WalkInDataBatch(string medicalEventId)
        {
            medicalEvent = GetMedicalEventData(medicalEventId);
            config = new WalkInFieldsConfig(medicalEvent);
            IsConnectedMode = false;
        }

        /// <summary>
        /// Chains to the single-argument constructor, which loads the event and sets the flag to
        /// false; the flag is then overwritten with the requested mode.
        /// </summary>
        public WalkInDataBatch(string medicalEventId, bool connectMode) : this(medicalEventId)
        {
            IsConnectedMode = connectMode;
        }

        private void UpdateWalkInFieldsToMedical(SObject em, MMedicalEvent med)
        {
            if (em == null || med == null)
                return;

            var walkInFields = em.GetValue("walk_in_fields__v") as string;
            if (string.IsNullOrWhiteSpace(walkInFields))
                return;
            med.walk_in_fields__v = walkInFields;
            
            var ds = new DataService()
            {
                ObjectName = med.SObjName,
                SelectFields = new HashSet<string>() { "walk_in_fields__v" }
            };
            ds.Save(med);
        }

        /// <summary>
        /// Asks for all field names the metadata knows for medical_event__v, so the returned record
        /// has every field filled. The result is cast with 'as', so the record is null if the
        /// lookup returns something other than MMedicalEvent.
        /// </summary>
        private MMedicalEvent GetMedicalEventData(string id)
        {
            var fields = _metadataProvider.GetObjectFields("medical_event__v").Select(x => x.Name).ToList();

            return DataServiceUtils.GetObjectFromId("medical_event__v", id, fields) as MMedicalEvent;
        }
    }
}
