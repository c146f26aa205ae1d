/*
 * Exposes three lists of message__v records for the ISI footer, the PI footer and the PI
 * boxed-warning footer.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface IIsiPiDataBaseService
    {
        List<message__v> IsiFooterTortenexMessage { get; }

        List<message__v> PiFooterTortenexMessage { get; }

        List<message__v> PiBoxedWarningFooterTortenexMessage { get; }
    }
}
