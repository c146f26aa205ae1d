/*
 * Checks PageLayoutEngine.GetVLayout for an event object type that has no PLE rows. The metadata
 * answers both layout calls with one layout holding Edit and Reschedule actions. The resolved
 * layout must keep that layout's name and both actions in their order.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Repository.EM;
using SeltaVo.ViewModel.EM.PLE;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The layout an event page takes its buttons from (VEMEventPage reads its actions), when the
    /// user has no event layout (PLE) rows or permissions.
    /// </summary>
    public class EventPageLayoutTests
    {
        [Fact]
        public void An_event_without_a_PLE_layout_keeps_the_buttons_of_its_default_layout()
        {
            var layout = new DescribeLayout
            {
                Name = "em_event_layout",
                Actions = new[] { new DescribeLayoutAction("edit__v", "Edit"), new DescribeLayoutAction("reschedule__v", "Reschedule") },
            };
            // Both answers ignore their arguments, so any object type or layout name gets this
            // same layout.
            var metadata = Fake<IMetadataProvider>.Create(
                ("GetDescribeLayoutResult", _ => new DescribeLayoutResult { Layouts = new[] { layout } }),
                ("GetDescribeLayout", _ => layout)).Service;
            var engine = new PageLayoutEngine(metadata, Fake<IMessageService>.Create().Service, Fake<IEMDatabaseServiceProviding>.Create().Service);

            var resolved = engine.GetVLayout(new PLECriteria(PLEObjectType.EmEvent, "OT1"));

            Assert.Equal("em_event_layout", resolved.Name);
            // The order of the action names is checked too, so the engine must not reorder or drop
            // the default layout's actions.
            Assert.Equal(new[] { "edit__v", "reschedule__v" }, resolved.Actions.Select(a => a.Name));
        }
    }
}
