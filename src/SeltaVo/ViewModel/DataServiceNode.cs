/*
 * Describes one object query as a tree: the object name, the selected fields, a where clause, and
 * nested parent and child nodes keyed by name.
 */
using System.Collections.Generic;

namespace SeltaVo.ViewModel
{
    public class DataServiceNode
    {
        public string ObjectName { get; set; }
        public ISet<string> SelectFields { get; set; }
        public IDictionary<string,DataServiceNode> Parents { get; set; }
        public IDictionary<string,DataServiceNode> Childen { get; set; }
        public string WhereClause { get; set; }
    }
}
