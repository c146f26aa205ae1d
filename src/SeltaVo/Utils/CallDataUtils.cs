/*
 * Deletes a call and its dependent rows from the local SQLite database. DeleteCallChildren finds
 * the calls whose parent_call__v is the given id and passes each one to DeleteRelatedCallData.
 * That method clears the call's rows in each dependent table and in Task, and deletes the call row
 * itself last. Each delete runs in its own try block and its exceptions are discarded, so a
 * failure on one table does not stop the remaining deletes.
 */
using System;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;

namespace SeltaVo.Utils
{
    public class CallDataUtils
    {
        static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// Only the child calls are removed; the row for id itself stays. The deletes run on the
        /// same connection while the reader over the child ids is still open.
        /// </summary>
        public static void DeleteCallChildren(string id, SQLite.SQLiteConnection conn)
        {
            SQLite.SQLiteCommand command = conn.CreateCommand();
            command.CommandText = "Select id from call2__v where parent_call__v='" + id?.Replace("'", "''") + "'";
            try
            {
                using (SQLite.SQLiteDataReader rS = command.ExecuteReader())
                {
                    while (rS.Read())
                    {
                        DeleteRelatedCallData(conn, rS.VGetString(0));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        public static void DeleteRelatedCallData(SQLite.SQLiteConnection conn, string id)
        {
            SQLite.SQLiteCommand command = conn.CreateCommand();
            string safeId = id?.Replace("'", "''");

            try
            {
                command.CommandText = "Delete from call2_detail__v where call2__v='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            try
            {
                command.CommandText = "Delete from call2_discussion__v where call2__v='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            try
            {
                command.CommandText = "Delete from call2_expense__v where call2__v='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            
            try
            {
                command.CommandText = "Delete from call2_key_message__v where call2__v='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            // Sample cancel rows are removed before call2_sample__v because their sample ids are
            // read from call2_sample__v; deleting samples first would leave the cancels behind.
            // The ids form one quoted IN list, so S1 and S2 give in ('S1','S2').
            if (conn.DoesTableExist("call2_sample_cancel__v"))
            {
                SQLite.SQLiteCommand command2 = conn.CreateCommand();
                command2.CommandText = "Select id from call2_sample__v where call2__v='" + safeId + "'";
                command.CommandText = "Delete from call2_sample_cancel__v where call2_sample__v in (";
                bool first = true;
                try
                {
                    using (SQLite.SQLiteDataReader rS = command2.ExecuteReader())
                    {
                        while (rS.Read())
                        {
                            if (first)
                                first = false;
                            else
                                command.CommandText += ",";
                            command.CommandText = command.CommandText + "'" + rS.VGetString(0)?.Replace("'", "''") + "'";
                        }
                        command.CommandText += ")";
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                command.CommandText = "Delete from call2_sample__v where call2__v='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            try
            {
                command.CommandText = "Delete from call_clickstream__v where call__v='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            try
            {
                command.CommandText = "Delete from Task where WhatId='" + safeId + "'";
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            // The call row is deleted last. Ids longer than 20 characters also match mobile_id__v
            // when call2__v has that column.
            try
            {
                if (!string.IsNullOrEmpty(id) && id.Length > 20
                    && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
                {
                    command.CommandText = $"Delete from call2__v where id = '{safeId}' or mobile_id__v = '{safeId}'";
                }
                else
                {
                    command.CommandText = "Delete from call2__v where id = '" + safeId + "'";
                }
                command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The shared command is disposed here, after every step that uses it has run.
                command.Dispose();
            }
        }
    }
}
