/*
 * Outcome of recording a call: success, a bad parameter or a missing medical event.
 */
namespace SeltaVo.ViewModel;

public enum RecordACallResult
{
    Success,
    BadParam,
    MissingMedicalEvent
}
