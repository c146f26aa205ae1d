/*
 * Checks how the validation-formula operators coerce their operands. Text is read as a number or
 * an ISO date, and a number added to a date counts as days. Blank and unreadable values give false
 * or an OperatorExecption. ValidationHelpers.GetValueFromObject converts single values for them.
 */
using SeltaVo.Validation;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo;

// The operators of the validation-rule formulas (SeltaVo Validation/Operations), with the value
// reading they rest on (ValidationHelpers.GetValueFromObject).
public class ValidationOperationsTests
{
    [Fact]
    public void Arithmetic_reads_text_and_numbers_alike()
    {
        // Text and number meet as doubles, so "2.5" plus 3 gives the double 5.5 and not a joined
        // string.
        Assert.Equal(5.5, Operations.Addition("2.5", 3));
        Assert.Equal(-1.5, Operations.Subtraction(1, "2.5"));
        Assert.Equal(8.0, Operations.Exponentiation("2", 3));
        Assert.True(Operations.GreaterThan("10", "9"));   // as numbers, not as text
        Assert.True(Operations.Equals(5, "5"));
    }

    [Fact]
    public void Date_arithmetic_adds_days_and_counts_whole_days()
    {
        var d = new DateTime(2024, 3, 1, 12, 0, 0);
        // The number counts as days, fractions included, so 1.5 days is 36 hours.
        Assert.Equal(d.AddHours(36), Operations.Addition(d, 1.5));
        Assert.Equal(d.AddDays(-2), Operations.Subtraction(d, "2"));
        // Two dates subtract to whole days, so 36 hours apart gives 1.0 and the half day is
        // dropped.
        Assert.Equal(1.0, Operations.Subtraction(d.AddHours(36), d));
        // A text operand in ISO form is read as a date, so adding zero returns that date itself,
        // one day after d.
        Assert.Equal(d.AddDays(1), Operations.Addition("2024-03-02T12:00:00", 0));
    }

    [Fact]
    public void Blank_and_unreadable_operands()
    {
        // null and the empty string count as the same blank value. Yet two nulls are not equal,
        // and a null is never greater.
        Assert.True(Operations.Equals(null, ""));
        Assert.False(Operations.Equals(null, null));
        Assert.False(Operations.GreaterThan(null, 1));
        Assert.Throws<OperatorExecption>(() => Operations.Division(1, 0));
        Assert.Throws<OperatorExecption>(() => Operations.Negation("abc"));
        Assert.Throws<OperatorExecption>(() => Operations.Addition(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2)));
    }

    [Fact]
    public void GetValueFromObject_conversions()
    {
        Assert.Equal(12, ValidationHelpers.GetValueFromObject<int>("12"));
        Assert.True(ValidationHelpers.GetValueFromObject<bool>("true"));
        // Whitespace reads as no value, and "1.5" is no date even though it reads as a number.
        Assert.Null(ValidationHelpers.GetValueFromObject<int>(" "));
        Assert.Null(ValidationHelpers.GetValueFromObject<DateTime>("1.5"));
        // A RecordTypeHelper is read through its ID only when the second argument is true;
        // otherwise it gives no value.
        Assert.Null(ValidationHelpers.GetValueFromObject<int>(new RecordTypeHelper { ID = "7" }));
        Assert.Equal(7, ValidationHelpers.GetValueFromObject<int>(new RecordTypeHelper { ID = "7" }, true));
        // SeltaVo's collection filters find it by reflection with this exact signature.
        Assert.NotNull(typeof(ValidationHelpers).GetMethod("GetValueFromObject", new[] { typeof(object), typeof(bool), typeof(bool) }));
    }
}
