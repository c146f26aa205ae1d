/*
 * A task section configuration that builds fields the standard way and only renders through
 * TaskSObjSection, which can show WhatId as a read-only link in edit mode.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;

namespace SeltaVo.View.Metadata.TortenexTask
{
    internal class DescribeTaskSection : DescribeSectionConfig
    {
        public DescribeTaskSection(DescribePageConfigBase parentPage, DescribeLayoutSection section)
            : base(parentPage, section)
        {
        }

        internal override TortenexSection CreateTortenexSection(TortenexPage tortenexPage)
        {
            return new TaskSObjSection(tortenexPage, this);
        }
    }
}
