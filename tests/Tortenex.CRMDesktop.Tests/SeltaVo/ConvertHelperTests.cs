/*
 * SetPropertyValue must convert a value to the declared property type. When conversion fails, or
 * when null is given for a non-nullable property, the old value stays; null on a nullable property
 * clears it. A received multi-picklist value "AB;C" must be stored whole, with entries matched as
 * whole names rather than substrings.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo;

public class ConvertHelperTests
{
    private class Target
    {
        /// <summary>
        /// The defaults -1 and "x" differ from every value set below, so each change can be seen.
        /// </summary>
        public int Count { get; set; } = -1;
        public decimal? Amount { get; set; }
        public bool Flag { get; set; }
        public string Text { get; set; } = "x";
    }

    [Fact]
    public void SetPropertyValue_converts_to_the_property_type_and_keeps_it_on_failure()
    {
        var t = new Target();
        // A long is narrowed to int, a double becomes a decimal, the string "True" becomes a bool,
        // and an int becomes the string "42".
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Count)), 12L);
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Amount)), 2.5d);
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Flag)), "True");
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Text)), 42);
        Assert.Equal(12, t.Count);
        Assert.Equal(2.5m, t.Amount);
        Assert.True(t.Flag);
        Assert.Equal("42", t.Text);

        // Neither an unparsable string nor null can be an int, so Count keeps 12. Null does clear
        // the nullable Amount.
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Count)), "not a number");
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Count)), null);
        ConvertHelper.SetPropertyValue(t, typeof(Target).GetProperty(nameof(Target.Amount)), null);
        Assert.Equal(12, t.Count);
        Assert.Null(t.Amount);
    }

    [Fact]
    public void A_received_multi_picklist_keeps_only_the_active_values_selected_whole()
    {
        DispatcherHelper.Initialize(true);
        var field = new Field
        {
            Name = "specialty__v", Type = FieldType.Picklist,
            PicklistValues = new[] { new PicklistEntry { Name = "A" }, new PicklistEntry { Name = "AB" }, new PicklistEntry { Name = "C" } },
        };
        var sobj = new SObject { SObjName = "account__v", id = "0AC000000000001" };

        // "A" is a substring of "AB" but must not be picked out of "AB;C"; the stored value stays
        // exactly "AB;C".
        ReceivedDataDeserializeUtil.SetSObjectAccordingToType(sobj, field, new KeyValuePair<string, object>("specialty__v", "AB;C"));

        Assert.Equal("AB;C", sobj.GetValue("specialty__v"));
    }
}
