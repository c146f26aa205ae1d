/*
 * Supplies column headers for an event attachment related list. It maps the four system attachment
 * fields to localized common messages, and every other field gets an empty header.
 */
namespace SeltaVo.View.Metadata.EM
{
    using global::Metadata.SeltaVo.Metadata.VaultObject;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.Localization;
    
    internal class DescribeEMEventAttachmentFieldConfig : DescribeFieldConfig
    {
        
        public DescribeEMEventAttachmentFieldConfig(Field field, DescribeRelatedListConfig rl, bool viewMode) : 
                base(field, rl, viewMode)
        {
        }
        
        public override string GetColumnHeaderLabel()
        {
            // The switch uses the field name from the base config. A name outside the four cases
            // falls through to the empty string below.
            string fieldName = base.GetFieldName();
            switch (fieldName)
            {
                case "file_name__sys":
                    return CommonMessageManager.NameMessage;
                case "modified_date__sys":
                    return CommonMessageManager.LastModifiedMessage;
                case "format__sys":
                    return CommonMessageManager.FileTypeMessage;
                case "description__sys":
                    return CommonMessageManager.DescriptionMessage;
            }
            return "";
        }
    }
}
