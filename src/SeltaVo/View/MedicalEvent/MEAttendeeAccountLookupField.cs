/*
 * Three lookup controls for event attendee fields that lock themselves in edit mode, two of which
 * also update the attendee model when a child account is chosen. Each one finds its view model
 * from the parent's data context and falls back to the parent page's. CreateControlInstance sets
 * the read-only flag before the base builds the control, so the base sees the final value. When
 * the lookup writes its reference value, the base update runs first and the child account handling
 * then fills in related attendee fields.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.Metadata;
using SeltaVo.ConnectedMode;
using SeltaVo.View.Controls.GenericView.Lookup.Account;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.View.Controls.GenericView.Lookup.User;

namespace SeltaVo.View.MedicalEvent
{
  class EventAttendeeAccountLookupField : TortenexLinkLabel
  {
    public EventAttendeeAccountLookupField(DescribeFieldConfig descr) : base(descr) { }

    /// <summary>
    /// Uses the immediate parent's DataContext when it is set, otherwise the page's; the cast
    /// yields null when the context is another view model type.
    /// </summary>
    internal VMEventAttendee VMData
    {
      get { return (Parent.DataContext == null) ? Parent.ParentPage.DataContext as VMEventAttendee : Parent.DataContext as VMEventAttendee; }
    }

    /// <summary>
    /// In edit mode with regular attendee behavior, the field locks only when the attendee's
    /// NoLocked is false; with disconnected attendee behavior it always locks in edit mode. Outside
    /// edit mode ReadOnly keeps whatever value it already had.
    /// </summary>
    internal override FrameworkElement CreateControlInstance()
    {
      if (VMData.IsEditMode())
      {
        if(this.IsRegularEventAttendeeMode)
        {
          var eventAttendee = VMData.Model as MEventAttendee;
          if (eventAttendee.NoLocked == false)
          {
            this.VMField.ReadOnly = true;
          }
        } else
        {
          this.VMField.ReadOnly = true;
        }
      }

      return base.CreateControlInstance();
    }

    /// <summary>
    /// Reads EMSwitches on every access, so the current switch value applies to each control as it
    /// is built.
    /// </summary>
    private bool IsDisconnectedEMAttendeeMode { get { return EMSwitches.IsEMAttendeeBehavior(); } }
    private bool IsRegularEventAttendeeMode { get { return !IsDisconnectedEMAttendeeMode; } }

    /// <summary>
    /// The base writes the id and name first, so the extra fields are derived after the reference
    /// itself is stored.
    /// </summary>
    protected override void UpdateModelReferenceField(string id, string name)
    {
      base.UpdateModelReferenceField(id, name);
      this.UpdateModelAdditionalFields(id, name);
    }

    private void UpdateModelAdditionalFields(string id, string name)
    {
      var eventAttendee = GetDataContext()?.Model as MEventAttendee;
      if (eventAttendee != null)
      {
        // Only the child_account__v field triggers the extra update; other fields using this
        // control stop after the base write.
        if (VMField?.DescribeControl.DefnField.Name == "child_account__v")
        {
          eventAttendee.UpdateRelatedFieldsWhenValidChildAccount(id);
        }
      }
    }
  }

  public class EventAttendeeAccountMVVMLookupField : AccountLinkLabelMVVM
  {
    public EventAttendeeAccountMVVMLookupField(DescribeFieldConfig descr) : base(descr) { }

    internal VMEventAttendee VMData
    {
      get { return (Parent.DataContext == null) ? Parent.ParentPage.DataContext as VMEventAttendee : Parent.DataContext as VMEventAttendee; }
    }

    internal override FrameworkElement CreateControlInstance()
    {
      if (VMData.IsEditMode())
      {
        if (this.IsRegularEventAttendeeMode)
        {
          var eventAttendee = VMData.Model as MEventAttendee;
          if (eventAttendee.NoLocked == false)
          {
            this.VMField.ReadOnly = true;
          }
        }
        else
        {
          this.VMField.ReadOnly = true;
        }
      }

      return base.CreateControlInstance();
    }

    private bool IsDisconnectedEMAttendeeMode
    {
      get { return EMSwitches.IsEMAttendeeBehavior(); }
    }
    private bool IsRegularEventAttendeeMode
    {
      get { return !IsDisconnectedEMAttendeeMode; }
    }
  }

  public class EventAttendeeMVVMLookupField : TortenexLinkLabelSearchLayout
  {
    public EventAttendeeMVVMLookupField(DescribeFieldConfig descr) : base(descr) { }

    internal VMEventAttendee VMData
    {
      get { return (Parent.DataContext == null) ? Parent.ParentPage.DataContext as VMEventAttendee : Parent.DataContext as VMEventAttendee; }
    }

    internal override FrameworkElement CreateControlInstance()
    {
      if (VMData.IsEditMode())
      {
        if (this.IsRegularEventAttendeeMode)
        {
          var eventAttendee = VMData.Model as MEventAttendee;
          if (eventAttendee.NoLocked == false)
          {
            this.VMField.ReadOnly = true;
          }
        }
        else
        {
          this.VMField.ReadOnly = true;
        }
      }

      return base.CreateControlInstance();
    }

    private bool IsDisconnectedEMAttendeeMode
    {
      get { return EMSwitches.IsEMAttendeeBehavior(); }
    }
    private bool IsRegularEventAttendeeMode
    {
      get { return !IsDisconnectedEMAttendeeMode; }
    }

    protected override void UpdateModelReferenceField(string id, string name)
    {
      base.UpdateModelReferenceField(id, name);
      this.UpdateModelAdditionalFields(id, name);
    }

    private void UpdateModelAdditionalFields(string id, string name)
    {
      var eventAttendee = GetDataContext()?.Model as MEventAttendee;
      if (eventAttendee != null)
      {
        if (VMField?.DescribeControl.DefnField.Name == "child_account__v")
        {
          // An id with no matching child account leaves the attendee with only the base reference
          // update.
          var childAccount = DataServiceUtils.GetObjectFromId("child_account__v", id) as MChildAccount;
          if (childAccount == null)
          {
            return;
          }

          // The chained assignment gives attendee__v and attendee_name__v the same parent-child
          // name, and account__v takes the account referenced by the child record.
          eventAttendee.attendee__v = eventAttendee.attendee_name__v = childAccount.parent_child_name__v;
          eventAttendee.account__v = childAccount.child_account__v;

          var colToFetch = new List<string>
          {
              "first_name_cda__v",
              "last_name_cda__v",
          };
          // Only the two name columns are requested; if no account is found, first and last name
          // keep their previous values.
          var accountObject = DataServiceUtils.GetObjectFromId("account__v", childAccount.child_account__v, colToFetch) as MAccount;
          if (accountObject != null)
          {
            eventAttendee.first_name__v = accountObject.first_name_cda__v;
            eventAttendee.last_name__v = accountObject.last_name_cda__v;
          }
        }
      }
    }
  }
}
