/*
 * Each test makes DataServiceFactory hand out the PreferenceRows double below for
 * content_preference__v, registers fakes in the service locator, and runs one
 * ContentPreferenceService method. The assertions hold only if the service and the test get the
 * same PreferenceRows from the factory's cache, so ClearCache runs before InstanceType is set. The
 * finally blocks put back the real DataService type and agent so that later tests do not build the
 * double.
 */
using Autofac;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using MelneDor.HostApp.Applications.Services;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>Favorites and labels rebound to the document model's documents.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ContentPreferenceServiceTests
    {
        /// <summary>The preference records the migration reads, and the ones it saves back.</summary>
        public class PreferenceRows : DataService
        {
            /// <summary>
            /// Rows are what Execute loads. Saved keeps every object passed to Save, in order,
            /// whether or not the save reports success.
            /// </summary>
            public List<SObject> Rows { get; } = new();
            public List<SObject> Saved { get; } = new();
            /// <summary>
            /// Save returns this flag, so setting it to false makes every save look failed.
            /// </summary>
            public bool Saves { get; set; } = true;

            /// <summary>
            /// SObjects is keyed by id, so two rows with the same id would make ToDictionary throw.
            /// loadDependencies is not used.
            /// </summary>
            public override void Execute(bool loadDependencies = true) => SObjects = Rows.ToDictionary(r => r.id);

            public override bool Save(ICollection<SObject> sobjects, ISet<string> relationships = null)
            {
                Saved.AddRange(sobjects);
                return Saves;
            }
        }

        [Fact]
        public void APreferenceWhoseDocumentIsNotActiveKeepsItsPresentation()
        {
            Locator.Use(b =>
            {
                b.RegisterInstance(Fake<IMetadataProvider>.Create().Service);
                b.RegisterInstance(Fake<IDbConnectionProvider>.Create().Service);
                b.RegisterInstance(Fake<IClmConfigService>.Create(("IsClmDocumentModelEnabled", _ => true)).Service);
                b.RegisterInstance(Fake<IAutoSyncTrigger>.Create().Service);
            });
            // The agent finds a document only when the query text, its third argument, contains
            // 'ext-1'. Because the preference's id is "EXT-1", the binding asserted below holds
            // only if the service lower-cases the external id before quoting it.
            DataServiceUtils.SetAgent_OnlyUsedByUnitTestModule(Fake<IDataServiceUtilsAgent>.Create(("GetObjectsByQuery", a =>
                ((string)a[2]).Contains("'ext-1'")
                    ? new List<SObject> { new MDocument { version_id = "V1", document_id = "D1" } }
                    : new List<SObject>())).Service);
            DataServiceFactory.ClearCache();
            DataServiceFactory.InstanceType = typeof(PreferenceRows);
            try
            {
                var rows = (PreferenceRows)DataServiceFactory.GetInstance("content_preference__v");
                var found = new content_preference__v { id = "C1", clm_presentation__v = "P1", presentation_vexternal_id__v = "EXT-1" };
                var missing = new content_preference__v { id = "C2", clm_presentation__v = "P2", presentation_vexternal_id__v = "ext-2" };
                rows.Rows.AddRange(new[] { found, missing });

                // Null constructor arguments are ones this migration path does not touch. A null
                // there would throw here.
                new ContentPreferenceService(null, null, new LogWrapper(), null).MigrateContentPreferencesToDocumentModel();

                // Only the preference whose document was found is saved back. The unmatched one is
                // never passed to Save.
                Assert.Equal(new SObject[] { found }, rows.Saved);
                // The version id goes to preference_document__v, the document id goes to
                // preference_document_unbound__v, and the presentation link is cleared.
                Assert.Equal(("V1", "D1", null), (found.preference_document__v, found.preference_document_unbound__v, found.clm_presentation__v));
                Assert.Equal(("P2", null), (missing.clm_presentation__v, missing.preference_document__v));
            }
            finally
            {
                DataServiceFactory.InstanceType = typeof(DataService);
                DataServiceFactory.ClearCache();
                DataServiceUtils.SetAgent_OnlyUsedByUnitTestModule(new DataServiceUtilsAgent());
            }
        }

        [Fact]
        public void A_delete_whose_saves_all_fail_answers_false_and_sends_nothing()
        {
            var sync = Fake<IAutoSyncTrigger>.Create();
            Locator.Use(b =>
            {
                b.RegisterInstance(Fake<IMetadataProvider>.Create().Service);
                b.RegisterInstance(Fake<IDbConnectionProvider>.Create().Service);
                b.RegisterInstance(sync.Service);
            });
            DataServiceFactory.ClearCache();
            DataServiceFactory.InstanceType = typeof(PreferenceRows);
            try
            {
                var rows = (PreferenceRows)DataServiceFactory.GetInstance("content_preference__v");
                // Every Save call now returns false.
                rows.Saves = false;
                var db = Fake<IDataBaseService>.Create(("DoesTableExist", _ => true)).Service;

                Assert.False(new ContentPreferenceService(null, db, new LogWrapper(), null).DeleteContentPreferences([new content_preference__v { id = "C1" }]));
                // For one preference, three objects reach Save in all. Since none of the saves
                // succeeds, the method answers false and never triggers an auto-send.
                Assert.Equal(3, rows.Saved.Count);
                Assert.False(sync.Fake.Calls.ContainsKey("TriggerAutoSend"));
            }
            finally
            {
                DataServiceFactory.InstanceType = typeof(DataService);
                DataServiceFactory.ClearCache();
            }
        }
    }
}
