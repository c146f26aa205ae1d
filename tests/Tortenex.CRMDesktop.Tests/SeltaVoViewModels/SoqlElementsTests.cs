/*
 * Tests how SoqlElements turns an object or relation name, a where clause and a field set into a
 * bracketed sub-select string. It also tests the lookup of an entry by object name in a list.
 */
using System.Collections.Generic;
using SeltaVo.ViewModel;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The sub-selects that the account views build from SoqlElements: relation before object,
    /// fields joined as given, an empty where clause left out.
    /// </summary>
    public class SoqlElementsTests
    {
        [Fact]
        public void Sub_select_goes_through_the_relation_and_keeps_the_where_clause()
        {
            // The arguments are object name, relation name, where clause and fields, and the field
            // order matches the set's insertion order here.
            var ele = new SoqlElements("address__v", "address__vr", "primary__v = 1", new HashSet<string> { "id", "name__v" });
            Assert.Equal("(Select id,name__v From address__vr Where primary__v = 1)", ele.GetSubQueryString());
        }

        [Fact]
        public void Sub_select_without_relation_or_where_uses_the_object_and_finds_it_by_name()
        {
            // An empty where clause is stored as null and left out of the string; an empty
            // relation makes From use the object name.
            var ele = new SoqlElements("child_account__v", "", "", new HashSet<string> { "id" });
            Assert.Null(ele.WhereClause);
            Assert.Equal("(Select id From child_account__v)", ele.GetSubQueryString());

            // The first entry has only an object name and nulls. FindByObjectName passes over it
            // and returns the matching instance itself, or null when no name matches.
            var list = new List<SoqlElements> { new SoqlElements("a__v", null, null, null), ele };
            Assert.Same(ele, SoqlElements.FindByObjectName(list, "child_account__v"));
            Assert.Null(SoqlElements.FindByObjectName(list, "missing__v"));
        }
    }
}
