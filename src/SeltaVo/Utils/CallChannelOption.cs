/*
 * Holds one call channel choice for display: a label, a value, a restricted flag and an icon type,
 * each raising change notifications through the Reactive attribute.
 */
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Utils
{
    public class CallChannelOption
    {
        [Reactive]
        public string Label { get; set; }
        [Reactive]
        public string Value { get; set; }
        [Reactive]
        public bool IsRestricted { get; set; }
        [Reactive]
        public DSIconType DSIconType { get; set; }
    }
}
