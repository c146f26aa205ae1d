using SeltaVo.Repository.EM;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo;

public class EMPredicateTests
{
    [Fact]
    public void Event_action_filter_renders_button_and_configuration_or_none()
    {
        // The form EMEventActionService builds: sub-predicates passed one by one.
        var predicate = new EMCompoundPredicate(EMCompoundPredicateType.And,
            new EMPredicate("button_name__v", PredComp.Equals, "o'k__v"),
            EMPredicate.EqualNilOrEmpty("event_configuration__v", "C1"));

        Assert.Equal(
            "(button_name__v = 'o''k__v' AND ((event_configuration__v IS NULL OR event_configuration__v = '') OR event_configuration__v = 'C1'))",
            predicate.ToWhereClause());
    }

    [Fact]
    public void Not_negates_only_its_first_part_and_unrenderable_parts_are_dropped()
    {
        var not = new EMCompoundPredicate(EMCompoundPredicateType.Not,
            new EMPredicate("role__v", PredComp.In, new[] { "a", "a", "b" }),
            new EMPredicate("ignored__v", PredComp.Equals, "x"));
        Assert.Equal("NOT (role__v IN ('a','b'))", not.ToWhereClause());

        // An In without a string array cannot be rendered: it is left out, and with nothing left
        // the whole predicate adds no filter.
        var onlyBad = new EMCompoundPredicate(EMCompoundPredicateType.And,
            new EMPredicate("id", PredComp.In, "not-an-array"));
        Assert.Null(onlyBad.ToWhereClause());

        // An empty id set matches no row instead of every row.
        Assert.Equal("id IN ()", new EMPredicate("id", PredComp.In, new string[0]).ToWhereClause());
    }
}
