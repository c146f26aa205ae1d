/*
 * Overrides the new button of an event related list so it opens the attendee selector page for the
 * event held in the data context.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using SeltaVo.Model.EM;
using SeltaVo.Service;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    internal class EMAttendeeRelatedList : EMEventRelatedList
    {
        protected override void newButton_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if the underlying model is not an MEMEvent.
            MEMEvent hostEvent = (MEMEvent)DataContext.BaseDataContext.Model;
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(VMEMAttendeeSelector.PageType, new VMEMAttendeeSelector(hostEvent));
        }
    }
}
