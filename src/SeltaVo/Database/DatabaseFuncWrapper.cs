/*
 * Implements IDatabaseFunc by passing the provider's SQLite connection, resolved on each call, to
 * DatabaseFunc.getErrorCount.
 */
using SQLite;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Database
{
    public class DatabaseFuncWrapper : IDatabaseFunc
    {
        public int GetErrorCount()
        {
            return DatabaseFunc.getErrorCount(ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn);
        }
    }
}
