/*
 * Holds static name tables with no behaviour of their own: two lists of names and a dictionary
 * that maps a name to a fixed list of names. The class has no methods, so each table means only
 * what its callers make of it.
 */
using System.Collections.Immutable;

namespace SeltaVo.Utils;

public class SearchLayoutUtils
{
    /// <summary>
    /// Has the same entries as FilterInValidParentObjects plus medical_inquiry__v; List.Contains
    /// checks here are linear and case-sensitive.
    /// </summary>
    public static readonly List<string> LayoutInValidParentObjects = new List<string>()
    {
        "call2__v",
        "call2_detail__v",
        "call2_discussion__v",
        "key_message__v",
        "medical_discussion__v",
        "medical_inquiry__v",
        "sample_order_transaction__v",
        "sample_receipt__v",
        "sample_transaction__v",
        "sample_transaction_audit__v",
        "survey__v"
    };

    /// <summary>
    /// Differs from the list above only by lacking medical_inquiry__v, so a name can be absent here
    /// yet present there; edits to one list do not carry over to the other.
    /// </summary>
    public static readonly List<string> FilterInValidParentObjects = new List<string>()
    {
        "call2__v",
        "call2_detail__v",
        "call2_discussion__v",
        "key_message__v",
        "medical_discussion__v",
        "sample_order_transaction__v",
        "sample_receipt__v",
        "sample_transaction__v",
        "sample_transaction_audit__v",
        "survey__v"
    };

    /// <summary>
    /// Indexing with an absent key throws KeyNotFoundException, so TryGetValue suits lookups, and
    /// keys match case-sensitively. readonly fixes only the field reference: entries can still be
    /// added or removed, while each ImmutableList value cannot change in place.
    /// </summary>
    public static readonly Dictionary<string, ImmutableList<string>> InvalidListLookupFields =
        new Dictionary<string, ImmutableList<string>>()
        {
            {
                "em_attendee__v",
                ImmutableList.Create("account__v","person__v","event__v","user__v")
            },
            {
                "em_event_material__v",
                ImmutableList.Create("email_template__v")
            },
            {
                "em_event_rule__v",
                ImmutableList.Create("country_override__v")
            },
            {
                "em_event_speaker__v",
                ImmutableList.Create("speaker__v")
            },
            {
                "em_event_team_member__v",
                ImmutableList.Create("group_name__v")
            },
            {
                "em_expense_estimate__v",
                ImmutableList.Create("event_budget__v", "expense_type__v")
            },
            {
                "expense_header__v",
                ImmutableList.Create(
                    "incurred_expense_account__v",
                    "incurred_expense_attendee__v",
                    "incurred_expense_speaker__v",
                    "incurred_expense_team_member__v",
                    "incurred_expense_vendor__v",
                    "incurred_expense_venue__v",
                    "payee_account__v",
                    "payee_attendee__v",
                    "payee_speaker__v",
                    "payee_team_member__v",
                    "payee_vendor__v",
                    "payee_venue__v"
                )
            },
            {
                "expense_line__v", 
                ImmutableList.Create("event_budget__v","expense_estimate__v", "expense_type__v")
            },
            {
                "expense_type__v",
                ImmutableList.Create("country__v","parent_expense_type__v")
            }
        };
}
