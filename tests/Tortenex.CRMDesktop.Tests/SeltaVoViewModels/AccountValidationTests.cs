/*
 * Syncs a minimal account__v and note__v description plus one account row through SyncedStart. It
 * then builds account A1's edit view model from that container, attaches a note child that points
 * back at A1, and checks that validation still passes. The collection attribute runs it one at a
 * time with the other classes in ServiceLocatorCollection.
 */
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>An account's edit page validation, from the program's container after a full sync.</summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class AccountValidationTests
    {
        /// <summary>
        /// This is the only object type the account description carries. The data row's
        /// object_type__v and the CreateInstance call both name OT1.
        /// </summary>
        private const string AccountType = "{\"id\":\"OT1\",\"name\":\"hcp__v\",\"apiName\":\"hcp__v\",\"label\":\"HCP\",\"objectName\":\"account__v\",\"active\":true,\"default\":true,\"creatable\":true}";
        // A child object whose account field is a lookup with no relationship name.
        private const string NoteDescribe = ":BEGINSOBJECT:note__v:NEW:1\n{\"name\":\"note__v\",\"label\":\"note__v\",\"editable\":true,\"creatable\":true,\"layoutable\":true,\"objectTypes\":[],\"fields\":[" +
            "{\"name\":\"id\",\"label\":\"id\",\"type\":\"ID\"},{\"name\":\"account__v\",\"label\":\"account__v\",\"type\":\"Lookup\",\"editable\":true,\"creatable\":true,\"referenceTo\":\"account__v\",\"relationshipOutboundName\":null}]}\n:ENDSOBJECT:note__v:CRC32:1\n";

        [Fact]
        public async Task An_account_whose_child_points_to_it_without_a_relationship_name_validates()
        {
            using var start = new SyncedStart();
            await start.SyncAsync(
                SyncedStart.Describe("account__v", AccountType, "id:ID", "name__v:String", "status__v:Picklist", "object_type__v:Lookup:object_type__v"),
                NoteDescribe,
                SyncedStart.Data("account__v", "id,name__v,status__v,object_type__v", "A1,Berg,active__v,OT1"));
            // Asking for A1 of type OT1 in Edit state must yield a VMAccountDetail. IsType fails
            // the test otherwise and returns the typed instance.
            var vm = Assert.IsType<VMAccountDetail>(start.Locator.GetInstance<IViewModelBuilder>().CreateInstance("A1", "account__v", "OT1", eObjectState.Edit, null));
            var note = new SObject { SObjName = "note__v", id = "N1" };
            note.SetValue("account__v", "A1");
            // The child is keyed note__vr, but the note's account__v lookup in NoteDescribe
            // declares no outbound relationship name, and validation has to pass despite that.
            vm.Model.AddChild("note__vr", note);

            Assert.True(vm.Validate());
        }
    }
}
