using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using SeltaVo.Service;
using SeltaVo.Sync;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Auth;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// The program as App() builds it (IOCProvider's container, one per process), signed in
    /// offline as user U1 of a vault of its own, with its local database in a temp folder laid down
    /// by a full sync's own parse and swap: ParseUtils.parseMetadata reads a sync response into the
    /// _b tables and MetadataDbService.SwapBTables makes them live.
    /// </summary>
    public class SyncedStart : IDisposable
    {
        private sealed class OneInstance : ISingleInstanceApp
        {
            public Task<bool> SignalExternalCommandLineArgs(IList<string> args) => Task.FromResult(true);
            public Task<System.Diagnostics.Process> ShutdownAndKill() => Task.FromResult<System.Diagnostics.Process>(null);
        }

        private readonly CultureInfo _culture = CultureInfo.CurrentUICulture;
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-synced-").FullName;

        public IServiceLocator Locator { get; }

        static SyncedStart()
        {
            // Off Windows a WinUI object (a page config's command Binding) fails to activate, which the
            // program catches; but C#/WinRT's module object whose constructor threw there is still
            // finalized, and its finalizer's COM call kills the test host. A module object that was
            // never constructed and is never finalized lets activation fail plainly instead.
            if (OperatingSystem.IsWindows())
                return;
            var module = typeof(WinRT.IObjectReference).Assembly.GetType("WinRT.WinRTModule");
            var instance = RuntimeHelpers.GetUninitializedObject(module);
            GC.SuppressFinalize(instance);
            module.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, instance);
        }

        public SyncedStart()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            DispatcherHelper.Initialize(true);
            Locator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new OneInstance());
            ServiceLocator.SetLocatorProvider(() => Locator);
            Locator.GetInstance<ICommonFolderPathProvider>().BaseFolder = _folder;
            var auth = Locator.GetInstance<IAuthProvider>();
            auth.SetOfflineAuthResult(new AuthResult("ann", "U1", new List<Vault>(), AuthErrorCode.NoError));
            auth.SetOfflineVaultAuthResult(new VaultAuthResult(null, new Vault { Id = Path.GetFileName(_folder), Name = "Vault", Url = "https://127.0.0.1" }, null));
            Locator.GetInstance<IAuthDatabaseService>().InitializeDatabaseWithAuth();
        }

        /// <summary>One object's description (fields as name:type pairs) as the sync response carries it.</summary>
        public static string Describe(string objectName, string objectTypes, params string[] fields) =>
            $":BEGINSOBJECT:{objectName}:NEW:1\n{{\"name\":\"{objectName}\",\"label\":\"{objectName}\",\"editable\":true,\"creatable\":true,\"layoutable\":true," +
            $"\"objectTypes\":[{objectTypes}],\"fields\":[" +
            string.Join(",", fields.Select(f => f.Split(':')).Select(f => $"{{\"name\":\"{f[0]}\",\"label\":\"{f[0]}\",\"type\":\"{f[1]}\",\"editable\":true,\"creatable\":true" +
                (f.Length > 2 ? $",\"referenceTo\":\"{f[2]}\",\"relationshipOutboundName\":\"{f[0]}r\"" : "") + "}")) +
            $"]}}\n:ENDSOBJECT:{objectName}:CRC32:1\n";

        /// <summary>One object's records as the sync response carries them: a CSV header, then rows.</summary>
        public static string Data(string objectName, params string[] csvLines) =>
            $":DATABEGIN:{objectName}:REFRESH\n{string.Join("\n", csvLines)}\n:DATAEND:\n";

        /// <summary>
        /// Parses the response pages as a full sync does (the first one starts the metadata over),
        /// then swaps the staged tables in.
        /// </summary>
        public async Task SyncAsync(params string[] pages)
        {
            ParseUtils.ClearSyncedObjectHistory();
            for (int i = 0; i < pages.Length; i++)
            {
                using var reader = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(pages[i])));
                await ParseUtils.parseMetadata(reader, i == 0, false, false);
            }
            Assert.True(await Locator.GetInstance<IMetadataDbService>().SwapBTables());
            Locator.GetInstance<IMetadataProvider>().Clear();
        }

        /// <summary>Signs out and leaves the user folder, so the next user of the one container starts afresh.</summary>
        public void Dispose()
        {
            CultureInfo.CurrentUICulture = _culture;
            Locator.GetInstance<IAuthProvider>().SetAuthResult(null);
            Locator.GetInstance<ICommonFolderPathProvider>().UserIdentifier = null;
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
