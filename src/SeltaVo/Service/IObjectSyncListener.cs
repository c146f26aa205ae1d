/*
 * Listens for object sync until finished or cancelled, and checks a record and its child
 * relationships for relevant sync errors, also returning an expected id.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Threading.Tasks;
using System.Threading;
using SeltaVo.Model;

namespace SeltaVo.Service
{
    public interface IObjectSyncListener
    {
        Task<ObjectSyncListenerResult> StartListening(CancellationToken cancellationToken);
        (bool hasErrors, string expectedId)  HasRelevantSyncErrors(SObject currentObject, ChildRelationship[] childRelationships);
    }
}
