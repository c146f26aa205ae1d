/*
 * View model for action_item__v records that stamps completion details before the base save runs.
 */
using System;
using SeltaVo.Model;

namespace SeltaVo.ViewModel;

public class VMActionItem : VMBase
{
    public VMActionItem() => SObjectName = "action_item__v";

    public override bool DoSave(bool allowAutoSend = true)
    {
        if(Model is MActionItem actionItem && "completed__v" == actionItem.action_item_status__v)
        {
            // Stamps only once: a completed item that already has a date keeps it. The user id is
            // null if no user info is available.
            if(actionItem.completed_date__v is null)
            {
                actionItem.completed_date__v = DateTime.Now.Date;
                actionItem.completed_by__v = MetadataProvider.GetUserInfo()?.userId;
            }
        }

        return base.DoSave(allowAutoSend);
    }
}
