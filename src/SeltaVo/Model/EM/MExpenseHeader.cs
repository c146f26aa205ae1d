
/*
 * Models expense header records under expense_header__v, and defines a transaction type constant.
 */
namespace SeltaVo.Model.EM
{
    public class MExpenseHeader : MEMObject
    {
        public const string TRANSACTION_TYPE = "EM_Expense";

        public MExpenseHeader()
        {
            SObjName = "expense_header__v";
        }

    }
}
