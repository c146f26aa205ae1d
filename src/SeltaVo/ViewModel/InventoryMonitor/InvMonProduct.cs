/*
 * Product used by inventory monitoring that carries a brand product and a set of group ids, with
 * no item-selected command.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.InventoryMonitor
{
    public class InvMonProduct : MProduct
    {
        public MProduct Brand;

        public override RelayCommand RLItemSelectedCommand
        {
            get { return null; }
        }

        public HashSet<string> GroupIds = new HashSet<string>();
    }
}
