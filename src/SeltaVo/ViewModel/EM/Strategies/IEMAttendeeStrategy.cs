using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM.Strategies
{
    /// <summary>
    /// What the attendee detail dialog shows for one kind of event attendee (account, person, user):
    /// title, specialty, the record behind it, its addresses and its cycle plan rows.
    /// </summary>
    public interface IEMAttendeeStrategy
    {
        string GetPageTitle();

        string GetSpecialty();

        /// <summary>The object name of the record behind the attendee.</summary>
        string GetObjectName();

        string GetObjectId();

        string GetApiObjectType();

        /// <summary>The attendee field that points at the record.</summary>
        string GetAttendeeField();

        string GetAttendeeFieldsConfig(MEMEvent @event);

        SObject GetModel();

        List<string> GetAddresses();

        List<EMAttendeeMccpRow> GetMccpData(MEMEvent @event);
    }
}
