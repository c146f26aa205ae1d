/*
 * Lets the user pick one employee from the scheduler's list: each MUser is wrapped in a VMUser
 * with a selection flag, and setting SelectedUser clears the other flags and writes the choice
 * back to the scheduler's LastSelectedEmp, which the constructor also reads to preselect.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.WinUI.Collections;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ViewModels.MySchedule;

using SeltaVo.Settings;
using SeltaVo.Model;
using System.Collections.ObjectModel;

namespace SeltaVo.ViewModel.MySchedule
{
	public class VMCalendarListPopup : TortenexObservableObject
	{
		// ViewModel of the Parent
		public VMScheduler VMScheduler { get; private set; }

		public VMCalendarListPopup(VMScheduler vmScheduler)
		{
			VMScheduler = vmScheduler;

			MyReports = new ObservableCollection<VMUser>();


			foreach (MUser user in VMScheduler.EmployeeViews)
			{
				VMUser vmUser = new VMUser(user);
				// Matches by reference or by equal id; if several entries match, the later one
				// becomes SelectedUser and the setter clears the earlier ones.
				vmUser.IsSelected = (user == VMScheduler.LastSelectedEmp) || (user != null && user.id == VMScheduler.LastSelectedEmp?.id);
				MyReports.Add(vmUser);

				if (vmUser.IsSelected)
				{
					SelectedUser = vmUser;
				}
			}

			RaisePropertyChanged(nameof(MyReports));
		}

		public ObservableCollection<VMUser> MyReports { get; }

		private VMUser _selectedUser;
		public VMUser SelectedUser
		{
			get
			{
				return _selectedUser;
			}
			set
			{
				SetProperty(ref _selectedUser, value, nameof(SelectedUser));

				// Runs even when the value is unchanged; setting null clears every flag and
				// LastSelectedEmp.
				MyReports.ForEach(user => user.IsSelected = user == _selectedUser);

				// Set selected User in Calendar
				VMScheduler.LastSelectedEmp = _selectedUser?.User;
			}
		}

	}

	public class VMUser : TortenexObservableObject
	{
		public VMUser(MUser user)
		{
			User = user;
		}

		public MUser User { get; private set; }

		private bool _isSelected;
		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetProperty(ref _isSelected, value, nameof(IsSelected)); }
		}
	}
}
