using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;

namespace ClmPlayer.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Like .FirstOrDefault(), but sorts the list by ID first to ensure a repeatable result independent from the DB sorting
        /// </summary>
        /// <returns></returns>
        public  static LogicalPresentation FirstOrDefaultSorted(this IEnumerable<LogicalPresentation> presentations)
        {
            // A null or empty sequence gives null. OrderBy is stable, so equal Ids keep their
            // input order.
            if (presentations == null || presentations.Count() == 0) return null;

            return presentations.OrderBy(p => p.Id).FirstOrDefault();
        }

    }
}
