/*
 * Bundles a string key with an AccountDetail so that one command parameter carries both.
 */
using SeltaVo.ViewModel.MyAccounts;

namespace SeltaVo.ViewModel
{
    public class MyCommandParameter
    {
        public AccountDetail Data { get; set; }
        public string Key { get; set; }

        public MyCommandParameter(string key, AccountDetail data)
        {
            Key = key;
            Data = data;
        }
    }
}
