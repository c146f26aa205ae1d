/*
 * Passes field-existence checks, field-definition lookups and object describes straight through to
 * an IMetadataProvider, adding no logic of its own.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.Metadata
{
    public class MetadataFuncManager : IMetadataFuncManager
    {
        /// <summary>
        /// Resolved from the service locator when an instance is constructed, so the locator must
        /// already be configured by then; each instance keeps the provider it got.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public bool doesFieldExist(string sObjectType, string fieldName)
        {
            return _metadataProvider.DoesFieldExist(sObjectType, fieldName);
        }

        public Field getFieldDefn(string sObjectType, string fieldName, bool caseSensitive = true)
        {
            return _metadataProvider.GetObjectField(fieldName, sObjectType, caseSensitive);
        }

        public DescribeObjectResult describeSObject(string objectName)
        {
            return _metadataProvider.GetDescribeObjectResult(objectName, null);
        }
    }
}
