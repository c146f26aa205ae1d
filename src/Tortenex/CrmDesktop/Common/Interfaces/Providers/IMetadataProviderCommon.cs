/*
 * Minimal metadata contract that IMetadataProvider extends. It covers object type and field
 * lookups by typed names, describe results through an optional lock-wrapping SQLite connection,
 * and object type lookup by ID.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Providers;

using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SQLiteConnection = SQLite.SQLiteConnectionWithLock;

public interface IMetadataProviderCommon : IProvider
{
    ObjectType GetObjectTypeByApiName(VObjectName vObjectName, VObjectTypeName vObjectTypeName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);

    Field GetFieldDefn(VObjectName vObjectName, VFieldName vFieldName, bool caseSensitive = true);

    DescribeObjectResult GetDescribeObjectResult(string objectName, SQLiteConnection connection = null);

    ObjectType GetObjectTypeById(string id, string objectName, ObjectTypeFilter objectTypeFilter = ObjectTypeFilter.All);
}
