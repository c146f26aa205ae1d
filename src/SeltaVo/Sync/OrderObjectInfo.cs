/*
 * Clears the local IsNew_vod and IsChanged_vod flags in a SQLite database for one order, its child
 * orders and its order lines, using ids that travel with the object through DataContract
 * serialization. clearOrderRealTime runs up to three separate updates in turn: the order row, then
 * the child order rows, then the order line rows. Each update's failure is logged and swallowed,
 * so the later updates still run. A metadata provider, fetched lazily and cached, decides whether
 * mobile_id__v columns exist and so whether long ids are also matched against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
    [DataContract]
    public class OrderObjectInfo
    {
        //Cached Provider
        private IMetadataProvider _metadataProvider;
        /// <summary>
        /// Resolved from the service locator on first access and reused afterwards, so the lookup
        /// happens at most once per instance.
        /// </summary>
        private IMetadataProvider MetadataProvider
        {
            get
            {
                return _metadataProvider ?? (_metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>());
            }
        }

        [DataMember]
        public String Id { get; set; }
        [DataMember]
        public String MobileId { get; set; }
        [DataMember]
        public bool IsNew { get; set; }
        Dictionary<string, bool> _childOrders = new Dictionary<string,bool>();
        /// <summary>
        /// Only the keys are read by clearOrderRealTime; the bool values play no part in it.
        /// </summary>
        [DataMember]
        public Dictionary<string, bool> ChildOrders
        {
            get { return _childOrders; }
            set { _childOrders = value; }
        }

        List<string> _childMobile = new List<string>();
        /// <summary>
        /// Read-only and not a DataMember, so it is never serialized and always comes back empty
        /// after deserialization.
        /// </summary>
        public List<string> ChildMobileIds
        {
            get { return _childMobile; }
        }

        //This is a list of order line ids and mobileids which are child of this order
        Dictionary<string, bool> _lineIds = new Dictionary<string, bool>();
        [DataMember]
        public Dictionary<string, bool> LineIds
        {
            get { return _lineIds; }
            set { _lineIds = value; }
        }

        /// <summary>
        /// The DataContract serializer skips field initializers, so members missing from the
        /// payload would stay null. Restoring empty collections here keeps the Count and Select
        /// calls in clearOrderRealTime from throwing.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext c)
        {
            if (_childOrders == null)
            {
                _childOrders = new Dictionary<string, bool>();
            }
            if (_lineIds == null)
            {
                _lineIds = new Dictionary<string, bool>();
            }
            if (_childMobile == null)
            {
                _childMobile = new List<string>();
            }
        }

        /// <summary>
        /// Builds a placeholder list, for example InList(3) gives "(?,?,?)". A count of 0 would
        /// give "()", which the callers avoid by checking Count or Any first.
        /// </summary>
        private static string InList(int count)
        {
            return "(" + string.Join(",", Enumerable.Repeat("?", count)) + ")";
        }

        public void clearOrderRealTime(SQLite.SQLiteConnection conn)
        {
            SQLite.SQLiteCommand cmd = conn.CreateCommand();
            // Id is concatenated into the SQL text, so doubling single quotes keeps it inside the
            // string literal.
            string safeId = Id == null ? null : Id.Replace("'", "''");
            // Ids longer than 20 characters are also matched against mobile_id__v, but only if
            // that column exists for order__v.
            if (!string.IsNullOrEmpty(Id) && Id.Length > 20 && MetadataProvider.DoesFieldExist("order__v", "mobile_id__v"))
            {
                cmd.CommandText = "Update order__v set IsNew_vod = 'false', IsChanged_vod = 'false' where id = '" + safeId + "' or mobile_id__v = '" + safeId + "'";
            }
            else
            {
                cmd.CommandText = "Update order__v set IsNew_vod = 'false', IsChanged_vod = 'false' where id = '" + safeId + "'";
            }
            Logger.Info("SQL", cmd.CommandText);

            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.WriteException("order transaction clearFlags", ex);
            }

            // The child updates bind ids as parameters rather than concatenating them into the
            // SQL.
            if (ChildOrders.Count > 0)
            {
                var ids = ChildOrders.Select(x => x.Key).ToList();
                var mobile = MetadataProvider.GetFieldDefn("order__v", "mobile_id__v", true);
                if (mobile != null)
                {
                    // A second IN list is added only when at least one key exceeds 20 characters,
                    // so mobileIds is never empty here.
                    if (ids.Any(x => x != null && x.Length > 20))
                    {
                        var mobileIds = ids.Where(x => x != null && x.Length > 20).ToList();
                        // Argument order must follow the placeholders: every id for "id IN", then
                        // the long ones for "mobile_id__v IN". For example, ids ["a", x] with x 25
                        // characters give args [a, x, x] and "id IN (?,?) OR mobile_id__v IN (?)".
                        object[] args = ids.Concat(mobileIds).Cast<object>().ToArray();
                        cmd = conn.CreateCommand("Update order__v set IsNew_vod='false', IsChanged_vod='false' where id IN " + InList(ids.Count) + " OR mobile_id__v IN " + InList(mobileIds.Count), args);
                        
                    }
                    else
                    {
                        cmd = conn.CreateCommand("Update order__v set IsNew_vod='false', IsChanged_vod='false' where id IN " + InList(ids.Count), ids.Cast<object>().ToArray());
                    }
                }
                else
                {
                    // Without the mobile_id__v field, rows are matched by id alone.
                    cmd = conn.CreateCommand("Update order__v set IsNew_vod='false', IsChanged_vod='false' where id IN " + InList(ids.Count), ids.Cast<object>().ToArray());
                }
                Logger.Info("SQL", cmd.CommandText);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("order transaction clearFlags", ex);
                }
            }

            // Repeats the child order logic for order_line__v, checking that table's own
            // mobile_id__v field.
            if (LineIds.Count > 0)
            {
                var ids = LineIds.Select(x => x.Key).ToList();

                var mobile = MetadataProvider.GetFieldDefn("order_line__v", "mobile_id__v", true);
                if (mobile != null)
                {
                    if (ids.Any(x => x != null && x.Length > 20))
                    {
                        var mobileIds = ids.Where(x => x != null && x.Length > 20).ToList();
                        object[] args = ids.Concat(mobileIds).Cast<object>().ToArray();
                        cmd = conn.CreateCommand("Update order_line__v set IsNew_vod='false', IsChanged_vod='false' where id IN " + InList(ids.Count) + " OR mobile_id__v IN " + InList(mobileIds.Count), args);
                        
                    }
                    else
                    {
                        cmd = conn.CreateCommand("Update order_line__v set IsNew_vod='false', IsChanged_vod='false' where id IN " + InList(ids.Count), ids.Cast<object>().ToArray());
                    }
                }
                else
                {
                    cmd = conn.CreateCommand("Update order_line__v set IsNew_vod='false', IsChanged_vod='false' where id IN " + InList(ids.Count), ids.Cast<object>().ToArray());
                }
                Logger.Info("SQL", cmd.CommandText);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("order transaction clearFlags", ex);
                }
            }
        }
    }

}
