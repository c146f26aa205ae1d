/*
 * Builds Account objects from two sources: a raw JSON query record in FromRec and a LookupData
 * object in FromLookup. Both factories fill the same name, parent, credential and title fields.
 * Only FromLookup sets Furigana, ObjectTypeId and a computed avatar, so accounts made from JSON
 * keep the default packaged avatar image.
 */
using Newtonsoft.Json.Linq;
using System;
using SeltaVo.Model;
using SeltaVo.ViewModel;

namespace MelneDor.Common.Applications.Services;

public class Account
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string FormattedName { get; set; }
    public string PrimaryParentName { get; set; }
    public string LastName { get; set; }
    public string FirstName { get; set; }
    public string Furigana { get; set; }
    public string Title { get; set; }
    public string Credentials { get; set; }
    /// <summary>
    /// Default image used until FromLookup replaces it; the private setter means only this class
    /// can change it.
    /// </summary>
    public Uri AvatarUri { get; private set; } = new("ms-appx:///CRMDesktopResources/Presentation/avatar.png");
    public string ObjectTypeId { get; set; }

    public static Account FromRec(JToken rec)
    {
        // Stays empty, not null, when the record has no primary parent or the parent object has no
        // values.
        var primaryParentName = string.Empty;
        var jTokenPrimaryParent = rec.Value<JToken>("primary_parent__vr");
        if (jTokenPrimaryParent != null && jTokenPrimaryParent.HasValues) 
        {
            // Once the parent object has any values, it must carry name__v, since .Value is read
            // from the token that lookup returns.
            primaryParentName = (string)jTokenPrimaryParent.Value<JValue>("name__v").Value;
        }

        return new Account
        {
            Id = rec.Value<string>("id"),
            Name = rec.Value<string>("name__v"),
            FormattedName = rec.Value<string>("formatted_name__v"),
            PrimaryParentName = primaryParentName,
            FirstName = rec.Value<string>("first_name_cda__v"),
            LastName = rec.Value<string>("last_name_cda__v"),
            Credentials = rec.Value<string>("credentials__v"),
            Title = rec.Value<string>("salutation__v")
        };
    }

    /// <summary>
    /// AvatarUri comes from the account's object type and its kol_cda__v field via
    /// MAccount.GetAccountIconUri.
    /// </summary>
    public static Account FromLookup(LookupData lookupData) =>
        new()
        {
            Id = lookupData.MAcct.id, 
            Name = lookupData.MAcct.name__v, 
            FormattedName = lookupData.AcctFormattedName,
            PrimaryParentName = lookupData.PreferredLocation,
            FirstName = lookupData.MAcct.first_name_cda__v,
            LastName = lookupData.MAcct.last_name_cda__v,
            Furigana = lookupData.MAcct.furigana__v,
            ObjectTypeId = lookupData.MAcct.object_type__v,
            Credentials = lookupData.MAcct.credentials__v,
            Title = lookupData.MAcct.salutation__v,
            AvatarUri = MAccount.GetAccountIconUri(lookupData.MAcct.object_type__v, lookupData.MAcct.kol_cda__v)
        };
}
