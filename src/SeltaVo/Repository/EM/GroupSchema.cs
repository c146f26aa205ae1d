/*
 * Holds only the object name used for group records.
 */
namespace SeltaVo.Repository.EM
{
    public class GroupSchema : GenericSchema
    {
        public const string name = "group__sys";
    }
}
