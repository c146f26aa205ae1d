/*
 * Checks three display helpers on their own. The decimal number converter drops trailing zeros.
 * The view-type converter binds sample quantity view types to booleans. DCRInfo decides which of
 * the DCR, required and pending markers a field shows.
 */
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel.Call;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Controls;

public class ControlConverterTests
{
    [Fact]
    public void NumberConverter_DropsTrailingZerosAndShowsNothingForNonDecimals()
    {
        var converter = new ExtCtrNumberConverter();

        // Trailing zeros are dropped: 1.2500 shows as 1.25 in LocalizationUtils.Culture, and 3.000
        // shows as "3".
        Assert.Equal(1.25m.ToString(LocalizationUtils.Culture), converter.Convert(1.2500m, typeof(string), null, null));
        Assert.Equal("3", converter.Convert(3.000m, typeof(string), null, null));
        // An int is not a decimal, so it shows as empty text, as null does.
        Assert.Equal(string.Empty, converter.Convert(3, typeof(string), null, null));
        Assert.Equal(string.Empty, converter.Convert(null, typeof(string), null, null));
        // ConvertBack returns the text unchanged rather than parsing it.
        Assert.Equal("12,5", converter.ConvertBack("12,5", typeof(decimal), null, null));
    }

    [Fact]
    public void SampleViewTypeConverter_MatchesTheMemberNamedInTheParameter()
    {
        var converter = new ViewTypesEnumToBooleanConverter();

        // The parameter names an enum member. Convert compares the value with that member, and
        // ConvertBack returns the member when given true.
        Assert.Equal(true, converter.Convert(SampleQuantityViewTypes.ListView, typeof(bool), "ListView", null));
        Assert.Equal(false, converter.Convert(SampleQuantityViewTypes.NumberPadView, typeof(bool), "ListView", null));
        Assert.Equal(SampleQuantityViewTypes.NumberPadView, converter.ConvertBack(true, typeof(object), "NumberPadView", null));
    }

    [Fact]
    public void DcrMarkers_FollowTheFieldTypeAndThePendingChange()
    {
        // The first argument sets whether a change is pending and the second sets the field type.
        var dcr = new DCRInfo(false, DCRFieldType.DCR);
        Assert.True(dcr.IsDCR);
        Assert.False(dcr.IsPending || dcr.IsRequired);

        // A Required field with a pending change shows the required and pending markers but not
        // the DCR marker.
        var required = new DCRInfo(true, DCRFieldType.Required);
        Assert.True(required.IsRequired && required.IsPending);
        Assert.False(required.IsDCR);

        // History and request fields only ever show the pending marker.
        Assert.False(new DCRInfo(false, DCRFieldType.ModifyHistory).IsPending);
        var request = new DCRInfo(true, DCRFieldType.DCRRequest);
        Assert.True(request.IsPending);
        Assert.False(request.IsDCR || request.IsRequired);

        // A read-only record asks for the pending icon whatever the field type.
        Assert.True(new DCRInfo(false, DCRFieldType.None, true).IsPending);
    }
}
