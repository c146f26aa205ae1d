/*
 * Models an expense line, linked to its expense header through Parent_Id.
 */
using System.Collections.Generic;

namespace SeltaVo.Model.EM
{
    public class MExpenseLine : MEMObject
    {
        public MExpenseLine()
        {
            SObjName = "expense_line__v";
        }

        public override void InitInstance(Dictionary<string, object> args)
        {
            base.InitInstance(args);
            // Set after base initialization from the expense_header__v value. A non-string value
            // leaves Parent_Id null.
            Parent_Id = GetValue("expense_header__v") as string;
        }

    }
}
