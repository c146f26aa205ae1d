/*
 * Converts between a multi-select picklist's stored selection and a collection of
 * TortenexPicklistEntry items. The Field passed as the binding's ConverterParameter is used to
 * resolve entries, and ValueFormatter does the conversion in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.ObjectModel;

namespace SeltaVo.View.Converter
{
    public class MultiPicklistStringToCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (parameter is not Field field)
            {
                // Without a Field parameter there is nothing to resolve against, so an empty
                // collection is returned.
                return new ObservableCollection<TortenexPicklistEntry>();
            }
            else
            {
                return ValueFormatter.MultiPicklistSelectedStringToCollection(value, field);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (parameter is not Field field || value is not IEnumerable<object> objectValues)
            {
                return string.Empty;
            }
            else
            {
                // Only TortenexPicklistEntry items from the bound list are kept; other items are
                // dropped before formatting.
                return ValueFormatter.CollectionToMultiPicklistSelectedString
                    (new ObservableCollection<TortenexPicklistEntry>(objectValues.OfType<TortenexPicklistEntry>()), field);
            }
        }
    }
}
