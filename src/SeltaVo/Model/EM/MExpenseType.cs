
/*
 * Binds expense type records to the expense_type__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MExpenseType : MEMObject
    {
        public MExpenseType()
        {
            SObjName = "expense_type__v";
        }
    }
}
