using SeltaVo.Localization;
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

        Assert.Equal(1.25m.ToString(LocalizationUtils.Culture), converter.Convert(1.2500m, typeof(string), null, null));
        Assert.Equal("3", converter.Convert(3.000m, typeof(string), null, null));
        Assert.Equal(string.Empty, converter.Convert(3, typeof(string), null, null));
        Assert.Equal(string.Empty, converter.Convert(null, typeof(string), null, null));
        Assert.Equal("12,5", converter.ConvertBack("12,5", typeof(decimal), null, null));
    }

    [Fact]
    public void SampleViewTypeConverter_MatchesTheMemberNamedInTheParameter()
    {
        var converter = new ViewTypesEnumToBooleanConverter();

        Assert.Equal(true, converter.Convert(SampleQuantityViewTypes.ListView, typeof(bool), "ListView", null));
        Assert.Equal(false, converter.Convert(SampleQuantityViewTypes.NumberPadView, typeof(bool), "ListView", null));
        Assert.Equal(SampleQuantityViewTypes.NumberPadView, converter.ConvertBack(true, typeof(object), "NumberPadView", null));
    }
}
