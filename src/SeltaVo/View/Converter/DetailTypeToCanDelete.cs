using System;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Whether a call detail can be deleted, from its type: only a paper detail can (VMCallDetailing
    /// removes paper details only; an e-detail recorded by a presentation stays). The value is the
    /// detail's type__v, its MCallDetail or its CallDetail.
    /// </summary>
    public class DetailTypeToCanDelete : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var detailType = value switch
            {
                string type => type,
                MCallDetail detail => detail.type__v,
                CallDetail callDetail => callDetail.Detail?.type__v,
                _ => null
            };
            return detailType == "paper_detail__v";
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
