namespace SeltaVo.Model
{
    /// <summary>
    /// Links one account to one account list. Both properties are plain and raise no change notice.
    /// </summary>
    public class MAccountListItem : SObject
    {
        public MAccountListItem()
        {
            // Set the name of the persistent S Object
            base.SObjName = "account_list_item__v";
        }

        public string account_list__v { get; set; }

        public string account__v { get; set; }
    }
}
