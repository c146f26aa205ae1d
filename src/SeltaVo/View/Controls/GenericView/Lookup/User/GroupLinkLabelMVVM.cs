/*
 * Lookup control for a group reference that stores the group's name rather than its id and shows
 * the group's label. Its lookups list only label__v and query active, non-auto-managed groups when
 * those fields exist. A chosen row is saved by name, and GetObjectFromId then queries group__sys
 * by that name. The control also acts as its own value converter, turning the stored name into
 * label__v for display.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.GenericVM.Lookup;
using Microsoft.UI.Xaml;
using System;
namespace SeltaVo.View.Controls.GenericView.Lookup.User;

public class GroupLinkLabelMVVM : TortenexLinkLabelMVVM, IValueConverter
{
    private readonly IMetadataProvider _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public GroupLinkLabelMVVM(DescribeFieldConfig descr)
        : base(descr)
    {
    }

    protected override VMLookup GetVMLookup(string sobjName, List<string> extraFields, string initialFilter)
    {
        var lookupVM = base.GetVMLookup(sobjName, extraFields, initialFilter);
        lookupVM.Title = CommonMessageManager.GroupsMessage;
        return lookupVM;
    }

    protected override List<LookupItem> GetLookupItems()
    {
        return new List<LookupItem>(1)
        {
            //Update CRM Desktop to use "label__v" for "Group" lookups - Starts
            new LookupItem { FieldName = "label__v", FieldLabelOverride = CoreMessageManager.LabelMessage }
            //Update CRM Desktop to use "label__v" for "Group" lookups - Ends
        };
    }

    protected override string WhereClause()
    {
        // The base clause is listed together with the optional conditions, each of which is added
        // only when group__sys has that field. All terms pass the IsSomething filter before being
        // joined with AND.
        var queries = new List<string>(1) { base.WhereClause() };
        if (_metadata.DoesFieldExist("group__sys", "type__sys"))
        {
            queries.Add("type__sys <> 'auto_managed__sys'");
        }

        if (_metadata.DoesFieldExist("group__sys", "status__v"))
        {
            queries.Add("status__v = 'active__v'");
        }

        return string.Join(" AND ", queries.Where(term => term.IsSomething()));
    }

    /// <summary>
    /// Both arguments receive the name, so the reference field and its display text both hold the
    /// group name.
    /// </summary>
    protected override void UpdateModelReferenceField(string id, string name)
    {
        //Update "Group" Saving
        base.UpdateModelReferenceField(name, name);
    }

    protected override SObject GetObjectFromId(string sobj, string id, ICollection<string> fields = null)
    {
        return GetGroupObjectWithName(id);
    }

    public static SObject GetGroupObjectWithName(string groupName)
    {
        // Single quotes are doubled, so a name like O'Brien becomes O''Brien inside the query
        // literal.
        var escapedName = groupName?.Replace("'", "''");
        return DataServiceUtils.GetObjectsByQuery("group__sys", new List<string>(1) { "label__v" }, $"name__v = '{escapedName}'").FirstOrDefault();
    }

    //Update "Group" Saving
    protected override IValueConverter GetValueConverter()
    {
        return this;
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Non-strings and empty strings convert to null, and a name with no matching MGroup is
        // shown as it is.
        if (value is not string groupName || groupName == "")
        {
            return null;
        }
        else
        {
            var obj = GetGroupObjectWithName(groupName) as MGroup;
            return obj != null ? obj.label__v : groupName;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return string.Empty;
    }

}
