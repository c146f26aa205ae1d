/*
 * Fills one layout slot with nothing: it reports itself as a spacer and yields no control, label,
 * view-model field or describe entry.
 */
using Microsoft.UI.Xaml;
using System.Collections.Generic;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    /// <summary>
    /// An empty spacer for page layout.
    /// </summary>
    public class TortenexSpacerPageField : TortenexBasePageField
    {
        internal override bool IsSpacer => true;

        internal bool IsFromHiddenField { get; init; }

        public override FrameworkElement CreateControl() => null;

        public override FrameworkElement CreateLabel() => null;

        internal override VMField GetVMField() => null;

        /// <summary>
        /// An empty list rather than null lets callers enumerate or merge the result without a null
        /// check.
        /// </summary>
        internal override List<VMField> GetVMFields() => new List<VMField>();

        internal override DescribeBaseConfig GetDescribe() => null;
    }
}
