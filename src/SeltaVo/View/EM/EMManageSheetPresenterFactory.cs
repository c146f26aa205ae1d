/*
 * Picks a manage-sheet presenter by object name: two names get dedicated presenters, and any other
 * name, null included, gets the base presenter.
 */
using System;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    public class EMManageSheetPresenterFactory : IEMManageSheetPresenterFactory
    {
        public IEMManageSheetPresenter Create(String objectName) =>
            objectName switch
            {
                "em_event_speaker__v" => new EMEventSpeakerManageSheetPresenter(),
                "attachment__sys" => new EMAttachmentManageSheetPresenter(),
                _ => new EMManageSheetPresenterBase()
            };
    }
}
