/*
 * Readies an SObject for saving: it fills a missing id, copies a long id into a blank mobile id,
 * sets the new or changed flag depending on whether the record is an edit, and clears the deleted
 * flag.
 */
using SeltaVo.Model;
namespace MelneDor.Common.Applications.Models
{
    public static class SObjectExtensions
    {
        public static void PrepareSObjectForSave(this SObject sobj, bool isEdit = false)
        {
            if (string.IsNullOrEmpty(sobj.id)) {
                sobj.id = SObject.GetNewMobileID();
            }
            // Only ids longer than 18 characters are copied, so a blank mobile id stays blank when
            // the id is shorter.
            if (string.IsNullOrEmpty(sobj.mobile_id__v) && sobj.id.Length > 18) {
                sobj.mobile_id__v = sobj.id;
            }

            // New and changed are always set as opposites, so a prepared record is never marked
            // both or neither.
            if (isEdit)
            {
                sobj.IsChanged_vod = true;
                sobj.IsNew_vod = false;
            }
            else
            {
                sobj.IsNew_vod = true;
                sobj.IsChanged_vod = false;
            }
            
            sobj.IsDeleted = false;
        }
    }
}
