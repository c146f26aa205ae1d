/*
 * Names the catalog object and its status field. fldStatusString maps only approved to a stored
 * string and returns an empty string otherwise.
 */
namespace SeltaVo.Repository.EM
{
    public class EMCatalogSchema : GenericSchema
    {
        public const string name = "em_catalog__v";

        public const string fldEMCatalogStatus = "em_catalog_status__v";

        public static string fldStatusString(Status status)
        {
            return status switch
            {
                Status.approved => "approved__v",
                _ => ""
            };
        }

        public enum Status
        {
            approved
        }
    }
}
