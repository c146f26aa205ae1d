/*
 * How far an update is applied: memory, local database, or upload.
 */
namespace SeltaVo.Repository.EM
{
    public enum EMUpdateMode
    {
        InMemoryOnly,
        LocalDBOnly,
        SaveAndUpload
    }
}
