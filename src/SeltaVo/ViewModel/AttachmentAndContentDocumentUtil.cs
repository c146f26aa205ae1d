/*
 * Static entry points for attachment and content document work (ownership checks, save, delete,
 * loading, signature graphics, content types and labels) forward each call to whichever agent is
 * held in one shared static field. By default that agent is AttachmentAndContentDocumentAgent,
 * which passes every call unchanged to AttachmentAndContentDocumentUtilWorker. Replacing the agent
 * redirects all later calls from every caller, which is how a substitute implementation is plugged
 * in.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel;

public class AttachmentAndContentDocumentUtil
{
   /// <summary>
   /// Shared across the whole process; it starts as the worker-backed agent and changes only
   /// through SetAgent_OnlyUsedByUnitTestModule.
   /// </summary>
   private static IAttachmentAndContentDocumentUtilAgent _agent = new AttachmentAndContentDocumentAgent();

   /// <summary>
   /// Every facade method reads the agent through here, so they all see the same current instance.
   /// </summary>
   private static IAttachmentAndContentDocumentUtilAgent toAgent()
   {
      return _agent;
   }

   /// <summary>
   /// The new agent applies to every caller, not just the one that sets it, and nothing here
   /// restores the default; passing null makes each later facade call throw NullReferenceException.
   /// </summary>
   public static void SetAgent_OnlyUsedByUnitTestModule(IAttachmentAndContentDocumentUtilAgent unitTestAgent)
   {
      _agent = unitTestAgent;
   }

   public static bool IsSObjectOwnedByCurrentUser(SObject contentDocument)
   {
      return toAgent().IsSObjectOwnedByCurrentUser(contentDocument);
   }

   public static void SaveAttachmentAndContentDocument(MAttachment attachment)
   {
      toAgent().SaveAttachmentAndContentDocument(attachment);
   }
   
   public static void DeleteAttachmentAndContentDocument(MAttachment attachment)
   {
      toAgent().DeleteAttachmentAndContentDocument(attachment);
   }

   public static void DoAttachmentAndContentDocumentSave(MAttachment attachment)
   {
      toAgent().DoAttachmentAndContentDocumentSave(attachment);
   }

   /// <summary>
   /// loadFileVersionData defaults to false at this level, while the default agent's method takes
   /// it with no default, so callers of the facade get false when they omit it.
   /// </summary>
   public static List<MAttachment> GetAttachmentAndContentDocumentForSObject(SObject model, bool loadFileVersionData = false)
   {
      return toAgent().GetAttachmentAndContentDocumentForSObject(model, loadFileVersionData);
   }

   public static List<MAttachment> GetSignatureGraphic(IEnumerable<string> parentIdsOrLinkedEntityIds)
   {
      return toAgent().GetSignatureGraphic(parentIdsOrLinkedEntityIds);
   }

   public static string GetContentTypeFromFileExtension(string contentDocumentFileExt)
   {
      return toAgent().GetContentTypeFromFileExtension(contentDocumentFileExt);
   }

   public static string GetAddAttachmentLabel()
   {
      return toAgent().GetAddAttachmentLabel();
   }
}

/// <summary>
/// Holds no state; each method hands its arguments straight to the static worker and returns the
/// worker's result unchanged.
/// </summary>
public class AttachmentAndContentDocumentAgent : IAttachmentAndContentDocumentUtilAgent
{
   public bool IsSObjectOwnedByCurrentUser(SObject contentDocument)
   {
      return AttachmentAndContentDocumentUtilWorker.IsSObjectOwnedByCurrentUser(contentDocument);
   }
   
   public void SaveAttachmentAndContentDocument(MAttachment attachment)
   {
      AttachmentAndContentDocumentUtilWorker.SaveAttachmentAndContentDocument(attachment);
   }
   
   public void DeleteAttachmentAndContentDocument(MAttachment attachment)
   {
      AttachmentAndContentDocumentUtilWorker.DeleteAttachmentAndContentDocument(attachment);
   }

   public void DoAttachmentAndContentDocumentSave(MAttachment attachment)
   {
      AttachmentAndContentDocumentUtilWorker.DoAttachmentAndContentDocumentSave(attachment);
   }

   public List<MAttachment> GetAttachmentAndContentDocumentForSObject(SObject model, bool loadFileVersionData)
   {
      return AttachmentAndContentDocumentUtilWorker.GetAttachmentAndContentDocumentForSObject(model, loadFileVersionData);
   }

   public List<MAttachment> GetSignatureGraphic(IEnumerable<string> parentIdsOrLinkedEntityIds)
   {
      return AttachmentAndContentDocumentUtilWorker.GetSignatureGraphic(parentIdsOrLinkedEntityIds);
   }

   public string GetContentTypeFromFileExtension(string contentDocumentFileExt)
   {
      return AttachmentAndContentDocumentUtilWorker
         .GetContentTypeFromFileExtension(contentDocumentFileExt);
   }
   
   public string GetAddAttachmentLabel()
   {
      return AttachmentAndContentDocumentUtilWorker.GetAddAttachmentLabel();
   }
}
