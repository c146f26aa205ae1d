/*
 * Contract for reading an error count from the database layer.
 */
namespace SeltaVo.Database
{
    public interface IDatabaseFunc
    {
        int GetErrorCount();
    }
}
