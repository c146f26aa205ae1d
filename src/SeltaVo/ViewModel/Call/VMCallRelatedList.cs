/*
 * Provides the view command for a related list of calls, which opens the selected record through
 * VMCallUtils.ViewCall when it is an MCall.
 */
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallRelatedList : VMRelatedList
    {
        private RelayCommand<SObject> _commandView;

        private void ViewCall(SObject sobj)
        {
            // Any other SObject type, or null, is ignored.
            if (sobj is MCall)
            {
                VMCallUtils.ViewCall(sobj as MCall);
            }
        }

        public override RelayCommand<SObject> CommandView
        {
            get
            {
                // Created on first read and then reused.
                if (_commandView == null)
                {
                    _commandView = new RelayCommand<SObject>(ViewCall);
                }
                return _commandView;
            }
        }
    }
}
