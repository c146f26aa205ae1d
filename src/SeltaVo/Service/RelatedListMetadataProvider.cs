using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.Service;

/// <summary>
/// Resolves related-list columns from layout metadata and lazily parses the "new" button settings,
/// keeping them until Clear is called.
/// </summary>
public class RelatedListMetadataProvider : IRelatedListMetadataProvider
{
    #region Member Variables

    private List<DisableRLNew> _newBtnSettings;

    #endregion

    #region Public Methods
    /// <summary>
    /// Returns null when the related object has no describe result, so callers must skip that
    /// section.
    /// </summary>
    public TortenexRelatedListData GetRelatedListData(DescribeLayoutRelatedObjectSection section)
    {
        var desc = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>()
            .GetDescribeObjectResult(section.RelatedObject);
        if (desc == null) {
            //ignoring related lists that cannot be resolved
            return null;
        }

        //Filter related list columns to the fields available 
        var resolvedColumns = new Dictionary<Field, string>();
        foreach (var fldname in section.Columns)
        {
            string[] fldparts;
            string cleanedFldname = fldname.Trim();
            // A wrapped column such as "toLabel(Status)" becomes "Status"; the last character is
            // dropped on the assumption that it is the closing parenthesis.
            if (cleanedFldname.StartsWith("toLabel("))
            {
                cleanedFldname = cleanedFldname.Substring("toLabel(".Length); 
                cleanedFldname = cleanedFldname.Substring(0, cleanedFldname.Length - 1); //remove trailing ')'
            }
            var fname = cleanedFldname;
            if (cleanedFldname.Contains(".")) //Most queries seem to avoid using relationships on a related list, 
                                              //but here not doing the same can result in missed fields so it should be done
            {
                fldparts = cleanedFldname.Split(".");
                // Only a single hop like "Owner.Name" is mapped, via the outbound relationship
                // name, to its lookup field; deeper paths keep the full dotted text and then match
                // no field.
                if (fldparts.Length == 2)
                {
                    var f = desc.Fields.FirstOrDefault(x => x.RelationshipOutboundName == fldparts[0]);
                    if (f != null)
                        fname = f.Name;
                }
            }
            var fld = desc.Fields.FirstOrDefault(x => x.Name == fname);
            if (fld != null)
            {
                // Keyed by Field, so two column entries that resolve to the same field collapse
                // into one column.
                resolvedColumns[fld] = fld.Label;
            }
        }

        var ret = new TortenexRelatedListData(section.RelatedObject, section.Name, section.Title);
        ret.Fields.AddRange(resolvedColumns.Keys);
        // Every resolved column is added as sortable and keeps the dictionary's order.
        foreach (var pair in resolvedColumns)
        {
            ret.SortedColumns.Add(new RelatedSortColumn(pair.Key.Name, true, pair.Key, pair.Value));
        }
        return ret;
    }

    public void Clear()
    {
        _newBtnSettings = null;
    }

    public IEnumerable<DisableRLNew> GetNewBtnSettings()
    {
        // Parsed once and cached; Clear resets the cache so the next call reads the setting again.
        if (_newBtnSettings == null)
        {
            //server_code:parent_object:recordtype:object_
            //can have multiple of these seperated by ;;
            _newBtnSettings = new List<DisableRLNew>();
            
            string settingsString = TortenexSettings.GetText("disable_related_list_new_button__v", "tortenex_settings__v");
            if (!String.IsNullOrEmpty(settingsString))
            {
                var listOfSettings = System.Text.RegularExpressions.Regex.Split(settingsString, ";;");
                foreach (var settingType in listOfSettings)
                {
                    var setting = settingType.Split(':');
                    // Entries with fewer than three colon-separated parts are skipped; an entry with
                    // four or more parts starts with the server code, and later parts are ignored.
                    if (setting.Length >= 3)
                    {
                        int offset = setting.Length >= 4 ? 1 : 0;
                        // Without the server code, the first part is the parent object and the third
                        // is the object. For example "a:b|c:d" gives parent "a", object "d" and
                        // record types "b" and "c".
                        DisableRLNew newSetting = new()
                        {
                            SObject = setting[2 + offset],
                            ParentSObject = setting[offset],
                            RecordTypeNames = []
                        };
                        var recordTypes = setting[1 + offset].Split('|');
                        newSetting.RecordTypeNames.AddRange(recordTypes);
                        _newBtnSettings.Add(newSetting);
                    }
                }
            }
        }

        return _newBtnSettings;
    }

    #endregion
}
