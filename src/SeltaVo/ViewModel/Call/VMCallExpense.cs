/*
 * Wraps a call expense model for display and editing, exposing its entity id, an amount kept as
 * text, and field labels read from call2_expense__v metadata. The second constructor is the one
 * that binds a model: it sets the object name, stores the expense as both Model and Expense, and
 * copies the entity id and display name from the given call entity. Each label property queries
 * metadata on every read and falls back to an empty string or zero when no field definition comes
 * back. A static extension maps call entity types to object name strings.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallExpense : VMBase
    {
        public MCallExpense Expense { get; private set; }
        /// <summary>
        /// Backing field for EntityId; the constructor writes it directly, so no change
        /// notification is raised during construction.
        /// </summary>
        private string _entityId;
        public string EntityId
        {
            get
            {
                return _entityId;
            }
            set
            {
                _entityId = value;
                RaisePropertyChanged("EntityId");
            }
        }
        /// <summary>
        /// Holds the amount as entered text; the setter notifies only when the new text differs, so
        /// reassigning the same string leaves bindings alone.
        /// </summary>
        private string _strAmt;
        public string StrAmount
        {
            get
            {
                return _strAmt;
            }
            set
            {
                if (_strAmt != value)
                {
                    _strAmt = value;
                    RaisePropertyChanged("StrAmount");
                }
            }
        }
        public string DisplayName { get; set; }
        /// <summary>
        /// Leaves Expense, Model, SObjectName and EntityId unset.
        /// </summary>
        public VMCallExpense()
        {
        }
        public VMCallExpense(MCallExpense expense, VMCallEntity entity)
        {
            SObjectName = "call2_expense__v";
            Model = Expense = expense;
            // Reads entity.Entity.id, so both the entity and its Entity must be non-null.
            _entityId = entity.Entity.id;
            DisplayName = entity.DisplayName;
        }

        public string TypeLabelText
        {
            get
            {
                // Looked up on every read rather than cached; a missing definition yields an empty
                // label instead of null.
                Field fld = MetadataProvider.GetFieldDefn("call2_expense__v", "type__v", true);
                if (fld != null)
                    return fld.Label;
                return string.Empty;
            }
        }

        public string NoteLabelText
        {
            get
            {
                Field fld = MetadataProvider.GetFieldDefn("call2_expense__v", "note__v", true);
                if (fld != null)
                    return fld.Label;
                return string.Empty;
            }
        }

        public string AmountLabelText
        {
            get
            {
                Field fld = MetadataProvider.GetFieldDefn("call2_expense__v", "amount__v", true);
                if (fld != null)
                    return fld.Label;
                return string.Empty;
            }
        }

        public string AccountLabelText
        {
            // The text comes from the message catalog, with "Name" passed as the default.
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EXPENSE_NAME, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Name"); }
        }

        public int MaxNotesLength
        {
            get
            {
                // A result of 0 means no note__v definition was found.
                Field fld = MetadataProvider.GetFieldDefn("call2_expense__v", "note__v", true);
                if (fld != null)
                    return fld.MaxLength;
                return 0;
            }
        }

    }
    public static class EnumExtensions
    {
        /// <summary>
        /// Maps each of the four listed entity types to its object name, e.g. User gives "user__v";
        /// any other value yields an empty string.
        /// </summary>
        public static string ToEntityValue(this eCallEntityType data)
        {
            switch (data)
            {
                case eCallEntityType.Group_Account:
                    return "group_account__v";
                case eCallEntityType.Person_Account:
                    return "person_account__v";
                case eCallEntityType.User:
                    return "user__v";
                case eCallEntityType.Event:
                    return "event__v";
            }
            return string.Empty;
        }
    }
}
