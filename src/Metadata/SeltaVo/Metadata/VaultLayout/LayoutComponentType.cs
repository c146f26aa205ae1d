/*
 * Lists the kinds of layout components. XmlSerializer reads the XmlEnum names on the first ten
 * members, which equal the member names. Spacer and Control carry lowercase EnumMember names,
 * "spacer" and "control", for serializers that honour that attribute. Members with no attribute
 * use their own names.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Metadata.SeltaVo.Metadata.VaultLayout;

public enum LayoutComponentType
{
    [XmlEnum(Name="Field")]
    Field,
   
    [XmlEnum(Name="Separator")]
    Separator,
    
    [XmlEnum(Name="SControl")]
    SControl,
    
    [XmlEnum(Name="EmptySpace")]
    EmptySpace,
    
    [XmlEnum(Name="CustomLink")]
    CustomLink,
    
    [XmlEnum(Name="VisualforcePage")]
    VisualforcePage,
    
    [XmlEnum(Name="AnalyticsCloud")]
    AnalyticsCloud,
    
    [XmlEnum(Name="Canvas")]
    Canvas,
    
    [XmlEnum(Name="ExpandedLookup")]
    ExpandedLookup,
    
    [XmlEnum(Name="ReportChart")]
    ReportChart,
    
    /// <summary>
    /// Only the EnumMember value is lowercase here. XmlSerializer ignores EnumMember and writes
    /// this member as "Spacer".
    /// </summary>
    [EnumMember(Value="spacer")]
    Spacer,
    
    [EnumMember(Value="control")]
    Control,

    // Layout items the SeltaVo describe classes read (DescribeSectionConfig, DescribeComponent,
    // DescribeAccountSection, VMConsentType); StringEnumConverter matches these member names.
    appControl,

    BestTimesComponent,

    BestTimesLightningComponent,

    FormularyInformation,

    FormularyInformationLGTN,

    DataTable,
}
