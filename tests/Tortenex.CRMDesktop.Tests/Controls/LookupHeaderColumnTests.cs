/*
 * Checks that setting a header column's label raises PropertyChanged for Width and leaves Width at
 * 1.
 */
using System.ComponentModel;
using SeltaVo.View.Controls;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Controls;

[Collection(nameof(ServiceLocatorCollection))]
public class LookupHeaderColumnTests
{
    [Fact]
    public void LabellingAColumnNotifiesItsWidth()
    {
        DispatcherHelper.Initialize(true);
        var column = new GenHeaderColumnInfo();
        var changed = new List<string>();
        ((INotifyPropertyChanged)column).PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        column.ColLabel = "Account";

        Assert.Contains(nameof(column.Width), changed);
        Assert.Equal(1, column.Width.Value);
    }
}
