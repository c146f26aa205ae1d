/*
 * Records which operations metadata allows on one object type. GetAllowedOperations builds an
 * instance whose flags all start false. They are filled from the object's describe result only
 * when one exists. For call2__v, the pre-call notes flags also come from its pre_call_notes__v
 * field. GetAllowed then maps an operation type to the add, edit or delete flag.
 */
using Microsoft.UI.Composition;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Net.WebSockets;
using SeltaVo.Metadata;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.MySchedule
{
    public class ObjectOperation
    {
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();




        public string ObjectName
        {
            set; get;

        }

        /// <summary>
        /// True only when metadata returned a describe result for ObjectName.
        /// </summary>
        public bool Defined { set; get; }

        public bool AllowDelete { set; get; }

        public bool AllowEdit { set; get; }

        public bool AllowAdd { set; get; }

        /// <summary>
        /// Both pre-call notes flags are set only for call2__v, when pre_call_notes__v exists; the
        /// edit flag follows that field's Editable.
        /// </summary>
        public bool AllowEditPreCallNotes { set; get; }

        public bool AllowPreCallNotes { set; get; }

        public ObjectOperation()
        {
            Defined = false;
            AllowDelete = false;
            AllowEdit = false;
            AllowAdd = false;


            AllowEditPreCallNotes = false;
            AllowPreCallNotes = false;



        }
        public static ObjectOperation GetAllowedOperations(string objName)
        {
            ObjectOperation result = new ObjectOperation();


            result.ObjectName = objName;

            var metaDataProvider = MetadataProvider;
            // A null describe result leaves every flag false, so callers see an undefined object
            // as allowing nothing.
            var objDesc = metaDataProvider.GetDescribeObjectResult(objName, null);

            if (objDesc != null)
            {
                result.Defined = true;

                result.AllowAdd = objDesc.Creatable;

                result.AllowEdit = objDesc.Editable;


                result.AllowDelete = objDesc.Deletable;

                // Equals is ordinal and case-sensitive, so only the exact name "call2__v" loads
                // the pre-call notes flags.
                if (objName.Equals("call2__v"))
                {
                    var field = metaDataProvider.GetObjectField("pre_call_notes__v", "call2__v", true);

                    if (field != null)
                    {
                        result.AllowPreCallNotes = true;
                        result.AllowEditPreCallNotes = field.Editable;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Only Add, Edit and Delete are mapped; any other operation type returns false.
        /// </summary>
        public bool GetAllowed(EnumOperationType opType)
        {
            bool result = false;

            switch (opType)
            {
                case EnumOperationType.Add:
                    result = this.AllowAdd;
                    break;
                case EnumOperationType.Edit:
                    result = this.AllowEdit;
                    break;
                case EnumOperationType.Delete:
                    result = this.AllowDelete;
                    break;

                default:
                    break;

            }

            return result;
        }

    }
}
