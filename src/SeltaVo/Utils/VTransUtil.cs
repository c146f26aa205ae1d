/*
 * Turns a saved call and its related child records, or a saved medical inquiry, into XML
 * transaction files. For a call, CreateVTransFile builds a CallReport tree through
 * CreateCallReport. CreateCallReport uses GetBufferValues to turn each object into a field
 * dictionary flagged as new or changed. writeToVTrans then writes the report into a timestamped
 * submit or save file. WriteMIToVTrans reads the inquiry from the local SQLite database and writes
 * it the same way, and file-writing errors are logged to the logger and activity log instead of
 * being thrown.
 */
using CommonServiceLocator;
using SQLite;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Utils
{ 
	public class VTransUtil
	{
		/// <summary>
		/// The first list entry must be the main call. Later entries that are calls and not deleted
		/// become sub-reports, and other entries are skipped. For example, [call A, call B, account
		/// X] gives A's report with one sub-report for B.
		/// </summary>
		public static void CreateVTransFile(
            System.Collections.Generic.List<SObject> objectsToSave, 
            ISet<string> relatedObjects, 
            IDataService dataSvc)
		{
			// Nothing is written for a null or empty list, or when the first entry is not an
			// MCall.
			if (objectsToSave == null || objectsToSave.Count == 0 || (objectsToSave[0] as MCall) == null)
			{
				return;
			}

			MCall call = objectsToSave[0] as MCall;
			CallReport callReport = CreateCallReport(call, relatedObjects, dataSvc);

			// loop from index one to check for changes besides the call
			for (int index = 1; index < objectsToSave.Count; index++)
			{
                MCall changedCall = objectsToSave[index] as MCall;
                if (changedCall != null && !changedCall.IsDeleted)
                {
                    CallReport updateReport = CreateCallReport(changedCall, relatedObjects, dataSvc);
                    callReport.SubHeaderData.Add(updateReport);
                }
            }

			// The file is named submit only when the main call's status equals submitted__v; a
			// null or other status gives a save file.
			bool isSubmitted = call.call2_status__v != null ? call.call2_status__v.Equals("submitted__v") : false;
			writeToVTrans(call.id, callReport, isSubmitted);
        }

        /// <summary>
        /// Builds a report for one object: its own fields as a buffer, plus one buffer per
        /// non-deleted child in each listed relation, added to the report list matching that
        /// relation name.
        /// </summary>
        internal static CallReport CreateCallReport(SObject sobject, System.Collections.Generic.ISet<string> relatedObjects, IDataService dataSvc)
        {
            CallReport callReport = new CallReport();
            // New objects are buffered in full; existing ones with currentOnly set and flagged as
            // changed.
            if (sobject.IsNew_vod)
            {
                callReport.Data = GetBufferValues(sobject, false, dataSvc);
            }
            else
            {
                callReport.Data = GetBufferValues(sobject, true, dataSvc);
            }

            // process the changed subdetails
            foreach (string subobjectName in relatedObjects)
            {
                // A relation name not handled by the switch below is still converted, but its
                // buffer is not added to the report.
                IList<SObject> sobjects = sobject.GetChild(subobjectName);
                foreach (SObject kmObj in sobjects)
                {
                    if (kmObj.IsDeleted)
                        continue;

                    // Each child needs the data service for its relation; without one, the child
                    // is skipped.
                    IDataService childDataSvc = dataSvc.GetChild(subobjectName);
                    if (childDataSvc == null)
                        continue;

                    // is new or has no id yet
                    Dictionary<string, string> subObjBuffer;
                    bool isCompletelyNewObject = kmObj.IsNew_vod;
                    // A child with no id is buffered as new even if its flag says otherwise. Its
                    // reference field is set to the parent's id first, so that value is in the
                    // buffer.
                    if (isCompletelyNewObject || string.IsNullOrEmpty(kmObj.id))
                    {
                        // reference field
                        kmObj.SetValue(childDataSvc.ReferenceField, sobject.id);
                        subObjBuffer = GetBufferValues(kmObj, false, childDataSvc);
                    }
                    else
                    {
                        subObjBuffer = GetBufferValues(kmObj, true, childDataSvc);
                    }
                    // call_clickstream__vr buffers go into SurveyData; each other name maps to the
                    // list of the same meaning.
                    switch (subobjectName)
                    {
                        case "call2_discussion__vr":
                            callReport.DiscussionData.Add(subObjBuffer);
                            break;

                        case "call2_key_message__vr":
                            callReport.KeyMessageData.Add(subObjBuffer);
                            break;

                        case "call2_sample__vr":
                            callReport.SampleData.Add(subObjBuffer);
                            break;

                        case "call2_expense__vr":
                            callReport.ExpenseData.Add(subObjBuffer);
                            break;

                        case "call_clickstream__vr":
                            callReport.SurveyData.Add(subObjBuffer);
                            break;

                        case "tasks":
                            callReport.TaskData.Add(subObjBuffer);
                            break;

                        case "call_followup_tasks__vr":
                            callReport.FollowupTaskData.Add(subObjBuffer);
                            break;

                        default:
                            break;
                    }
                }
            }
            return callReport;
        }

		/// <summary>
		/// Gets the corresponding buffer values by calling IDataService.ToBufferValues and performs additional formatting.
		/// </summary>
		/// <param name="sobject">the object to get the buffer values of</param>
		/// <param name="update">true if sobject is from an existing object and needs to be updated on server; false otherwise</param>
		private static Dictionary<string, string> GetBufferValues(SObject sobject, bool update, IDataService dataSvc)
		{
			Dictionary<string, string> tempBufferValues = new Dictionary<string, string>();

			// Both branches overwrite the status flags and id after ToBufferValues, so the flags
			// always follow the update argument and IsDeleted is always false.
			if (update)
			{
				tempBufferValues = dataSvc.ToBufferValues(sobject, true /*currentOnly*/);
				tempBufferValues["IsChanged_vod"] = "true";
				tempBufferValues["IsNew_vod"] = "false";
				tempBufferValues["IsDeleted"] = "false";
				tempBufferValues["id"] = sobject.id;
			}
			else
			{
				// New objects also carry mobile_id__v, and their object_type__v is handled below.
				tempBufferValues = dataSvc.ToBufferValues(sobject, false);
				tempBufferValues["IsNew_vod"] = "true";
				tempBufferValues["IsChanged_vod"] = "false";
				tempBufferValues["IsDeleted"] = "false";
				tempBufferValues["id"] = sobject.id;
				tempBufferValues["mobile_id__v"] = sobject.mobile_id__v;

				if (!string.IsNullOrEmpty(sobject.object_type__v))
				{
					// An object type equal to this value is removed from the buffer instead of
					// sent. An empty one leaves whatever ToBufferValues produced.
					if (sobject.object_type__v != "012000000000000AAA")
					{
						tempBufferValues["object_type__v"] = sobject.object_type__v;
					}
					else
					{
						tempBufferValues.Remove("object_type__v");
					}
				}

				// Runs after the object type handling, so its decision applies to the final
				// buffer.
				dataSvc.RemoveObjectTypeFromBufferIfNecessary(sobject.SObjName, tempBufferValues);
			}

			return tempBufferValues;
		}

		/// <summary>
		/// Writes a MOBILE_TRANSACTIONS root of type call holding the report. The file name is
		/// submit_ or save_, then the id, then a yyyy-MM-dd-HH-mm-ss-fff timestamp, so two writes
		/// for one call in the same millisecond get the same name.
		/// </summary>
		private static void writeToVTrans(string Id, CallReport callReport, bool isSubmitted)
		{
			try
			{
				HashSet<string> sfIdsSent = new HashSet<string>();

				FileInfo xTrans = null;
				if (isSubmitted)
				{
					xTrans = CommFunc.GetTransFile("submit_" + Id + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xml");
				}
				else
				{
					xTrans = CommFunc.GetTransFile("save_" + Id + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xml");
				}

				// FileMode.Open fails unless a file already exists at that path; such a failure
				// lands in the outer catch.
				using (Stream s = new FileStream(xTrans.FullName, FileMode.Open, FileAccess.Write))
				{
					XmlWriterSettings ws = new XmlWriterSettings();
					ws.Encoding = Encoding.UTF8;
					XmlWriter xw = XmlWriter.Create(s, ws);
					// XML writing errors are logged with the inner error id, which keeps them
					// apart from file-opening errors logged by the outer catch.
					try
					{
						xw.WriteStartElement("MOBILE_TRANSACTIONS");
						xw.WriteAttributeString("type", "call");
						xw.WriteAttributeString("id", Id);
						List<string> remoteIdsRequested = new List<string>();
                        IDbConnectionProvider provider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
                        // Both id collections start empty for each file and are not read again
                        // here.
                        CommFunc.WriteCall2(provider.SqliteConn, xw, callReport, ref sfIdsSent, ref remoteIdsRequested, false);
						xw.WriteEndElement();
						xw.Flush();
					}
					catch (System.Exception exp)
					{
						Logger.WriteException("writeToVTrans", exp);
						ActivityLog.updateActionLog("Save", Id, "Error writing to VTrans: " + exp.Message + " " + exp.StackTrace, ActivityLog.logid.CALL_SAVE_INNER_ERROR);
					}
					xw.Dispose();
				}
			}
			catch (System.Exception exp)
			{
				Logger.WriteException("writeToVTrans", exp);
				ActivityLog.updateActionLog("Save", Id, "Error writing to VTrans: " + exp.Message + " " + exp.StackTrace, ActivityLog.logid.CALL_SAVE_OUTER_ERROR);
			}
		}

        /// <summary>
        /// Reads the medical inquiry with this id from the local database and writes it to a
        /// submitMI_ or saveMI_ file; nothing is written when no record is found.
        /// </summary>
        public static void WriteMIToVTrans(string Id, bool isSubmit)
        {
            // Get current MI from database
            try
            {
                IDbConnectionProvider _dbh = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();

                ObjectSync mi = ObjectSync.getObject(_dbh.SqliteConn, "medical_inquiry__v", Id);
                if (mi != null)
                {
                    HashSet<string> sfIdsSent = new HashSet<string>();

                    FileInfo xTrans = null;
                    if (isSubmit)
                    {
                        xTrans = CommFunc.GetTransFile("submitMI_" + Id + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xml");
                    }
                    else
                    {
                        xTrans = CommFunc.GetTransFile("saveMI_" + Id + "_" + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff") + ".xml");
                    }

                    using (Stream s = new FileStream(xTrans.FullName, FileMode.Open, FileAccess.Write))
                    {
                        XmlWriterSettings ws = new XmlWriterSettings();
                        ws.Encoding = Encoding.UTF8;
                        XmlWriter xw = XmlWriter.Create(s, ws);
                        try
                        {
                            xw.WriteStartElement("MOBILE_TRANSACTIONS");
                            xw.WriteAttributeString("type", "Medical Inquiry");
                            xw.WriteAttributeString("id", Id);
                            // Writes the stored inquiry data as one medical_inquiry__v object with
                            // a fresh sent-id set.
                            MobileXMLHelpers.WriteMobileCommObject(_dbh.SqliteConn, xw, "medical_inquiry__v",
                                                                mi.Data, sfIdsSent, null);
                            xw.WriteEndElement();
                            xw.Flush();
                        }
                        catch (System.Exception exp)
                        {
                            Logger.WriteException("writeToVTrans", exp);
                            ActivityLog.updateActionLog("Save", Id, "Error writing to VTrans: " + exp.Message + " " + exp.StackTrace, ActivityLog.logid.MI_SAVE_INNER_ERROR);
                        }
                        xw.Dispose();
                    }
                }
            }
            catch (System.Exception exp)
            {
                Logger.WriteException("writeToVTrans", exp);
                ActivityLog.updateActionLog("Save", Id, "Error writing to VTrans: " + exp.Message + " " + exp.StackTrace, ActivityLog.logid.MI_SAVE_OUTER_ERROR);
            }
        }
    }
}
