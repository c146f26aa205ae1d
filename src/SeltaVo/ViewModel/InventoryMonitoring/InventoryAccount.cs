/*
 * Pairs an account with the inventory monitor view model and loads contracts lazily from that view
 * model, refetching only when the cached key no longer matches the view model's current contracts
 * key.
 */
using CommunityToolkit.WinUI.UI;
using System;
using System.Collections.Generic;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.ViewModel.InventoryMonitoring
{
    public class InventoryAccount
    {
        private VMInvMon _inventory;
        private OrderContracts _contracts;

        public InventoryAccount()
        {
        }

        public InventoryAccount(VMInvMon inventory, MAccount account)
            : this()
        {
            _inventory = inventory;
            Account = account;
        }

        public MAccount Account { get; set; }

        public IEnumerable<MContract> Contracts
        {
            get
            {
                LoadContracts();

                return _contracts.Contracts;
            }
        }

        /// <summary>
        /// Fetches when nothing is cached or the cached set has no key; otherwise refetches only on
        /// a key mismatch, so repeated reads of Contracts reuse one result.
        /// </summary>
        private void LoadContracts()
        {
            if (_contracts == null ||
              _contracts.Key == null)
            {
                _contracts = RepoContract.GetInventoryContracts(_inventory);
                return;
            }

            if (!_contracts.Key.Equals(_inventory.GetContractsKey()))
            {
                _contracts = RepoContract.GetInventoryContracts(_inventory);
            }
        }
    }
}
