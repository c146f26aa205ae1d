/*
 * Result types for Align requests. The base state holds success and cancel flags, a message, field
 * metadata and a list of connected objects built from a JSON array of dictionaries. Subclasses add
 * typed payload lists, extra metadata, or a different element type when converting.
 * ChallengeSaveErrors starts out failed and gathers the IDs that failed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SeltaVo.Model.Align;


namespace SeltaVo.Sync.Align
{
    public class ReturnDataState
    {
        private List<AlignConnectedObject> _alignedObjects = new List<AlignConnectedObject>();

        /// <summary>
        /// A new state starts as successful; the factories below turn it into a failure.
        /// </summary>
        public ReturnDataState()
        {
            Success = true;
        }

        public bool IsCancelled { get; set; }
        public bool Success { get; set; }
        public String message { get; set; }
        public AlignedMetaData meta { get; set; }

        public static ReturnDataState CreateErrorState()
        {
            return new ReturnDataState() { Success = false };
        }

        public static ReturnDataState CreateCancelState()
        {
            // Cancellation also sets Success false, so a check of Success alone treats it as a
            // failure; IsCancelled tells the two apart.
            return new ReturnDataState() { Success = false, IsCancelled = true };
        }

        /// <summary>
        /// Only the reference is read-only; ToAlignObject and callers add items to this same list.
        /// </summary>
        public List<AlignConnectedObject> AlignedObjects
        {
            get { return _alignedObjects; }
        }

        public virtual void ToAlignObject(JToken token)
        {
            // If the conversion returns null, nothing is added. Each call appends: a token holding
            // an array of two objects adds two entries to what is already there.
            var dictionaryList = token.ToObject<List<Dictionary<string, object>>>();
            if (dictionaryList != null)
                foreach (var dictionary in dictionaryList)
                {
                    AlignConnectedObject pCO = new AlignConnectedObject(dictionary);
                    _alignedObjects.Add(pCO);
                }
        }

        /// <summary>
        /// Static, so one dictionary is shared by every state instance; nothing here fills or
        /// clears it.
        /// </summary>
        public static Dictionary<string, string> CachedLabels = new Dictionary<string, string>();
    }

    public class AlignedMetaData
    {
        public List<AlignField> fields { get; set; }
    }

    public class ProjectsWithTerritoriesMetaData : AlignedMetaData
    {
        public List<AlignField> territoryFields { get; set; }
    }

    public class TerritoryProjectsState : ReturnDataState
    {
        public List<MTerritoryProject> projects { get; set; }
    }

    public class AlignedTerritoriesState : ReturnDataState
    {
        public List<MAlignedTerritory> territories { get; set; }
    }

    public class TerritoryGeographiesState : ReturnDataState
    {
        public List<MTerritoryGeography> geographies { get; set; }
    }

    public class AssignmentAlignedMetaData : AlignedMetaData
    {
        public List<PicklistEntry> challengeReasons { get; set; }
    }

    public class TerritoryAssignmentsState : ReturnDataState
    {
        /// <summary>
        /// Works like the base conversion but builds MTerritoryAssignment items, which go into the
        /// inherited AlignConnectedObject list.
        /// </summary>
        public override void ToAlignObject(JToken token)
        {
            var dictionaryList = token.ToObject<List<Dictionary<string, object>>>();
            if (dictionaryList != null)
                foreach (var dictionary in dictionaryList)
                {
                    MTerritoryAssignment pCO = new MTerritoryAssignment(dictionary);
                    AlignedObjects.Add(pCO);
                }
        }
    }

    public class ChallengeSaveErrors : ReturnDataState
    {
        private List<String> _assignmentErrorIDs = new List<string>();
        private List<String> _geographyErrorIDs = new List<string>();

        /// <summary>
        /// Unlike the base default, this state is a failure from the start.
        /// </summary>
        public ChallengeSaveErrors()
        {
            Success = false;
        }

        /// <summary>
        /// Both ID lists start empty and are filled by callers through these getters.
        /// </summary>
        public List<String> AssignmentErrorIDs { get { return _assignmentErrorIDs; } }
        public List<String> GeographyErrorIDs { get { return _geographyErrorIDs; } }
    }
}
