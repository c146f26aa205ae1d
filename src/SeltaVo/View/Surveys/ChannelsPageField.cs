/*
 * Turns the survey target's semicolon-separated channel API names into read-only text. Each name
 * is looked up as an object type of question_response__v, and the labels found are joined with a
 * comma and a space.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Survey;

namespace SeltaVo.View.Surveys
{
    public class ChannelsPageField : TortenexPageField
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public ChannelsPageField(DescribeFieldConfig descr) : base(descr)
        {

        }

        public override Microsoft.UI.Xaml.FrameworkElement CreateControl()
        {
            var vmSurveyTarget = Parent.ParentPage.DataContext as VMSurveyTarget;
            var modelSurveyTarget = vmSurveyTarget.Model as MSurveyTarget;

            var fieldValue = string.Empty;
            if (!string.IsNullOrEmpty(modelSurveyTarget.channels__v))
            {
                var channelApiNames = modelSurveyTarget.channels__v.Split(';');
                List<string> channelLabels = new List<string>();
                foreach (string channelApiName in channelApiNames)
                {
                    var objectType = _metadataProvider.GetObjectTypeByApiName(channelApiName, "question_response__v");
                    // Names with no matching object type are dropped, so "a;b" where only b
                    // resolves shows just b's label.
                    if (objectType != null)
                    {
                        channelLabels.Add(objectType.Label);
                    }
                }
                
                // When the value is empty or no name resolves, the field stays an empty string
                // rather than showing raw API names.
                if (channelLabels.Count > 0)
                {
                    fieldValue = string.Join(", ", channelLabels);
                }
            }
            
            return GetReadonlyTextControl(null, fieldValue);
        }
    }
}
