/*
 * Sets IsSelected to true twice on a bottom-bar tab. The first set must raise change notices for
 * IsSelected and then SvgImage; the repeated set, with no change in state, must raise nothing.
 */
using System.ComponentModel;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    [Collection(nameof(ServiceLocatorCollection))]
    public class BottomBarItemTests
    {
        [Fact]
        public void SelectingATabNotifiesItsImageOnlyWhenTheStateChanges()
        {
            DispatcherHelper.Initialize(true);
            var item = new VmTortenexSunriseBottomBarItem("Home", "icon", typeof(object));
            var changed = new List<string>();
            ((INotifyPropertyChanged)item).PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            item.IsSelected = true;
            item.IsSelected = true;

            Assert.Equal(new[] { nameof(item.IsSelected), nameof(item.SvgImage) }, changed);
        }
    }
}
