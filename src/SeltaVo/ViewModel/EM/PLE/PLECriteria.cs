/*
 * Holds the filters that describe one object and its context, and derives from them how
 * MEMEventLayout records are scored. PLECriteria carries the object type, the HasFLS state and
 * string filters, and its computed properties turn the object type and HasFLS into matching
 * switches and a weighted list of layout field selectors. PLEObjectTypeExtensions maps object
 * types to object names in both directions through two static dictionaries, and ObjectName on the
 * criteria reads that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.IModel.EM;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM.PLE
{
    public record struct PLECriteria
    {
        /// <summary>
        /// The defaults here apply only when this constructor is called; default(PLECriteria) skips
        /// it and leaves HasFLS as Available, the enum's zero value, not NotNeeded.
        /// </summary>
        public PLECriteria(
            PLEObjectType   PleObjectType           = PLEObjectType.EmEvent,
            string          ObjectTypeId            = null,
            string          EventConfiguration      = null,
            string          ReferencedObjectTypeName= null,
            string          CountryOverride         = null,
            string          EventStatus             = null,
            string          ApplicationProfile      = null,
            string          TeamMemberRole          = null,
            FLSStatus       HasFLS                  = FLSStatus.NotNeeded
            )
        {
            this.PleObjectType              = PleObjectType;
            this.ObjectTypeId               = ObjectTypeId;
            this.EventConfiguration         = EventConfiguration;
            this.ReferencedObjectTypeName   = ReferencedObjectTypeName;
            this.CountryOverride            = CountryOverride;
            this.EventStatus                = EventStatus;
            this.ApplicationProfile         = ApplicationProfile;
            this.TeamMemberRole             = TeamMemberRole;
            this.HasFLS                     = HasFLS;
        }

        /// <summary>
        /// Available is declared first, so it is the zero value that an uninitialised struct holds.
        /// </summary>
        public enum FLSStatus { Available, Missing, NotNeeded }
        
        public PLEObjectType    PleObjectType               { get; set; }
        public string           ObjectTypeId                { get; set; }
        public string           EventConfiguration          { get; set; }
        public string           ReferencedObjectTypeName    { get; set; }
        public string           CountryOverride             { get; set; }
        public string           EventStatus                 { get; set; }
        public string           ApplicationProfile          { get; set; }
        public string           TeamMemberRole              { get; set; }

        public FLSStatus        HasFLS                      { get; set; }

        /// <summary>
        /// Goes through the TypeToName indexer, so an object type missing from that map throws
        /// KeyNotFoundException.
        /// </summary>
        public string           ObjectName                  => PleObjectType.GetObjectName();
        /// <summary>
        /// The "is" pattern binds tighter than &amp;&amp;, so this is true only for the three
        /// expense types and only when HasFLS is Available; for example, ExpenseLine with Missing
        /// gives false.
        /// </summary>
        public bool             OnlyUseOLSForButtons        => PleObjectType is PLEObjectType.ExpenseHeader or PLEObjectType.ExpenseLine or PLEObjectType.EmExpenseEstimate && HasFLS is FLSStatus.Available;
        /// <summary>
        /// EmEvent never uses it, the three expense types use it only when HasFLS is Missing, and
        /// every other type always does; this decides whether WeightedFieldsForScoring adds the
        /// referenced-object-type field.
        /// </summary>
        public bool             UsesExtendedPLEMatching     => PleObjectType switch
                                                               {
                                                                   PLEObjectType.EmEvent                                          => false,
                                                                   PLEObjectType.ExpenseHeader or PLEObjectType.ExpenseLine or PLEObjectType.EmExpenseEstimate=> HasFLS == FLSStatus.Missing,
                                                                   _                                                              => true
                                                               };


        // we're going to match on the most properties first

        public IReadOnlyList<WeightedField> WeightedFieldsForScoring
        {
            // A new list is built on every read, so callers can't change a shared instance, and it
            // reflects the current PleObjectType and HasFLS.
            get
            {
                // The weights are distinct powers of two, so a match on one field outweighs
                // matches on all lighter fields together, since 8 > 4 + 2 + 1 = 7.
                var list = new List<WeightedField>
                {
                    new(l => l.event_status__v,             8),
                    new(l => l.country_override__v,         4),          
                    new(l => l.event_team_role__v,          2),          
                    new(l => l.application_profile__v,      1)          
                };

                if (UsesExtendedPLEMatching)
                {
                    // At 16 this field outweighs the other four combined (15), so when extended
                    // matching is on, it dominates the ranking.
                    list.Add( new(l => l.referenced_object_type__v, 16));        
                }

                return list;
            }
        }

        /// <summary>
        /// An explicit constructor, not a positional one, generates no Deconstruct, so this one is
        /// written out in the same order as the constructor's parameters.
        /// </summary>
        public readonly void Deconstruct(
            out PLEObjectType   PleObjectType,
            out string          ObjectTypeId,
            out string          EventConfiguration,
            out string          ReferencedObjectTypeName,
            out string          CountryOverride,
            out string          EventStatus,
            out string          ApplicationProfile,
            out string          TeamMemberRole,
            out FLSStatus       HasFLS
            )
        {
            PleObjectType               = this.PleObjectType;
            ObjectTypeId                = this.ObjectTypeId;
            EventConfiguration          = this.EventConfiguration;
            ReferencedObjectTypeName    = this.ReferencedObjectTypeName;
            CountryOverride             = this.CountryOverride;
            EventStatus                 = this.EventStatus;
            ApplicationProfile          = this.ApplicationProfile;
            TeamMemberRole              = this.TeamMemberRole;
            HasFLS                      = this.HasFLS;
        }

        /// <summary>
        /// ValueSelector reads one string field from a layout, and Weight is what that field counts
        /// for in scoring.
        /// </summary>
        public readonly record struct WeightedField(
            Func < MEMEventLayout, string > ValueSelector,
            int                             Weight
        );
    }

    public static class PLEObjectTypeExtensions
    {
        /// <summary>
        /// The values must stay unique, because NameToType is built from this map with
        /// ToDictionary, which throws on a duplicate key and would make the type fail to
        /// initialise.
        /// </summary>
        static readonly Dictionary < PLEObjectType, string > TypeToName = new()
                                                                              {
                                                                                  [PLEObjectType.EmEvent]           = "em_event__v",
                                                                                  [PLEObjectType.EmAttendee]        = "em_attendee__v",
                                                                                  [PLEObjectType.EmEventBudget]     = "em_event_budget__v",
                                                                                  [PLEObjectType.EmEventMaterial]   = "em_event_material__v",
                                                                                  [PLEObjectType.EmEventSessionAttendee] = "em_event_session_attendee__v",
                                                                                  [PLEObjectType.EmEventSession]    = "em_event_session__v",
                                                                                  [PLEObjectType.EmEventSpeaker]    = "em_event_speaker__v",
                                                                                  [PLEObjectType.EmEventTeamMember] = "em_event_team_member__v",
                                                                                  [PLEObjectType.EmExpenseEstimate] = "em_expense_estimate__v",
                                                                                  [PLEObjectType.ExpenseHeader]     = "expense_header__v",
                                                                                  [PLEObjectType.ExpenseLine]       = "expense_line__v"
                                                                              };
        
        /// <summary>
        /// Static initialisers run in text order, so this line must stay below TypeToName or it
        /// would read a null dictionary.
        /// </summary>
        static readonly Dictionary < string, PLEObjectType > NameToType = TypeToName.ToDictionary( kvp => kvp.Value, kvp => kvp.Key );

        public static string GetObjectName(this PLEObjectType   type)                   => TypeToName[type];
        /// <summary>
        /// The null check is needed because Dictionary.TryGetValue throws on a null key, and
        /// lookups use the default case-sensitive string comparer, so "EM_EVENT__V" returns null.
        /// </summary>
        public static PLEObjectType? FromObjectName(string      objectName)            => objectName is not null && NameToType.TryGetValue( objectName, out var result ) ? result : null;
        /// <summary>
        /// True only for names that appear exactly as values in TypeToName; null and unknown names
        /// give false.
        /// </summary>
        public static bool IsPLEObject(this string                  objectName)             => FromObjectName( objectName ) is not null;
    }
}
