/*
 * Tells whether an event layout shows the signature date-time column in its attendee related list,
 * using layout metadata from the service locator.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using System.Linq;

namespace SeltaVo.Utils
{
    public class EventUtils
    {
        /// <summary>
        /// Only TortenexConstants.MEDICAL_EVENT_OBJECT_NAME is mapped to an attendee object; any
        /// other object returns false at once.
        /// </summary>
        public static bool IsSignatureDateTimeOnEventAttendeeRelatedList(string sobjectEvent, string recordtypeId)
        {
            string matchingObjKey = string.Empty;
            string signatureDateTimeField = string.Empty;

            if (sobjectEvent == TortenexConstants.MEDICAL_EVENT_OBJECT_NAME)
            {
                matchingObjKey = TortenexConstants.EVENT_ATTENDEE_OBJECT_NAME;
                signatureDateTimeField = $"{matchingObjKey}.{TortenexConstants.SIGNATURE_DATETIME}";
            }

            if (string.IsNullOrEmpty(matchingObjKey))
            {
                return false;
            }

            IMetadataProvider metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            // Without a record type id, the object's default type is used, then a fixed fallback
            // id.
            if (string.IsNullOrEmpty(recordtypeId))
            {
                recordtypeId = metadataProvider.GetDefaultObjectTypeId(sobjectEvent);
            }

            if (string.IsNullOrEmpty(recordtypeId))
            {
                recordtypeId = "012000000000000AAA"; //default/any record
            }

            try
            {
                var describeMedicalEventDetail = metadataProvider.GetDescribeLayout(sobjectEvent, recordtypeId);
                // Returns true only when some related section for the attendee object lists the
                // column named object.field. A missing layout or any exception gives false.
                return describeMedicalEventDetail?.RelatedObjectSections.Where(i => i.RelatedObject == matchingObjKey).ToList()?.Any(i => i.Columns.Contains(signatureDateTimeField)) == true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
