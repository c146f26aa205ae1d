/*
 * Task view model whose IsReferringToConnectedSObject reads the MTask model's flag, and gives
 * false when Model is null or not an MTask.
 */
using System.Collections.Immutable;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMTask : VMBase
    {
        public VMTask() : base()
        {
            this.SObjectName = "Task";
        }

        public bool IsReferringToConnectedSObject
        {
            get
            {
               return (Model as MTask)?.IsReferringToConnectedSObject ?? false;
           }
        }
    }
}
