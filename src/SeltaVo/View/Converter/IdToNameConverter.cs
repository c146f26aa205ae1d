using Microsoft.UI.Xaml.Data;
using System;
using SeltaVo.Settings;

namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Converts an ID to its object's name
    /// Used in the page in edit mode for relationship fields. Those fields
    /// should show the UI name of the related object instead of showing the ID
    /// </summary>
    public sealed class IdToNameConverter : IValueConverter
    {
        /// <summary>
        /// The parameter must be the TortenexPageField of the bound field; without it the value
        /// passes through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            TortenexPageField pageField = parameter as TortenexPageField;
            if (pageField == null)
            {
                return value;
            }
            var defnField = pageField.VMField.DescribeControl.DefnField;

            var relName = defnField.RelationshipOutboundName;
            // The pageField test is always true here, since null returned above.
            if (pageField != null && !string.IsNullOrEmpty(relName) && value != null)
            {
                var vmBase = pageField.GetDataContext();
                if (vmBase != null)
                {
                    if (vmBase.Model != null)
                    {
                        // The name of a parent already loaded and matching the id is used first,
                        // before any repository lookup.
                        var parent = vmBase.Model.GetParent(relName);
                        if (parent != null && parent.id.Equals(value))
                        {
                            return parent.name__v;
                        }

                        if (!string.IsNullOrEmpty(defnField.ReferenceTo))
                        {
                            var dataSvc = vmBase.DataSvc.GetParent(relName);
                            if (dataSvc != null)
                            {
                                // The fetched object is cached in the model References under the
                                // relationship name, so later conversions find it as the parent.
                                var obj = Repository.DataServiceUtils.GetObjectFromId(defnField.ReferenceTo, value as string, dataSvc.SelectFields);
                                if (obj != null)
                                {
                                    vmBase.Model.References[relName] = obj;
                                    return obj.name__v;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A non-relationship or null value on the address map field shows the settings
                // text, falling back to "Map".
                if (defnField.Name.Equals("map__v")
                        && pageField.VMField.DescribeControl.ObjectName.Equals("address__v"))
                {
                    return TortenexSettings.GetTextWithDefault(MessageCatalogConstants.DEFAULT_HOME_CALENDAR_MAP_LINK, "Map", "tortenex_settings__v");
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
