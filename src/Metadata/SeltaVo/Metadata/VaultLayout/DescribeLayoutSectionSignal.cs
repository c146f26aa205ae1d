/*
 * Pairs a section signal kind with its on or off value; both are fixed at construction.
 */
namespace Metadata.SeltaVo.Metadata.VaultLayout;

public class DescribeLayoutSectionSignal
{
    public bool Value { get; }

    public SectionSignalType SectionSignalType { get; }

    /// <summary>
    /// Gives SectionSignalType Unknown and Value false.
    /// </summary>
    public DescribeLayoutSectionSignal()
    {
    }

    public DescribeLayoutSectionSignal(SectionSignalType sectionSignalType, bool value)
    {
        SectionSignalType = sectionSignalType;
        Value = value;
    }
}
